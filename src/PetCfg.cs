/*
 * PetCfg links an Id and price to a prefab, material and sprite. PetCfgData is a ScriptableObject
 * asset, created from the HideSeek menu, holding the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HideSeek
{
    [Serializable]
    public class PetCfg
    {
        public int Id;

        public GameObject PetPfb;

        public Material Material;

        public Sprite Sprite;

        public int Price;
    }

    [Serializable]
    [CreateAssetMenu(fileName = "PetCfgData", menuName = "HideSeek/PetCfgData")]
    public class PetCfgData : ScriptableObject
    {
        public List<PetCfg> PetCfgs = new List<PetCfg>();
    }
}
