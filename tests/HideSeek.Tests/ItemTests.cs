/*
 * Scene tests for a hider round's pickups set every item effect to last one second and the level
 * to six seconds. They record each item event sent on the event bus, move the player by walking or
 * placing it, and then check the player, the UI, the seekers' alerts and the saved data.
 * StartHiderRound sets the tuning inside the StartRound setup and adds the listener before Play,
 * so the list catches events from the whole round. Sharing the Scene collection keeps these tests
 * from running in parallel with others in it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace HideSeek.Tests
{
    [Collection("Scene")]
    public class ItemTests : SceneTest
    {
        /// <summary>
        /// Every ItemEventStruct sent since StartHiderRound; tests search it by event type,
        /// position and Id.
        /// </summary>
        private readonly List<ItemEventStruct> _events = new List<ItemEventStruct>();

        private void StartHiderRound(bool showAll = true)
        {
            StartRound(() =>
            {
                GameManager.Instance.IsDebug = showAll;
                Tuning.AccTime = 1;
                Tuning.ThroughTime = 1;
                Tuning.InvTime = 1;
                Tuning.LevelTime = 6;
            });
            EventUtil.AddListener(GameEventType.ItemEvent, e => _events.Add((ItemEventStruct)e));
            Play();
        }

        /// <summary>
        /// True only when the player's child at that name or path exists and is itself active;
        /// activeSelf ignores the parents, and a missing child gives false through the object's
        /// bool conversion.
        /// </summary>
        private static bool Active(string name)
        {
            var child = Player.transform.Find(name);
            return child && child.gameObject.activeSelf;
        }

        [Fact]
        public void ThroughKeyAndGold_TakeEffect_AlertSeekers_AndUsedItemsShapeNextLevel()
        {
            StartHiderRound();
            foreach (var hider in AIs(RolePlayType.People))
            {
                hider.enabled = false;
            }

            Walk(-1, 0, 1);

            // While Through is active, player-wall collisions are ignored and the halo shows. One
            // key is held, so key image 0 shows the has-key sprite and image 1 the no-key sprite.
            Assert.True(Physics.GetIgnoreLayerCollision((int)Layer.Player, (int)Layer.Wall));
            Assert.True(Active("ThroughHalo"));
            Assert.Equal(1, Tuning.GetKeyNum());
            Assert.True(UI.topKeyPanel.gameObject.activeSelf);
            Assert.Same(UI.topKeyPanel.hasKeySprite, UI.topKeyPanel.keyImages[0].sprite);
            Assert.Same(UI.topKeyPanel.noKeySprite, UI.topKeyPanel.keyImages[1].sprite);

            // Two more seconds outlast ThroughTime 1, so walls collide again and the halo hides.
            // The gold pickups at z -8 and -4 make the label twice GoldCoin.
            Walk(1, 0, 2);
            Assert.False(Physics.GetIgnoreLayerCollision((int)Layer.Player, (int)Layer.Wall));
            Assert.False(Active("ThroughHalo"));
            Assert.Equal((2 * Tuning.GoldCoin).ToString(), UI.goldLab.text);
            Assert.Contains(_events, e => e.EventType == ItemEventType.Gold && e.Position == new Vector3(0, 0, -8));
            Assert.Contains(_events, e => e.EventType == ItemEventType.Gold && e.Position == new Vector3(0, 0, -4));

            // Walking took 1 + 2 = 3 seconds and 3.5 more pass LevelTime 6, so the round ends in a
            // win with the gold, the key and both used item types in Data.
            Run(3.5f);
            Assert.True(UI.resultPanel.winPanel.gameObject.activeSelf);
            Assert.Equal(2 * Tuning.GoldCoin, Data.Gold);
            Assert.Equal(1, Data.Key);
            Assert.Contains((int)ItemType.Key, Data.CurLevetItem);
            Assert.Contains((int)ItemType.Through, Data.CurLevetItem);

            // With Key and Through in CurLevetItem, level 2 starts with no active children under
            // KeyObjs or ThroughObjs.
            GameManager.Instance.IsDebug = false;
            UI.resultPanel.NextLevelBtn();
            Assert.Equal(2, Level.Id);
            Assert.Equal(0, ActiveChildren("KeyObjs"));
            Assert.Equal(0, ActiveChildren("ThroughObjs"));
        }

        [Fact]
        public void Accelerate_RaisesSpeedWithTrailForAccTime()
        {
            StartHiderRound();
            Walk(0, 1, 1);
            Assert.True(Player.transform.position.x < -12.5f);
            Assert.True(Active("AccTrailing"));

            // Run(1) outlasts AccTime 1, so the one-second return walk covers 10 units, checked to
            // 0 decimal places, and the trail is off.
            Run(1);
            var x = Player.transform.position.x;
            Walk(0, -1, 1);
            Assert.Equal(10, Player.transform.position.x - x, 0);
            Assert.False(Active("AccTrailing"));
        }

        [Fact]
        public void Invisible_SeeThroughAndNotCaughtForInvTime()
        {
            StartHiderRound();
            // Half a second of walking picks up the item, so the body takes the hide material at
            // alpha 0.5.
            Walk(0, -1, 0.5f);
            var body = Player.GetComponentInChildren<SkinnedMeshRenderer>();
            Assert.Equal(PrefabsManager.Instance.peopleHideMaterial.name, body.sharedMaterial.name);
            Assert.Equal(0.5f, body.sharedMaterial.color.a);

            var x = Player.transform.position.x;
            // With a seeker placed at the player's x, the player is not caught 0.3 s later. One
            // more second passes InvTime 1, so the player is caught and the body is back on Skin0.
            Place(Level.GetAISeeker(), x, -15, x, -12);
            Run(0.3f);
            Assert.Equal(RolePlayState.Normal, Player.RolePlayState);

            Run(1);
            Assert.Equal(RolePlayState.Caught, Player.RolePlayState);
            Assert.Equal("Skin0", body.sharedMaterial.name);
        }

        [Fact]
        public void Teleport_SendsPlayerToThePairedPoint()
        {
            StartHiderRound();
            // From (-24, -13), a 0.3 s walk ends at x 24 to one decimal place, with z between 10
            // and 12.5.
            Place(Player, -24, -13);
            Walk(1, 0, 0.3f);

            var position = Player.transform.position;
            Assert.Equal(24, position.x, 1);
            Assert.InRange(position.z, 10, 12.5f);
        }

        [Fact]
        public void WaterSpot_LeavesFootprintsThatAlertSeekers()
        {
            StartHiderRound(showAll: false);
            // IsDebug is false for this test. The player starts 3 units before the first ItemObj
            // under WaterSpotObjs on z.
            var spot = Level.transform.Find("WaterSpotObjs").GetComponentInChildren<ItemObj>().transform.position;
            Place(Player, spot.x, spot.z - 3);
            Walk(1, 0, 1);

            // The footprint audio is playing, and there are at least two FootPrint events, all
            // with the first one's Id and at the spot's x to one decimal place.
            Assert.True(Player.GetComponentInChildren<FootPrint>().GetComponent<AudioSource>().isPlaying);
            var prints = _events.Where(e => e.EventType == ItemEventType.FootPrint).ToList();
            Assert.True(prints.Count >= 2);
            Assert.All(prints, e => Assert.Equal(prints[0].Id, e.Id));
            Assert.All(prints, e => Assert.Equal(spot.x, e.Position.x, 1));
        }

        [Fact]
        public void WaterPool_SwimStateWhileInside()
        {
            StartHiderRound();
            var animator = Player.GetComponent<Animator>();
            Place(Player, -20, -14);
            // After 0.45 s of walking from (-20, -14), SwimState is 1; after another second of
            // walking it is back to 0.
            Walk(1, 0, 0.45f);
            Assert.Equal(1, animator.GetInteger(AnimParam.SwimState));

            Walk(1, 0, 1);
            Assert.Equal(0, animator.GetInteger(AnimParam.SwimState));
        }

        [Fact]
        public void Door_AlertsOnHidersTouch()
        {
            StartHiderRound();
            // The Door event must carry the exact position of the DoorController under DoorObjs.
            var door = Level.transform.Find("DoorObjs").GetComponentInChildren<DoorController>().transform.position;
            Place(Player, door.x, door.z - 2);
            Walk(1, 0, 0.3f);

            Assert.Contains(_events, e => e.EventType == ItemEventType.Door && e.Position == door);
        }
    }
}
