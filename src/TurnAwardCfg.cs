/*
 * Serializable reward entry holding an Id, type and value codes, a display font size and an
 * integer weight.
 */
using System;
using UnityEngine;

namespace HideSeek
{
    [Serializable]
    public class TurnAwardCfg
    {
        [SerializeField]
        public int Id;
        [SerializeField]
        public int Type;
        [SerializeField]
        public int Value;
        [SerializeField]
        public int FontSize;
        [SerializeField]
        public int Weight;
    }
}
