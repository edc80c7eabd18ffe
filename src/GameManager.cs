/*
 * Builds the playable level. InitLevel destroys any current level controller and picks a config by
 * cycling the player's level number through LevelCfgs. It then chooses Award, Boss or Normal,
 * instantiates the level prefab at the background's point and shows the start screen.
 */
using UnityEngine;

namespace HideSeek
{
    /// <summary>
    /// The scene's root: builds the level on Start and on every InitLevel event.
    /// </summary>
    public class GameManager : MonoBehaviour
    {
        public static GameManager Instance;

        public bool ShowAd;
        public bool IsDebug;
        public PetController PetController;
        public LevelBGController BgController;
        public NoAdsService NoAdsService = new NoAdsService();

        public PlayerContrller PlayerContrller { get; set; }

        public LevelController CurLevelCtrl { get; private set; }

        public LevelType LevelType { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        private void OnEnable()
        {
            // Paired with the removal in OnDisable so a disabled manager gets no InitLevel calls.
            EventUtil.AddListener(GameEventType.InitLevel, InitLevel);
        }

        private void OnDisable()
        {
            EventUtil.RemoveListener(GameEventType.InitLevel, InitLevel);
        }

        private void Start()
        {
            InitLevel(null);
        }

        public bool IsFirstPassLevel()
        {
            // Level counts passed levels, so 0 means none passed yet.
            return DataManager.Instance.PlayerData.Level == 0;
        }

        /// <summary>
        /// A random LevelBGCfg of that Type, null if there is none.
        /// </summary>
        public LevelBGCfg GetRandomLevelBGCfg(int type)
        {
            var cfgs = DataManager.Instance.LevelBGCfgs.FindAll(cfg => cfg.Type == type);
            return cfgs.Count == 0 ? null : cfgs[Random.Range(0, cfgs.Count)];
        }

        private void InitLevel(object obj)
        {
            if (CurLevelCtrl)
            {
                CurLevelCtrl.Destroy();
            }

            var playerData = DataManager.Instance.PlayerData;
            var levelCfgs = DataManager.Instance.LevelCfgs;
            // Configs repeat once exhausted: with 12 configs, Level 13 uses config 1.
            var levelCfg = levelCfgs[playerData.Level % levelCfgs.Count];
            // 集齐三把钥匙进入奖励关，钥匙用掉；否则每第五关是 Boss 关
            if (playerData.Key >= 3)
            {
                LevelType = LevelType.Award;
                // The three keys are spent and saved at once.
                playerData.Key -= 3;
                DataManager.Instance.SavePlayerData();
            }
            else if ((playerData.Level + 1) % 5 == 0)
            {
                LevelType = LevelType.Boss;
            }
            else
            {
                LevelType = LevelType.Normal;
            }

            // The prefab name is the config's Name under Resources/HideSeek/Levels.
            var levelPfb = Resources.Load<GameObject>("HideSeek/Levels/" + levelCfg.Name);
            CurLevelCtrl = Instantiate(levelPfb, BgController.GetPointPosition(), Quaternion.identity).GetComponent<LevelController>();
            CurLevelCtrl.InitLevel(levelCfg);
            UIManager.Instance.ShowStartScreen();
        }
    }
}
