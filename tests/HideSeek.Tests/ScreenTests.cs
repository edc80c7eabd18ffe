/*
 * Checks what the screens show and the data they write: the award wheel after three keys, the skin
 * progress bar and buttons on the win and lose panels, the skin and pet shops, settings, the order
 * of ad and analytics log lines, and the markers drawn over roles. Each test drives a round or
 * opens a panel, then compares the text, sprites, fill amounts and active flags in the UI with
 * Data, PlayerPrefs and Tuning.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace HideSeek.Tests
{
    [Collection("Scene")]
    public class ScreenTests : SceneTest
    {
        /// <summary>
        /// The wheel has 10 slices of 36 degrees. The slice index comes from the wheel's z angle:
        /// 360 rounds to 10, and % 10 wraps it to slice 0. Type 1 multiplies the coins, type 2 adds
        /// to them, type 0 opens the skin award panel and leaves the coins as they were. Data.Gold
        /// must rise by exactly the change in coins, so 20 coins with a type 1 value of 2 give 40
        /// coins and 20 more gold.
        /// </summary>
        private static void AssertWheelPrize(TurntabelPanel wheel, int coinsBefore, int goldBefore)
        {
            var slice = Mathf.RoundToInt(wheel.TurnImgTrans.localEulerAngles.z / 36) % 10;
            var cfg = Tuning.TurnAwardCfgs[slice];
            var coins = cfg.Type == 1 ? coinsBefore * cfg.Value : cfg.Type == 2 ? coinsBefore + cfg.Value : coinsBefore;
            Assert.Equal(coins.ToString(), wheel.GoldNumNumber.GetComponent<Text>().text);
            Assert.Equal(goldBefore + coins - coinsBefore, Data.Gold);
            Assert.Equal(cfg.Type == 0, UI.skinAwardPanel.gameObject.activeSelf);
        }

        [Fact]
        public void AwardLevel_ThreeKeysOpenWheelOnCoins_SpinGrantsItsSlice_AdSpinsOnceMore()
        {
            // Three keys make the next level an award level, and the keys are used up.
            StartRound(() => Data.Key = 3);
            Assert.Equal(LevelType.Award, GameManager.Instance.LevelType);
            Assert.Equal(0, Data.Key);

            Play();
            Walk(1, 0, 1);
            Run(1);
            var wheel = UI.resultPanel.TurntabelPanel;
            Assert.True(wheel.gameObject.activeSelf);
            Assert.False(UI.resultPanel.winPanel.gameObject.activeSelf);
            // The wheel opens on the round's 20 coins instead of the win panel.
            Assert.Equal("20", wheel.GoldNumNumber.GetComponent<Text>().text);
            Assert.Equal(10, wheel.TurnImgTrans.childCount);

            Run(3.1f);
            AssertWheelPrize(wheel, 20, 20);

            var coins = int.Parse(wheel.GoldNumNumber.GetComponent<Text>().text);
            var gold = Data.Gold;
            // The ad spin hides its button after one use, and the second prize builds on the coins
            // and gold left by the first.
            wheel.SpinAdBtnEvent();
            Assert.False(wheel.AdBtn.activeSelf);
            Run(3.1f);
            AssertWheelPrize(wheel, coins, gold);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(3)]
        [InlineData(9)]
        public void Wheel_LandsOnTheWeightedSlice_SkinRateOrGoldPrize(int slice)
        {
            StartRound(() =>
            {
                Data.Key = 3;
                for (var i = 0; i < Tuning.TurnAwardCfgs.Count; i++)
                {
                    // Every weight but the chosen slice's is 0, so the weighted pick must land on
                    // that slice; the angle is compared to 1 decimal place.
                    Tuning.TurnAwardCfgs[i].Weight = i == slice ? 7 : 0;
                }
            });
            Play();
            Walk(1, 0, 1);
            Run(4.1f);

            var wheel = UI.resultPanel.TurntabelPanel;
            Assert.Equal(36f * slice, wheel.TurnImgTrans.localEulerAngles.z, 1);
            AssertWheelPrize(wheel, 20, 20);
            if (Tuning.TurnAwardCfgs[slice].Type == 0)
            {
                Assert.Equal("Skin3", UI.skinAwardPanel.SkinImg.sprite.name);
            }
        }

        [Theory]
        [InlineData(2, 2, false, 1, 0.6f, 3)]
        [InlineData(2, 2, false, 2, -1, 3)]
        [InlineData(2, 2, true, 1, -1, 2)]
        public void WinPanelSkinBar_FifthPerNewLevel_SameLevelCountedOnce_NoneWhenAllOwned(int level, int step, bool allOwned,
            int wins, float fill, int savedStep)
        {
            StartRound(() =>
            {
                Data.Level = level;
                Data.LevelSkinStep = step;
                if (allOwned)
                {
                    Data.Skins = new System.Collections.Generic.List<int> { 0, 1, 2, 3 };
                }
            });
            for (var i = 0; i < wins; i++)
            {
                if (i > 0)
                {
                    UI.resultPanel.PlayAgainBtn();
                }

                Play();
                Run(3.1f);
            }

            var win = UI.resultPanel.winPanel;
            Assert.True(win.gameObject.activeSelf);
            Assert.Equal(fill > 0, win.SkinProgressObj.activeSelf);
            if (fill > 0)
            {
                Assert.Equal(fill, win.SkinProgressImg.fillAmount, 3);
            }

            Assert.False(UI.skinAwardPanel.gameObject.activeSelf);
            Assert.Equal(savedStep, Data.LevelSkinStep);
        }

        [Fact]
        public void ResultScreen_PlayAgainKeepsLevel_NextLevelSavesLevelPlusOne()
        {
            StartRound();
            Play();
            Run(2);
            Assert.True(UI.resultPanel.gameObject.activeSelf);

            UI.resultPanel.PlayAgainBtn();
            // Playing again rebuilds level Id 1 while Data.Level stays 0.
            Assert.Equal(1, Level.Id);
            Assert.Equal(0, Data.Level);
            Assert.True(UI.startPanel.activeSelf);
            Assert.False(UI.resultPanel.gameObject.activeSelf);
            Assert.Equal(LevelGameState.None, Level.GameState);

            Play();
            Run(2);
            UI.resultPanel.NextLevelBtn();
            // Next level writes Level 1 into the PlayerData JSON in PlayerPrefs and builds level
            // Id 2. Its rotation is a multiple of 45 degrees, and it uses the Wall1 and Door1
            // materials.
            Assert.Equal(1, JsonUtility.FromJson<PlayerDataEntity>(PlayerPrefs.GetString("PlayerData")).Level);
            Assert.Equal(2, Level.Id);
            Assert.True(UI.startPanel.activeSelf);
            Assert.Equal(0, Level.transform.eulerAngles.y % 45, 3);
            Assert.Equal("Wall1", Level.transform.Find("WallObjs").GetChild(0).GetComponent<MeshRenderer>().sharedMaterial.name);
            Assert.All(Level.transform.Find("DoorObjs").GetComponentsInChildren<MeshRenderer>(),
                r => Assert.Equal("Door1", r.sharedMaterial.name));
        }

        [Fact]
        public void SeekerRevive_VideoAdResumesRoundWithThrough()
        {
            StartRound();
            Play(seek: true);
            Run(2);
            var result = UI.resultPanel;
            Assert.True(result.losePanel.gameObject.activeSelf);
            // A seeker who runs out of time loses and is offered the ad revive button.
            Assert.Equal("时间到，抓到的人不够", result.losePanel.loseLab.text);
            Assert.True(result.seekerAdBtn.activeSelf);

            result.StartThoughGameBtn();
            Assert.Equal(LevelGameState.Playing, Level.GameState);
            Assert.False(result.gameObject.activeSelf);
            // The revive lets the player pass through walls by ignoring Player–Wall collisions.
            Assert.True(Physics.GetIgnoreLayerCollision((int)Layer.Player, (int)Layer.Wall));
            Run(1.2f);
            // The timer reads 1 at 1.2 seconds and the round ends within another second, which
            // fits about two extra seconds of play.
            Assert.Equal("1", UI.timeLab.text);
            Assert.Equal(LevelGameState.Playing, Level.GameState);

            Run(1);
            Assert.Equal(LevelGameState.End, Level.GameState);
            Assert.True(result.losePanel.gameObject.activeSelf);
        }

        [Fact]
        public void WinPanel_CoinsDoubledOnceByAd_FifthLevelFillsSkinBar_AwardAdEquipsSkin()
        {
            StartRound(() =>
            {
                Data.Level = 4;
                // Data.Level 4 with step 4 makes this win the fifth step, so the bar fills to 1
                // and the skin award follows.
                Data.LevelSkinStep = 4;
            });
            Play();
            Walk(1, 0, 1);
            Run(1);
            var win = UI.resultPanel.winPanel;
            Assert.True(win.gameObject.activeSelf);
            Assert.Equal("0", win.rescuedNumLab.text);
            Assert.Equal("20", win.collectNumLab.text);
            Assert.Equal("20", win.doubleLab.text);

            win.DoubleGoldBtn();
            // Doubling adds the 20 collected coins again, for 40, and the button hides so it can
            // be used only once.
            Assert.Equal(40, Data.Gold);
            Assert.False(win.doubleBtn.activeSelf);

            Assert.True(win.SkinProgressObj.activeSelf);
            // The disable mask blocks input while the bar fills and is gone after about one
            // second.
            Assert.True(UI.disableMask.activeSelf);
            Run(1.1f);
            Assert.Equal(1, win.SkinProgressImg.fillAmount);
            Assert.False(UI.disableMask.activeSelf);
            var award = UI.skinAwardPanel;
            Assert.True(award.gameObject.activeSelf);
            Assert.Equal("Skin3", award.SkinImg.sprite.name);

            award.AdBtnEvent();
            Assert.False(award.gameObject.activeSelf);
            Assert.Contains(3, Data.Skins);
            Assert.Equal(3, Data.SkinId);
            // Watching the award ad adds skin 3, equips it and puts its material on the player.
            Assert.Equal("Skin3", Player.GetComponentInChildren<SkinnedMeshRenderer>().sharedMaterial.name);
        }

        [Fact]
        public void SkinShop_ListsSkins_TooLittleGoldShowsTip_AdGold_BuyAndChoose()
        {
            Start(setup: () => Data.Gold = 50);
            var shop = UI.GetComponentInChildren<RoleListPanel>(true);
            shop.Show();
            var items = shop.itemGroup.GetComponentsInChildren<RoleBuyItem>();
            // Skin 0 is owned and selected, so it shows the selected sprite and no price; skin 1
            // costs 100.
            Assert.Equal(4, items.Length);
            Assert.Same(items[0].selectedSprite, items[0].bgImg.sprite);
            Assert.False(items[0].priceObj.activeSelf);
            Assert.Equal("100", items[1].priceLab.text);

            items[1].BuyBtn();
            Assert.True(UI.tipsPanel.gameObject.activeSelf);
            // With 50 gold the purchase fails with a tip, gold stays at 50, and choosing the
            // unowned skin changes nothing.
            Assert.Equal("金币数量不足 :)", UI.tipsPanel.MsgText.text);
            Assert.Equal(50, Data.Gold);
            items[1].SelectBtn();
            Assert.Equal(0, Data.SkinId);

            shop.AdsAddGoldBtn();
            // The ad adds 100 gold, so the 100 price leaves 50 after buying.
            Assert.Equal("150", UI.goldLab.text);
            items[1].BuyBtn();
            Assert.Equal(50, Data.Gold);
            Assert.Contains(1, Data.Skins);
            Assert.False(items[1].priceObj.activeSelf);

            items[1].SelectBtn();
            Assert.Equal(1, Data.SkinId);
            Assert.Same(items[1].selectedSprite, items[1].bgImg.sprite);
            Assert.NotSame(items[0].selectedSprite, items[0].bgImg.sprite);
            Assert.Equal("Skin1", Player.GetComponentInChildren<SkinnedMeshRenderer>().sharedMaterial.name);
        }

        [Fact]
        public void PetShop_BuyWithGoldOrAd_ChosenPetShowsFollowsAndDances()
        {
            Start(setup: () => Data.Gold = 250);
            var shop = UI.GetComponentInChildren<PetListPanel>(true);
            shop.Show();
            var items = shop.itemGroup.GetComponentsInChildren<PetBuyItem>();
            Assert.Equal(2, items.Length);
            // Pet 1 costs 200 gold, and pet 2 has no price and is bought through an ad.
            Assert.Equal("200", items[0].PriceLab.text);
            Assert.False(items[1].PriceObj.activeSelf);

            items[0].BuyBtnEvent();
            Assert.Equal(50, Data.Gold);
            Assert.Contains(1, Data.Pets);
            items[1].BuyBtnEvent();
            Run(3.8f);
            // The ad pet is granted between 3.8 and 4.1 seconds after the button, not at once.
            Assert.DoesNotContain(2, Data.Pets);
            Run(0.3f);
            Assert.Contains(2, Data.Pets);

            items[0].SelectBtnEvent();
            Assert.Equal(1, Data.PetId);
            var pet = GameManager.Instance.PetController.transform;
            Assert.Equal("Dog", pet.GetComponentInChildren<Renderer>().sharedMaterial.name);

            UI.HideBtn();
            Walk(1, 0, 1);
            Run(0.5f);
            // After the round starts the chosen pet stays within 2.5 units of the walking player.
            Assert.True(Vector3.Distance(pet.position, Player.transform.position) < 2.5f);
            Run(2.5f);
            // After 2.5 more seconds the pet's PetAnimState must be 3.
            Assert.Equal(3, pet.GetComponentInChildren<Animator>().GetInteger("PetAnimState"));
        }

        [Fact]
        public void Settings_AudioToggleAndJoystickSizeAreStoredAndShown()
        {
            Start();
            var settings = UI.GetComponentInChildren<SettingPanel>(true);
            settings.Show();
            Run(0.1f);
            Assert.Same(settings.PlaySprite, settings.AudioState.sprite);

            settings.ChangeAudioStateBtnEvent();
            Assert.False(AudioManager.AllowPlay);
            Assert.Same(settings.MuteSprite, settings.AudioState.sprite);
            // Muting is stored as AllowPlay 0 in PlayerPrefs; 1 is the default when the key is
            // missing.
            Assert.Equal(0, PlayerPrefs.GetInt("AllowPlay", 1));

            settings.Slider.value = 0.4f;
            settings.OnJoystickChanged();
            // A slider value of 0.4 gives a joystick scale of 0.7 and is saved as JoystickSize in
            // PlayerData.
            Assert.Equal(0.7f, UI.variableJoystick.transform.localScale.x, 3);
            Assert.Equal(0.4f, JsonUtility.FromJson<PlayerDataEntity>(PlayerPrefs.GetString("PlayerData")).JoystickSize);
        }

        [Fact]
        public void AdsAndAnalytics_LevelAndAdEventsAreWritten()
        {
            StartRound();
            Play();
            Run(2);
            UI.resultPanel.winPanel.DoubleGoldBtn();

            var expected = new[]
            {
                "TD: level 0_1 state 0", "TD: level event Start seeker False seekers 1", "TD: level 0_1 state 1",
                "TD: level event Win seeker False seekers 1", "Ads: interstitial 1000 shown", "Ads: banner 1 closed",
                "Ads: video 3 watched", "TD: ad video 双倍金币 False"
            };
            // Each expected line is searched from the index of the one before, so the lines must
            // appear in this order, with any other lines allowed between them.
            var lines = Log.Split('\n').Select(l => l.Trim()).ToList();
            var at = 0;
            foreach (var line in expected)
            {
                at = lines.IndexOf(line, at);
                Assert.True(at >= 0, "missing in order: " + line);
            }
        }

        [Fact]
        public void Markers_NameLabelsFollowHeads_AlertedSeekerWarns_OffScreenSeekerSign()
        {
            Start(setup: () => Tuning.PrepareTime = 1);
            Place(Player, 0, -5);
            Play();
            var seeker = Level.GetAISeeker();
            // The arrow is the first seeker sign; it stays off while the seeker is on screen.
            var arrow = UI.SeekerSigns[0].GetComponentInChildren<Image>();
            Place(seeker, 0, 0, 0, 10);
            Run(1);
            Assert.False(arrow.enabled);

            foreach (var ai in Level.GetComponentsInChildren<AIContrller>())
            {
                var label = UI.GetComponentsInChildren<Text>().Single(t => t.text == ai.RoleName).transform.parent;
                Assert.True(label.gameObject.activeInHierarchy);
                var head = RectTransformUtility.WorldToScreenPoint(Camera.main, ai.transform.Find("NamePoint").position);
                // Each AI's name label must sit within 1 screen unit of its NamePoint projected
                // through the main camera.
                Assert.True(Vector2.Distance(head, label.position) < 1);
            }

            Run(1.5f);
            // By 2.5 seconds the seeker has switched to Warning, and the first warn sign is shown.
            Assert.Equal(RolePlayState.Warning, seeker.RolePlayState);
            Assert.True(UI.warnSigns[0].gameObject.activeSelf);

            Place(seeker, -28, 28);
            Run(0.1f);
            // Moving the seeker to a far corner takes it off screen, and the arrow turns on.
            Assert.True(arrow.enabled);
        }

        [Fact]
        public void Markers_HideablesShowOnlyInPlayerView_ScanFanFeedsMaterial()
        {
            Start(setup: () => Tuning.PrepareTime = 1);
            Play(seek: true);
            // The hideable on the positive x side starts with its renderer off because it is
            // outside the player's view.
            var bush = Level.GetComponentsInChildren<Hideable>().Single(h => h.transform.position.x > 0).GetComponent<MeshRenderer>();
            Assert.False(bush.enabled);

            Place(Player, 10, -12, 10, 0);
            Run(0.1f);
            Assert.True(bush.enabled);
            // Seen from 12 units away the bush shows, but at 6.5 units it is hidden again.
            Place(Player, 10, -6.5f, 10, 0);
            Run(0.1f);
            Assert.False(bush.enabled);

            // The Scan material's 256-entry _FloatArray must hold at least one distance in (0, 2]
            // and at least one -1 entry.
            var fan = Player.GetComponentInChildren<Scan>().mat.GetFloatArray("_FloatArray");
            Assert.Equal(256, fan.Length);
            Assert.Contains(fan, d => d > 0 && d <= 2);
            Assert.Contains(-1, fan);
        }
    }
}
