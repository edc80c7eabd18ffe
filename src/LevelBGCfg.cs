using System;
using UnityEngine;

namespace HideSeek
{
    /// <summary>
    /// Level look: Type 0 for normal levels, -1 for boss levels. WallM holds the wall, floor and
    /// door material names separated by commas.
    /// </summary>
    [Serializable]
    public class LevelBGCfg
    {
        [SerializeField]
        public int Type;
        [SerializeField]
        public string WallM;
        [SerializeField]
        public string LevelM;
        [SerializeField]
        public string FogColor;
    }
}
