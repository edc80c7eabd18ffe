using System;
using System.IO;
using System.Linq;
using HideSeek.Example;
using UnityEngine;
using Xunit;

namespace HideSeek.Tests
{
    [CollectionDefinition("Scene", DisableParallelization = true)]
    public class SceneCollection
    {
    }

    /// <summary>
    /// Builds a fresh scene the way the example does and runs its frames. Console output is
    /// captured; a test fails when the engine reported an exception from game code.
    /// </summary>
    public abstract class SceneTest : IDisposable
    {
        private readonly TextWriter _console = Console.Out;
        private readonly StringWriter _log = new StringWriter();
        private string _prefsFile;

        protected SceneTest()
        {
            Console.SetOut(_log);
        }

        protected string Log => _log.ToString();

        protected static LevelController Level => GameManager.Instance.CurLevelCtrl;

        protected static PlayerDataEntity Data => DataManager.Instance.PlayerData;

        protected static DataManager Tuning => DataManager.Instance;

        protected static UIManager UI => UIManager.Instance;

        protected static PlayerContrller Player => Level.PlayerContrller;

        /// <summary>
        /// A fresh scene: new PlayerPrefs file (unless kept, for a restart), a fixed seed, then
        /// setup before the first frame (player data edited there is saved), then 1 s of frames.
        /// The guide is skipped unless guide is true.
        /// </summary>
        protected void Start(int seed = 1, Action setup = null, bool guide = false, bool keepPrefs = false)
        {
            EngineHost.Reset();
            if (!keepPrefs || _prefsFile == null)
            {
                _prefsFile = Path.Combine(Path.GetTempPath(), "hideseek-" + Guid.NewGuid().ToString("N") + ".json");
            }

            Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", _prefsFile);
            UnityEngine.Random.InitState(seed);
            SceneBuilder.Build();
            if (!keepPrefs && !guide)
            {
                Data.GuideStage = 1;
            }

            setup?.Invoke();
            DataManager.Instance.SavePlayerData();
            Run(1);
        }

        /// <summary>
        /// A scene for a short hider or seeker round: 1 s of Prepare, 2 s of play, AI seekers
        /// standing still (long WaitTime), so that time over is a win for a free hider.
        /// </summary>
        protected void StartRound(Action setup = null)
        {
            Start(setup: () =>
            {
                Tuning.PrepareTime = 1;
                Tuning.LevelTime = 2;
                Tuning.WaitTime = 100;
                setup?.Invoke();
            });
        }

        protected static void Run(float seconds)
        {
            EngineHost.Run(seconds, Program.FrameTime);
        }

        protected static void Play(bool seek = false)
        {
            if (seek)
            {
                UI.SeekBtn();
            }
            else
            {
                UI.HideBtn();
            }

            Run(Tuning.PrepareTime + 0.1f);
            Assert.Equal(LevelGameState.Playing, Level.GameState);
        }

        protected static RoleController Role(string name)
        {
            return Level.GetComponentsInChildren<RoleController>().First(role => role.name == name);
        }

        protected static AIContrller[] AIs(RolePlayType type)
        {
            return Level.GetComponentsInChildren<AIContrller>().Where(ai => ai.RolePlayType == type).ToArray();
        }

        protected static void Place(Component role, float x, float z, float? lookX = null, float? lookZ = null)
        {
            role.transform.position = Level.transform.position + new Vector3(x, 0, z);
            if (lookX != null)
            {
                role.transform.LookAt(Level.transform.position + new Vector3(lookX.Value, 0, lookZ.Value));
            }
        }

        protected static void Walk(float horizontal, float vertical, float seconds)
        {
            EngineHost.SetAxis("Horizontal", horizontal);
            EngineHost.SetAxis("Vertical", vertical);
            Run(seconds);
            EngineHost.SetAxis("Horizontal", 0);
            EngineHost.SetAxis("Vertical", 0);
        }

        protected static int ActiveChildren(string group)
        {
            var tf = Level.transform.Find(group);
            return Enumerable.Range(0, tf.childCount).Count(i => tf.GetChild(i).gameObject.activeSelf);
        }

        public void Dispose()
        {
            Console.SetOut(_console);
            if (_prefsFile != null && File.Exists(_prefsFile))
            {
                File.Delete(_prefsFile);
            }

            var exceptions = Log.Split('\n').Where(line => line.StartsWith("Exception:")).ToArray();
            Assert.True(exceptions.Length == 0, string.Join("\n", exceptions));
        }
    }
}
