/*
 * Holds the tuning values, the JSON configs and the persisted player data for the game. Awake
 * loads the configs and restores the player data from PlayerPrefs, or creates a fresh record.
 * During a level, InitLevelData keeps the live result, so the gold and key getters add its
 * not-yet-credited amounts to the saved totals. SaveLevelData then credits only the difference
 * since its last call. Every mutator writes the whole player record back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HideSeek
{
    /// <summary>
    /// Tuning values, the configs from Resources/HideSeek/Configs and the saved player data. The
    /// player data is written to PlayerPrefs on every change.
    /// </summary>
    public class DataManager : MonoBehaviour
    {
        /// <summary>
        /// PlayerPrefs key under which the player record is stored as JSON.
        /// </summary>
        private const string PlayerDataKey = "PlayerData";
        /// <summary>
        /// PlayerPrefs key for the audio switch, stored as 1 or 0.
        /// </summary>
        private const string AllowPlayKey = "AllowPlay";

        public static DataManager Instance;

        // 开局后鬼等待的时间
        public float WaitTime = 2f;
        public float BossSpeed = 9f;
        public float AISeekerSenseDis = 15f;
        public float FootPrintDis = 20f;
        public float ObserveSenseDis = 8f;
        public int GoldCoin = 10;
        public int GoldBrick = 50;
        public float FootPrintTime = 5f;
        public float RescuedCoolTime = 3f;
        public float CaughtCoolTime = 3f;
        public float RoleInitSpeed = 10f;
        public float RoleActSpeed = 15f;
        public float AccTime = 5f;
        public float ThroughTime = 5f;
        public float InvTime = 5f;
        // 救人奖励
        public int Salvation = 20;
        // 鬼每抓到一人的奖励
        public int CaughtGold = 20;
        // 鬼至少抓到的人数
        public int MinPeopleNum = 2;
        public int AwardTurnTime = 5;
        // 按关卡 Order 取一位，1 表示该关有钥匙 / 特殊道具
        public string KeyLevelOrder = "01";
        public string SpecialItemOrder = "1";
        public int PrepareTime = 10;
        public float LevelTime = 60f;

        public PetCfgData PetCfgData;

        public List<LevelCfg> LevelCfgs { get; private set; }
        public List<NameCfg> NameCfgs { get; private set; }
        public List<TurnAwardCfg> TurnAwardCfgs { get; private set; }
        public List<LevelBGCfg> LevelBGCfgs { get; private set; }
        public PlayerDataEntity PlayerData { get; private set; }

        /// <summary>
        /// Live result of the current level; the gold and key getters read it, so InitLevelData
        /// must run before them.
        /// </summary>
        private LevelDataResultEntity _levelData;
        // What SaveLevelData has already credited from _levelData, so a second result of the same
        // level (after a revive) credits only what was added since.
        private int _savedGold;
        private int _savedKey;

        [Serializable]
        private class CfgList<T>
        {
            public List<T> Items;
        }

        private void Awake()
        {
            Instance = this;
            LevelCfgs = LoadCfgs<LevelCfg>("LevelCfg");
            NameCfgs = LoadCfgs<NameCfg>("NameCfg");
            TurnAwardCfgs = LoadCfgs<TurnAwardCfg>("TurnAwardCfg");
            LevelBGCfgs = LoadCfgs<LevelBGCfg>("LevelBGCfg");

            var json = PlayerPrefs.GetString(PlayerDataKey, "");
            if (string.IsNullOrEmpty(json))
            {
                // A new player owns skin 0 and has no items from a previous round.
                PlayerData = new PlayerDataEntity
                {
                    Skins = new List<int> { 0 },
                    CurLevetItem = new List<int>()
                };
            }
            else
            {
                PlayerData = JsonUtility.FromJson<PlayerDataEntity>(json);
            }
            // Runs on fresh and loaded data alike.
            PlayerData.RepairData();

            // With no stored value the default 1 turns audio on.
            AudioManager.AllowPlay = PlayerPrefs.GetInt(AllowPlayKey, 1) == 1;
        }

        public static List<T> LoadCfgs<T>(string cfgName)
        {
            // Each config is a TextAsset under Resources/HideSeek/Configs whose JSON has an Items
            // array.
            var text = Resources.Load<TextAsset>("HideSeek/Configs/" + cfgName).text;
            // JsonUtility cannot parse a bare top-level array, so the list goes through the
            // CfgList wrapper.
            return JsonUtility.FromJson<CfgList<T>>(text).Items;
        }

        public void SavePlayerData()
        {
            PlayerPrefs.SetString(PlayerDataKey, JsonUtility.ToJson(PlayerData));
        }

        public void InitLevelData(LevelDataResultEntity levelData)
        {
            _levelData = levelData;
            // A new level starts with nothing credited yet.
            _savedGold = 0;
            _savedKey = 0;
        }

        public void SaveLevelData(LevelDataResultEntity levelData)
        {
            var gold = levelData.CollectNum + levelData.RescuedGold;
            // Example: a first result of 30 collected plus 20 rescue gold adds 50; after a revive,
            // a result of 70 adds only 70 - 50 = 20.
            PlayerData.Gold += gold - _savedGold;
            PlayerData.Key += levelData.Key - _savedKey;
            _savedGold = gold;
            _savedKey = levelData.Key;
            // Copied, so later changes to the result's list do not alter the saved one.
            PlayerData.CurLevetItem = new List<int>(levelData.CurLevetItem);
            SavePlayerData();
        }

        /// <summary>
        /// 上一局用过的道具
        /// </summary>
        public List<int> GetLevelItemInfo()
        {
            return PlayerData.CurLevetItem;
        }

        public int GetGoldNum()
        {
            // Saved gold plus the live level's gold that SaveLevelData has not yet credited.
            return PlayerData.Gold + _levelData.CollectNum + _levelData.RescuedGold - _savedGold;
        }

        public int GetKeyNum()
        {
            return PlayerData.Key + _levelData.Key - _savedKey;
        }

        public void NextLevel()
        {
            PlayerData.Level++;
            SavePlayerData();
        }

        public string[] GetNameArrayByNum(int num)
        {
            // Distinct random name indices; num at or above the name count returns every name in
            // config order.
            var indices = MarkTools.RandomCountNumber(NameCfgs.Count, num);
            var names = new string[indices.Length];
            for (var i = 0; i < indices.Length; i++)
            {
                names[i] = NameCfgs[indices[i]].English;
            }

            return names;
        }

        public void UpdateGoldNum(int num)
        {
            PlayerData.Gold += num;
            SavePlayerData();
            // The gold label is refreshed after the save.
            UIManager.Instance.UpdateGoldNum();
        }

        public void AddSkin(int skinId)
        {
            // An owned skin is ignored and nothing is saved.
            if (!PlayerData.Skins.Contains(skinId))
            {
                PlayerData.Skins.Add(skinId);
                SavePlayerData();
            }
        }

        public void ChangeSkin(int skinId)
        {
            PlayerData.SkinId = skinId;
            SavePlayerData();
            // Listeners are told only after the new choice has been saved.
            EventUtil.SendMessage(GameEventType.ChangeSkin, skinId);
        }

        public void AddPet(int petId)
        {
            if (!PlayerData.Pets.Contains(petId))
            {
                PlayerData.Pets.Add(petId);
                SavePlayerData();
            }
        }

        public void ChangePet(int petId)
        {
            PlayerData.PetId = petId;
            SavePlayerData();
            EventUtil.SendMessage(GameEventType.ChangePet, petId);
        }

        /// <summary>
        /// The chosen pet's config, or null while the chosen pet is not owned.
        /// </summary>
        public PetCfg GetPlayerPet()
        {
            if (!PlayerData.Pets.Contains(PlayerData.PetId))
            {
                return null;
            }

            // Also null when no pet config has that Id.
            return PetCfgData.PetCfgs.Find(cfg => cfg.Id == PlayerData.PetId);
        }

        public bool ChanageAudio()
        {
            // The audio flag is stored in its own PlayerPrefs key, not in the player record.
            AudioManager.AllowPlay = !AudioManager.AllowPlay;
            PlayerPrefs.SetInt(AllowPlayKey, AudioManager.AllowPlay ? 1 : 0);
            return AudioManager.AllowPlay;
        }

        public void SetJoystickSize(float size)
        {
            PlayerData.JoystickSize = size;
            SavePlayerData();
        }

        public void SetLevelSkinStep(int step)
        {
            PlayerData.LevelSkinStep = step;
            SavePlayerData();
        }

        /// <summary>
        /// The unowned skin of highest Quality, -1 when every skin is owned.
        /// </summary>
        public int GetNoHaveGoodSkinId()
        {
            var skinId = -1;
            var quality = int.MinValue;
            foreach (var cfg in PrefabsManager.Instance.PeopleSkinCfgs)
            {
                // Strict greater-than keeps the first of several unowned skins with equal Quality.
                if (!PlayerData.Skins.Contains(cfg.Id) && cfg.Quality > quality)
                {
                    skinId = cfg.Id;
                    quality = cfg.Quality;
                }
            }

            return skinId;
        }
    }
}
