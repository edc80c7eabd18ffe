/*
 * Serializable name entry pairing an Id with Chinese and English text.
 */
using System;
using UnityEngine;

namespace HideSeek
{
    [Serializable]
    public class NameCfg
    {
        [SerializeField]
        public int Id;
        [SerializeField]
        public string Chinese;
        [SerializeField] 
        public string English;
    }
}
