/*
 * Drives whole rounds in the shared scene. Each test starts a level through the fixture, chooses a
 * side with the UI buttons or Play, moves roles with Place and advances time with Run. It then
 * reads the results back from Level, Player, UI, Data and the Log text. Setup lambdas change
 * Tuning or Data before the level is built, and in Place the last two numbers are the point the
 * role faces, as the catches in front of that point show.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace HideSeek.Tests
{
    /// <summary>
    /// Every scene test class joins the same xUnit collection, so none run in parallel while they
    /// share the one scene and static state such as GameManager.Instance and RenderSettings.
    /// </summary>
    [Collection("Scene")]
    public class RoundTests : SceneTest
    {
        [Fact]
        public void Start_BuildsFirstLevelFromItsCfgAndShowsStartScreen()
        {
            Start();

            // With no setup, the level built is the first config entry, so its Id and pickup
            // counts are what the scene must match.
            var cfg = Tuning.LevelCfgs[0];
            Assert.True(UI.startPanel.activeSelf);
            Assert.Equal("0", UI.goldLab.text);
            Assert.Equal(cfg.Id, Level.Id);
            Assert.Equal(LevelType.Normal, GameManager.Instance.LevelType);
            Assert.Equal(LevelGameState.None, Level.GameState);
            Assert.Equal(Vector3.zero, Level.transform.eulerAngles);
            Assert.Equal(cfg.GoldNum, ActiveChildren("GoldObjs"));
            Assert.Equal(cfg.GoldBrickNum, ActiveChildren("GoldBrickObjs"));
            Assert.Equal(cfg.WaterNum, ActiveChildren("WaterSpotObjs"));
            Assert.Equal(cfg.DoorNum, ActiveChildren("DoorObjs"));
            // A normal level places no keys, while each other pickup count comes from the config.
            Assert.Equal(0, ActiveChildren("KeyObjs"));
            // Exactly one power-up across the four kinds is active; the Sum takes ActiveChildren
            // as a method group and adds each group's count.
            Assert.Equal(1, new[] { "AccObjs", "InvisibleObjs", "ThroughObjs", "TeleportObjs" }.Sum(ActiveChildren));
            // The background config with Type 0 is the one for normal levels; the boss test checks
            // the Type -1 entry instead.
            var bg = Tuning.LevelBGCfgs.Single(c => c.Type == 0);
            Assert.All(GameManager.Instance.BgController.GetComponentsInChildren<MeshRenderer>(),
                r => Assert.Equal(bg.LevelM, r.sharedMaterial.name));
            Assert.Equal(bg.LevelM, Level.transform.Find("Foundation1").GetComponentInChildren<MeshRenderer>().sharedMaterial.name);
            Assert.True(RenderSettings.fogColor == new Color(0x9F / 255f, 0xC8 / 255f, 0xE8 / 255f));
            Assert.Equal("Skin0", Player.GetComponentInChildren<SkinnedMeshRenderer>().sharedMaterial.name);

            // A second start with every Type 0 background removed from Tuning must fail level
            // init, and only the logged error line is checked.
            Start(setup: () => Tuning.LevelBGCfgs.RemoveAll(c => c.Type == 0));
            Assert.Contains("Error: 关卡初始化失败", Log);
        }

        [Fact]
        public void HiderRound_SeekerWaitsInPrepareThenCatchesPlayer_RoundLost()
        {
            Start();
            UI.HideBtn();
            Run(2);
            var seeker = Level.GetAISeeker();
            var seekerAt = seeker.transform.position;
            // The spot is random, so it is sampled 20 times. Each result must be either
            // Vector3.zero or a point whose ray toward the seeker hits the Wall layer before it
            // arrives, meaning the point lies behind a wall.
            for (var i = 0; i < 20; i++)
            {
                var spot = RoleController.GetFieldOfViewWallBackPostion(seekerAt);
                Assert.True(spot == Vector3.zero || Physics.Raycast(spot, seekerAt - spot, Vector3.Distance(spot, seekerAt), 1 << (int)Layer.Wall));
            }

            Assert.Equal(LevelGameState.Prepare, Level.GameState);
            // After 2 seconds the countdown reads 8 and play starts 8.1 seconds later, which fits
            // a ten-second prepare phase under default tuning.
            Assert.Equal("8", UI.countDownLab.text);
            Assert.Equal((int)AnimState.Facepalm, seeker.GetComponent<Animator>().GetInteger(AnimParam.State));

            Run(8.1f);
            Assert.Equal(LevelGameState.Playing, Level.GameState);
            Assert.Equal("60", UI.timeLab.text);
            // The seeker stands 3 units behind the player's start and faces it, so 0.2 seconds is
            // enough for the catch.
            Place(seeker, 0, -15, 0, -12);
            Run(0.2f);

            Assert.Equal(RolePlayState.Caught, Player.RolePlayState);
            Assert.Equal(LevelGameState.End, Level.GameState);
            Assert.True(UI.resultPanel.losePanel.gameObject.activeSelf);
            Assert.False(UI.resultPanel.winPanel.gameObject.activeSelf);
            Assert.Equal("你被抓住了", UI.resultPanel.losePanel.loseLab.text);
        }

        [Fact]
        public void SeekerRound_PlayerViewCatchesHiddenHiders_WinListsNamesAndPaysCaughtGold()
        {
            Start();
            Play(seek: true);
            var hiders = AIs(RolePlayType.People);
            Assert.Equal(3, hiders.Length);
            // Hiders start on the Hide layer and move to the AI layer once caught.
            Assert.All(hiders, h => Assert.Equal((int)Layer.Hide, h.gameObject.layer));

            Place(Player, 0, -12, 0, 0);
            for (var i = 0; i < hiders.Length; i++)
            {
                // The three hiders sit at x = -1, 0 and 1 on z = -9, 3 units in front of the
                // player, who faces the origin.
                Place(hiders[i], i - 1, -9);
            }

            Run(0.2f);

            Assert.All(hiders, h => Assert.Equal(RolePlayState.Caught, h.RolePlayState));
            Assert.All(hiders, h => Assert.Equal((int)Layer.AI, h.gameObject.layer));
            Assert.Equal(LevelGameState.End, Level.GameState);
            Assert.True(UI.resultPanel.winPanel.gameObject.activeSelf);
            var listed = UI.resultPanel.caughtGroup.GetComponentsInChildren<Text>().Select(t => t.text);
            // Both lists are sorted because the order of the caught group's labels is not fixed.
            Assert.Equal(hiders.Select(h => h.RoleName).OrderBy(n => n), listed.OrderBy(n => n));
            // Each catch pays CaughtGold, so three catches pay 3 × CaughtGold and the double
            // button raises that to 6 ×.
            Assert.Equal(3 * Tuning.CaughtGold, Data.Gold);
            Assert.Equal((3 * Tuning.CaughtGold).ToString(), UI.goldLab.text);

            UI.resultPanel.winPanel.DoubleGoldBtn();
            Assert.Equal(6 * Tuning.CaughtGold, Data.Gold);
        }

        [Fact]
        public void CaughtHider_CallsNearestFreeAIHider_WhoFreesIt_RescueCountedOnWinPanel()
        {
            StartRound(() =>
            {
                // A 12 second round, a slow walk speed and a 0.2 second rescue cooldown let the
                // rescue and the round end both fit in one test.
                Tuning.LevelTime = 12;
                Tuning.RoleInitSpeed = 2;
                Tuning.RescuedCoolTime = 0.2f;
            });
            Play();
            var seeker = Level.GetAISeeker();
            var caught = AIs(RolePlayType.People)[0];
            var helper = AIs(RolePlayType.People)[1];
            Place(caught, -20, 20);
            // The seeker is put 3 units away, facing the hider, so the catch happens within 0.1
            // seconds; the ItemObj child marks the caught state.
            Place(seeker, -20, 17, -20, 20);
            Run(0.1f);
            Assert.Equal(RolePlayState.Caught, caught.RolePlayState);
            Assert.NotNull(caught.GetComponentInChildren<ItemObj>());

            // The seeker moves to a far corner facing away, and the helper is put 5 units from the
            // caught hider so it can walk there within 5 seconds.
            Place(seeker, 25, -25, 30, -30);
            Place(helper, -20, 25);
            Run(5);

            Assert.Equal(RolePlayState.Normal, caught.RolePlayState);
            Assert.Null(caught.GetComponentInChildren<ItemObj>());
            Assert.Equal(1, Level.LevelDataResultEntity.RescuedNum);
            // The rescue reward shows on the player's gold label even though an AI did the rescue.
            Assert.Equal(Tuning.Salvation.ToString(), UI.goldLab.text);

            // 0.1 + 5 + 7 seconds passes the 12 second limit, so time runs out with a hider still
            // free and the win panel opens.
            Run(7);
            var win = UI.resultPanel.winPanel;
            Assert.True(win.gameObject.activeSelf);
            Assert.Equal("1", win.rescuedNumLab.text);
            Assert.Equal(Tuning.Salvation.ToString(), win.rescuedGoldLab.text);
            Assert.Equal(Tuning.Salvation, Data.Gold);
        }

        [Fact]
        public void BossLevel_FirstAIIsTwiceSizedBossSeekerAtBossSpeed()
        {
            // Data.Level 4 builds the boss level.
            Start(setup: () => Data.Level = 4);

            Assert.Equal(LevelType.Boss, GameManager.Instance.LevelType);
            var boss = Role("Boss");
            // The boss is child index 1 of PeopleObjs.
            Assert.Same(Level.transform.Find("PeopleObjs").GetChild(1).gameObject, boss.gameObject);
            Assert.Equal(RolePlayType.Boos, boss.RolePlayType);
            var bg = Tuning.LevelBGCfgs.Single(c => c.Type == -1);
            Assert.Equal(bg.LevelM, GameManager.Instance.BgController.GetComponentInChildren<MeshRenderer>().sharedMaterial.name);

            UI.HideBtn();
            Run(2.1f);
            Assert.Equal(Vector3.one * 2, boss.transform.Find("Body").localScale);
            // The speed is read by reflection from the private instance field "speed" on
            // RoleController.
            Assert.Equal(Tuning.BossSpeed, (float)typeof(RoleController).GetField("speed",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(boss));
            Assert.Empty(AIs(RolePlayType.Seeker));
            Assert.Equal(2, AIs(RolePlayType.People).Length);
            // The label counts the hiding player plus the two AI hiders, giving 3.
            Assert.Equal("0/3", UI.caughtNumLab.text);
        }
    }
}
