/*
 * Stores the player's profile as a serializable record: name, gold, level, keys, current-level
 * items, ad item, skin and pet choices, guide progress and settings. Private fields are serialized
 * through SerializeField and exposed by plain get/set properties with no checks. RepairData fills
 * in a missing Pets list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HideSeek
{
    [Serializable]
    public class PlayerDataEntity
    {
        // 名字
        [SerializeField]
        private string name;

        // 持有金币
        [SerializeField]
        private int gold;

        // 等级
        [SerializeField]
        private int level;
        // 钥匙
        [SerializeField]
        private int key;
        
        // 当局的道具
        [SerializeField]
        private List<int> curLevetItem;
        // 广告道具
        [SerializeField]
        private ItemType adItem;
        
        /// <summary>
        /// Volume is private and has no SerializeField, so Unity's serializer does not store it. It
        /// keeps its default until it is set at runtime.
        /// </summary>
        float volume;
        
        /// <summary>
        /// Read and written through the SkinId property rather than directly.
        /// </summary>
        [SerializeField]
        private int _skinId;

        [SerializeField]
        private List<int> skins;
        //解锁关卡记录(非新手阶段)
        [SerializeField]
        public int LevelSkinStep;
        [SerializeField]
        public float JoystickSize;
        [SerializeField]
        public bool HasBuyNOAds;

        [SerializeField]
        public int GuideStage;//新手引导记录
        [SerializeField]
        public int SceneBGId;
        
        //宠物
        [SerializeField]
        public int PetId;
        [SerializeField]
        public List<int> Pets;
        public int SkinId {
            get { return _skinId; }
            set { _skinId = value; }
        }
        
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        
        public int Gold
        {
            get { return gold; }
            set { gold = value; }
        }
        
        public int Level
        {
            get { return level; }
            set { level = value; }
        }
        
        public int Key
        {
            get { return key; }
            set { key = value; }
        }

        public float Volume
        {
            get { return volume; }
            set { volume = value; }
        }
        
        public List<int> Skins
        {
            get { return skins; }
            set { skins = value; }
        }
        
        public List<int> CurLevetItem
        {
            get { return curLevetItem; }
            set { curLevetItem = value; }
        }

        public ItemType AdItem
        {
            get { return adItem; }
            set { adItem = value; }
        }
        
        public void RepairData()
        {
            // A null Pets is replaced with an empty list so callers can add to it. An existing
            // list is kept as it is.
            if (Pets == null)
            {
                Pets = new List<int>();
            }
        }
    }
}
