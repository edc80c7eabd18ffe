/*
 * Checks single game rules, one per test: listener bookkeeping in EventSender, the queue of item
 * events an AI seeker follows, how roles are assigned, how a round's result and its gold are
 * decided, movement during prepare, catch and rescue cooldowns, and random index picks. Private
 * state is read through reflection wherever no public member exposes it. Theories list their
 * inputs with the expected outcome in the InlineData rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace HideSeek.Tests
{
    [Collection("Scene")]
    public class RuleTests : SceneTest
    {
        [Fact]
        public void EventSender_DuplicateAddRunsTwice_RemoveDropsAllCopies()
        {
            var sender = new EventSender<string, int>();
            var total = 0;
            Action<int> add = v => total += v;
            // The same delegate is added twice, so one send adds 1 twice and gives a total of 2.
            sender.AddListener("k", add);
            sender.AddListener("k", add);
            sender.SendMessage("k", 1);
            Assert.Equal(2, total);

            // One remove drops both copies, and removing under a key that was never added is
            // allowed.
            sender.RemoveListener("k", add);
            sender.RemoveListener("missing", add);
            Assert.False(sender.HasListener("k"));
            sender.SendMessage("k", 1);
            Assert.Equal(2, total);
        }

        [Theory]
        [InlineData("F1 F2", "F1@0", RolePlayState.Warning)]
        [InlineData("F1 F1 F1 F1 F1 F1 F1 F1 F1", "F1@2 F1@3 F1@4 F1@5 F1@6 F1@7 F1@8", RolePlayState.Warning)]
        [InlineData("F1 W", "F1@0", RolePlayState.Warning)]
        [InlineData("G D", "G@0", RolePlayState.Search)]
        [InlineData("G W", "W@1", RolePlayState.Warning)]
        [InlineData("G F1", "F1@1", RolePlayState.Search)]
        public void AISeekerQueue_FollowsOneFootprintTrail_WarnReplacesOtherQueues(string sent, string queued, RolePlayState state)
        {
            // Both distances are -1 while the round starts so nothing is sensed early, then 15
            // once play begins, so every sent event at offsets 0 to 8 is in range.
            StartRound(() => Tuning.AISeekerSenseDis = Tuning.FootPrintDis = -1);
            Play();
            Tuning.AISeekerSenseDis = Tuning.FootPrintDis = 15;
            var seeker = Level.GetAISeeker();
            var origin = seeker.transform.position;
            var tokens = sent.Split(' ');
            for (var n = 0; n < tokens.Length; n++)
            {
                var type = tokens[n][0] == 'F' ? ItemEventType.FootPrint
                    : tokens[n][0] == 'G' ? ItemEventType.Gold
                    : tokens[n][0] == 'W' ? ItemEventType.Warn : ItemEventType.Door;
                // tokens[n][1] - '0' turns the digit character into its number; tokens with one
                // letter get id 0.
                var id = tokens[n].Length > 1 ? tokens[n][1] - '0' : 0;
                EventUtil.SendMessage(GameEventType.ItemEvent, new ItemEventStruct(id, type, origin + Vector3.right * n));
            }

            // The queue is the private _itemEvents list on the seeker, read by reflection.
            var queue = (List<ItemEventStruct>)typeof(AIContrller).GetField("_itemEvents", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(seeker);
            // Each entry is written as its first enum letter, the footprint id for footprints,
            // '@', and its x offset from the seeker rounded to an int, the same form as the queued
            // column.
            var shown = queue.Select(e => e.EventType.ToString()[0] + (e.EventType == ItemEventType.FootPrint ? e.Id.ToString() : "") +
                                          "@" + Mathf.RoundToInt(e.Position.x - origin.x));
            Assert.Equal(queued, string.Join(" ", shown));
            Assert.Equal(state, seeker.RolePlayState);
        }

        [Theory]
        [InlineData(0, false, 1, null, RolePlayType.People, 1, 2, "0/3")]
        [InlineData(0, true, 1, null, RolePlayType.Seeker, 0, 3, "0/3")]
        [InlineData(0, false, 2, null, RolePlayType.People, 2, 1, "0/2")]
        [InlineData(0, false, 1, "AI3", RolePlayType.People, 1, 2, "0/3")]
        [InlineData(0, false, 2, "AI2", RolePlayType.People, 2, 1, "0/2")]
        [InlineData(4, false, 1, null, RolePlayType.People, 0, 2, "0/3")]
        [InlineData(4, true, 1, null, RolePlayType.Seeker, 0, 2, "0/2")]
        public void RoleAssignment_BossThenPlayerThenNamedSeekerThenRandom_RestHide(int level, bool seek, int seekerNum,
            string namedSeeker, RolePlayType player, int aiSeekers, int aiHiders, string caughtLabel)
        {
            Start(setup: () => Data.Level = level);
            if (namedSeeker != null)
            {
                // Renaming a role to "Seeker" makes it the seeker it must pick before any random
                // ones.
                Role(namedSeeker).name = "Seeker";
            }

            Level.InitAllRoleType(seek, seekerNum);

            Assert.Equal(player, Player.RolePlayType);
            Assert.Equal(aiSeekers, AIs(RolePlayType.Seeker).Length);
            Assert.Equal(aiHiders, AIs(RolePlayType.People).Length);
            Assert.Equal(level == 4 ? 1 : 0, AIs(RolePlayType.Boos).Length);
            // SeekerNum counts the AI seekers, the boss when present and the player when seeking.
            Assert.Equal(aiSeekers + (level == 4 ? 1 : 0) + (seek ? 1 : 0), Level.SeekerNum);
            Assert.Equal(caughtLabel, UI.caughtNumLab.text);
            if (namedSeeker != null)
            {
                Assert.Equal(RolePlayType.Seeker, Role("Seeker").RolePlayType);
            }

            var names = AIs(RolePlayType.Seeker).Concat(AIs(RolePlayType.People)).Select(ai => ai.RoleName).ToList();
            Assert.All(names, n => Assert.False(string.IsNullOrEmpty(n)));
            // Every AI gets a non-empty name, and no two share one.
            Assert.Equal(names.Count, names.Distinct().Count());
        }

        [Theory]
        [InlineData(true, 1, 2, false)]
        [InlineData(true, 2, 2, true)]
        [InlineData(false, 0, 2, true)]
        public void Result_SeekerWinsAtMinPeopleNum_HiderWinsWhileFree_NamesOnlyForSeeker(bool seek, int caught, int min, bool win)
        {
            StartRound(() => Tuning.MinPeopleNum = min);
            Play(seek);
            var hiders = AIs(RolePlayType.People);
            Place(Player, 0, -12, 0, 0);
            for (var i = 0; i < hiders.Length; i++)
            {
                // The first caught hiders stand 3 units in front of the player at x = i - 1, z =
                // -9; the rest go to (20 + i, 20), outside the player's view.
                Place(hiders[i], i < caught ? i - 1 : 20 + i, i < caught ? -9 : 20);
            }

            Run(2);

            var result = UI.resultPanel;
            Assert.Equal(LevelGameState.End, Level.GameState);
            Assert.Equal(win, result.winPanel.gameObject.activeSelf);
            Assert.Equal(!win, result.losePanel.gameObject.activeSelf);
            Assert.Equal(seek, result.seekerPanel.activeSelf);
            if (seek)
            {
                var listed = result.caughtGroup.GetComponentsInChildren<Text>().Select(t => t.text).ToList();
                Assert.Equal(hiders.Take(caught).Select(h => h.RoleName).OrderBy(n => n), listed.Take(caught).OrderBy(n => n));
                Assert.Equal(hiders.Skip(caught).Select(h => h.RoleName).OrderBy(n => n), listed.Skip(caught).OrderBy(n => n));
            }

            Assert.Equal(caught * Tuning.CaughtGold, Data.Gold);
            // A second EndGame message must not pay the catch gold again.
            EventUtil.SendMessage(GameEventType.EndGame);
            Assert.Equal(caught * Tuning.CaughtGold, Data.Gold);
            // Exactly one analytics line reports the win or fail event.
            Assert.Single(Log.Split('\n'), line => line.StartsWith("TD: level event " + (win ? "Win" : "Fail")));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Prepare_OnlyHidersMove_SeekersFacepalm(bool seek)
        {
            Start();
            var roles = Level.GetComponentsInChildren<RoleController>();
            var starts = roles.Select(r => r.transform.position).ToArray();
            if (seek)
            {
                UI.SeekBtn();
            }
            else
            {
                UI.HideBtn();
            }

            // Walk moves the player for 2 seconds; a seeking player must stay put as well.
            Walk(1, 0, 2);

            Assert.Equal(LevelGameState.Prepare, Level.GameState);
            for (var i = 0; i < roles.Length; i++)
            {
                var isHider = roles[i].RolePlayType == RolePlayType.People;
                // Only hiders may move more than 1 unit during prepare; every seeker, AI or
                // player, stays and plays Facepalm.
                Assert.Equal(isHider, Vector3.Distance(starts[i], roles[i].transform.position) > 1);
                if (!isHider)
                {
                    Assert.Equal((int)AnimState.Facepalm, roles[i].GetComponent<Animator>().GetInteger(AnimParam.State));
                }
            }
        }

        [Fact]
        public void Catch_OnlyWhilePlaying_OnceUntilRescued_CoolDownsHold_PlayerRescueCounts()
        {
            StartRound(() =>
            {
                Tuning.LevelTime = 60;
                // Speed 0 keeps every role where Place puts it, and the 1 second cooldowns set the
                // times checked below.
                Tuning.RoleInitSpeed = 0;
                Tuning.RescuedCoolTime = 1;
                Tuning.CaughtCoolTime = 1;
            });
            UI.HideBtn();
            var seeker = Level.GetAISeeker();
            var hider = AIs(RolePlayType.People)[0];
            Place(seeker, 0, 0, 0, 10);
            Place(hider, 0, 3);
            Run(0.5f);
            Assert.Equal(RolePlayState.Normal, hider.RolePlayState);

            Run(0.6f);
            Assert.Equal(RolePlayState.Caught, hider.RolePlayState);
            // Staying in view longer leaves one ItemObj and one counted catch, so the same hider
            // is not caught twice.
            Run(0.5f);
            Assert.Single(hider.GetComponentsInChildren<ItemObj>());
            Assert.Equal("1/3", UI.caughtNumLab.text);

            Place(seeker, 25, -25, 30, -30);
            Place(Player, 0, 3.5f);
            Run(0.1f);
            // The player arrives about 0.5 seconds after the catch, inside the 1 second
            // RescuedCoolTime, so the hider stays caught. It leaves, and 0.5 seconds later it
            // comes back, past the cooldown, and frees the hider.
            Assert.Equal(RolePlayState.Caught, hider.RolePlayState);
            Place(Player, 0, -12);
            Run(0.5f);
            Place(Player, 0, 3.5f);
            Run(0.1f);
            Assert.Equal(RolePlayState.Normal, hider.RolePlayState);
            Assert.Empty(hider.GetComponentsInChildren<ItemObj>());

            Place(Player, 0, -12);
            Place(seeker, 0, 0, 0, 10);
            Run(0.3f);
            // 0.3 seconds after the rescue the hider is still free under the 1 second
            // CaughtCoolTime; at 1.3 seconds it is caught again.
            Assert.Equal(RolePlayState.Normal, hider.RolePlayState);
            Run(1);
            Assert.Equal(RolePlayState.Caught, hider.RolePlayState);
            // The player's rescue is counted once and pays Salvation.
            Assert.Equal(1, Level.LevelDataResultEntity.RescuedNum);
            Assert.Equal(Tuning.Salvation, Level.LevelDataResultEntity.RescuedGold);
        }

        [Theory]
        [InlineData(5, 0, 0)]
        [InlineData(5, 3, 3)]
        [InlineData(5, 5, 5)]
        public void RandomCountNumber_CountDistinctIndicesBelowTotal_NoneOrAllAtTheEdges(int total, int count, int length)
        {
            // Seeding Unity's random makes the first pick repeatable.
            UnityEngine.Random.InitState(3);
            var picked = MarkTools.RandomCountNumber(total, count);
            Assert.Equal(length, picked.Length);
            Assert.Equal(length, picked.Distinct().Count());
            Assert.All(picked, i => Assert.InRange(i, 0, total - 1));

            // Over 100 calls every index in [0, total) must come up when count is above 0, and
            // none when count is 0.
            var seen = Enumerable.Range(0, 100).SelectMany(_ => MarkTools.RandomCountNumber(total, count)).Distinct().Count();
            Assert.Equal(length == 0 ? 0 : total, seen);
        }
    }
}
