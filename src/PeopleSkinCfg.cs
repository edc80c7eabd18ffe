/*
 * Serializable skin configuration for people: Id, body and display names, quality, price, and
 * lists of part model names and part numbers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HideSeek
{
    [Serializable]
    public class PeopleSkinCfg
    {
        [SerializeField]
        public int Id;
        [SerializeField]
        public string Body;
        [SerializeField]
        public string Name;
        [SerializeField]
        public int Quality;
        [SerializeField]
        public int Price;
        [SerializeField]
        public List<string> PartModelNames;
        [SerializeField]
        public List<int> Parts;
    }
}
