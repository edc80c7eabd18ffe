/*
 * Scene tests for progress across rounds check the guided first round, player data kept across a
 * restart, the event bus, and where each level is placed on the background. They drive the game
 * through its own calls and buttons (Tuning, GameManager, resultPanel) and check Data,
 * PlayerPrefs, the scene and the UI. Start and StartRound take a setup delegate that changes
 * tuning or data before the scene is built. Start(keepPrefs: true) restarts while keeping what was
 * saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace HideSeek.Tests
{
    [Collection("Scene")]
    public class ProgressTests : SceneTest
    {
        /// <summary>
        /// A second enum type whose value First checks that listeners are keyed by the enum type as
        /// well as the value.
        /// </summary>
        private enum Probe
        {
            First
        }

        [Fact]
        public void Guide_WalksSeekerToGuidePointsWithCameraAndInputHeld_WinSavesNextStage()
        {
            // Guide mode with a one-second prepare time and a 14-second level.
            Start(guide: true, setup: () =>
            {
                Tuning.PrepareTime = 1;
                Tuning.LevelTime = 14;
            });
            Assert.True(GuideManager.IsGuide);
            Play();
            // In the guide, the camera first follows the AI seeker, and half a second of walking
            // leaves the player where it was.
            Run(0.1f);
            var seeker = Level.GetAISeeker();
            Assert.Same(seeker.transform, CameraManager.Instance.TargetTrans);

            var start = Player.transform.position;
            Walk(1, 0, 0.5f);
            Assert.Equal(start, Player.transform.position);

            var points = new[] { new Vector3(20, 0, 24), new Vector3(4, 0, 24) };
            var reached = new List<int>();
            // At 30 steps a second for at most 12 * 30 = 360 frames, that is 12 simulated seconds,
            // the seeker must come within 1.5 of each point in order. The list reached holds the
            // frame for each point.
            for (var frame = 0; frame < 12 * 30 && reached.Count < 2; frame++)
            {
                Run(1 / 30f);
                if (Vector3.Distance(seeker.transform.position, points[reached.Count]) < 1.5f)
                {
                    reached.Add(frame);
                }
            }

            Assert.Equal(2, reached.Count);
            Run(0.1f);
            // The camera returns to the player. With the seeker moved to a corner, running
            // LevelTime ends in a win with no play-again button, and GuideStage 1 is saved in the
            // PlayerData JSON.
            Assert.Same(Player.transform, CameraManager.Instance.TargetTrans);
            Place(seeker, 25, -25, 30, -30);
            Run(Tuning.LevelTime);
            Assert.True(UI.resultPanel.winPanel.gameObject.activeSelf);
            Assert.False(UI.resultPanel.PlayAgainBtnGO.activeSelf);
            Assert.Equal(1, JsonUtility.FromJson<PlayerDataEntity>(PlayerPrefs.GetString("PlayerData")).GuideStage);
        }

        [Fact]
        public void SavedProgress_SurvivesRestart()
        {
            // Changes go through Tuning and Data.Key is set directly, and everything is saved
            // before the restart reads it back.
            Start();
            Tuning.UpdateGoldNum(500);
            Tuning.AddSkin(2);
            Tuning.ChangeSkin(2);
            Tuning.AddPet(1);
            Tuning.ChangePet(1);
            Tuning.NextLevel();
            Tuning.SetJoystickSize(0.4f);
            Tuning.ChanageAudio();
            Data.Key = 2;
            Tuning.SavePlayerData();

            Start(keepPrefs: true);

            // Skin 0 is owned from the start, so adding 2 gives {0, 2}. Data.Level 1 shows as
            // Level.Id 2, and the toggled audio reads as AllowPlay false.
            Assert.Equal(500, Data.Gold);
            Assert.Equal(2, Data.Key);
            Assert.Equal(1, Data.Level);
            Assert.Equal(new[] { 0, 2 }, Data.Skins);
            Assert.Equal(2, Data.SkinId);
            Assert.Equal(new[] { 1 }, Data.Pets);
            Assert.Equal(1, Data.PetId);
            Assert.Equal(1, Data.GuideStage);
            Assert.False(AudioManager.AllowPlay);
            Assert.Equal("500", UI.goldLab.text);
            Assert.Equal(2, Level.Id);
            Assert.Equal("Skin2", Player.GetComponentInChildren<SkinnedMeshRenderer>().sharedMaterial.name);
            Assert.Equal("Dog", GameManager.Instance.PetController.GetComponentInChildren<Renderer>().sharedMaterial.name);
            // The settings panel is found with inactive objects included and is shown before its
            // slider value and audio sprite are read.
            var settings = UI.GetComponentInChildren<SettingPanel>(true);
            settings.Show();
            Run(0.1f);
            Assert.Equal(0.4f, settings.Slider.value);
            Assert.Same(settings.MuteSprite, settings.AudioState.sprite);
        }

        [Fact]
        public void EventBus_SendsToListenersInOrder_ByEnumTypeAndValue_UntilRemoved()
        {
            var calls = new List<string>();
            Action<object> first = o => calls.Add("1:" + o);
            Action<object> second = o => calls.Add("2:" + o);
            EventUtil.AddListener(Probe.First, first);
            EventUtil.AddListener(Probe.First, second);

            // The trace: both listeners get "a" in order, and the ItemEvent message reaches
            // neither. With first removed, a message with no argument is recorded once as "2:".
            // With second removed, no listener is left, "c" is lost and calls stays at 3.
            EventUtil.SendMessage(Probe.First, "a");
            EventUtil.SendMessage(GameEventType.ItemEvent, "b");
            Assert.Equal(new[] { "1:a", "2:a" }, calls);

            EventUtil.RemoveListener(Probe.First, first);
            EventUtil.SendMessage(Probe.First);
            Assert.Equal(new[] { "1:a", "2:a", "2:" }, calls);
            Assert.True(EventUtil.HasListener(Probe.First));

            EventUtil.RemoveListener(Probe.First, second);
            Assert.False(EventUtil.HasListener(Probe.First));
            EventUtil.SendMessage(Probe.First, "c");
            Assert.Equal(3, calls.Count);
        }

        [Fact]
        public void LevelBackground_TakesEachLevelsMaterial_LevelsStandAtItsPointsInTurn()
        {
            // Starting at Data.Level 3 gives BG1 on every background renderer and places the level
            // at InitPoint[0].
            Start(setup: () => Data.Level = 3);
            var bg = GameManager.Instance.BgController;
            var renderers = bg.GetComponentsInChildren<MeshRenderer>();
            Assert.All(renderers, r => Assert.Equal("BG1", r.sharedMaterial.name));
            Assert.Equal(bg.InitPoint[0].position, Level.transform.position);

            // The next level is a Boss level with BG2 at InitPoint[1]. The renderer array was
            // fetched once, so the same renderers have their shared material swapped.
            UI.resultPanel.NextLevelBtn();
            Assert.Equal(LevelType.Boss, GameManager.Instance.LevelType);
            Assert.All(renderers, r => Assert.Equal("BG2", r.sharedMaterial.name));
            Assert.Equal(bg.InitPoint[1].position, Level.transform.position);

            // Each PlayAgain moves to the next point, from 1 to 2 and then back to 0, so the
            // points are used in turn and wrap after the third.
            UI.resultPanel.PlayAgainBtn();
            Assert.Equal(bg.InitPoint[2].position, Level.transform.position);
            UI.resultPanel.PlayAgainBtn();
            Assert.Equal(bg.InitPoint[0].position, Level.transform.position);
        }

        [Fact]
        public void PlayAgain_BuildsTheLevelAtTheNextPoint_WhereTheRoundPlays()
        {
            // After PlayAgain, the level is rebuilt at InitPoint[1] and the player stands 12 units
            // from its centre on -z.
            StartRound(() => Tuning.LevelTime = 10);
            UI.resultPanel.PlayAgainBtn();
            Run(1);
            var centre = Level.transform.position;
            Assert.Equal(GameManager.Instance.BgController.InitPoint[1].position, centre);
            Assert.Equal(centre + new Vector3(0, 0, -12), Player.transform.position);

            // The new round collects two gold coins, and after six more seconds every hider AI is
            // still within 30 units of the new centre on x and z.
            Play();
            Walk(1, 0, 1);
            Assert.Equal((2 * Tuning.GoldCoin).ToString(), UI.goldLab.text);
            Run(6);
            Assert.All(AIs(RolePlayType.People), ai =>
            {
                var offset = ai.transform.position - centre;
                Assert.True(Mathf.Abs(offset.x) < 30 && Mathf.Abs(offset.z) < 30, ai.name + " at " + ai.transform.position);
            });
        }
    }
}
