/*
 * Serializable level configuration: Id, name, title, counts of water, doors, gold and gold bricks,
 * an angle, foundation and order.
 */
using System;
using UnityEngine;

namespace HideSeek
{
    [Serializable]
    public class LevelCfg
    {
        [SerializeField]
        public int Id;
        [SerializeField]
        public string Name;
        /// <summary>
        /// Title is public, so Unity serializes it without the attribute.
        /// </summary>
        public string Title;
        [SerializeField]
        public int WaterNum;
        [SerializeField]
        public int DoorNum;
        [SerializeField]
        public int GoldNum;
        [SerializeField]
        public int GoldBrickNum;
        [SerializeField]
        public int angle;
        [SerializeField]
        public string Foundation;
        [SerializeField]
        public int Order;
    }
}
