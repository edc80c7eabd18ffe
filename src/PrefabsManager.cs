/*
 * Supplies prefabs and materials. Scene references are set on the component; effects, materials,
 * parts and foundations load from Resources by path. Effects come either as plain instances,
 * optionally destroyed after a delay, or from GameObjectPool, returned to it by a delayed
 * coroutine on this manager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.U2D;

namespace HideSeek
{
    /// <summary>
    /// Prefabs and materials set in the scene, plus those loaded from Resources/HideSeek.
    /// </summary>
    public class PrefabsManager : MonoBehaviour
    {
        public static PrefabsManager Instance;

        public GameObject throughHaloPfb;
        public GameObject scanPfb;
        public GameObject caughtItemUIPfb;
        public GameObject roleItemUIPfb;
        public Material peopleHideMaterial;
        public SpriteAtlas peopleAtlas;

        /// <summary>
        /// 皮肤配置，Id 即下标
        /// </summary>
        public List<PeopleSkinCfg> PeopleSkinCfgs { get; private set; }

        private void Awake()
        {
            Instance = this;
            // Uses the static loader, so it does not depend on DataManager's Awake having run.
            PeopleSkinCfgs = DataManager.LoadCfgs<PeopleSkinCfg>("PeopleSkinCfg");
        }

        private static GameObject LoadEffect(EffectType effectType)
        {
            // The enum member name is the prefab file name.
            return Resources.Load<GameObject>("HideSeek/Effects/" + effectType);
        }

        /// <summary>
        /// A time above 0 destroys the effect after that many seconds.
        /// </summary>
        public GameObject CreateEffect(EffectType effectType, Vector3 pos, float time, Transform parent = null)
        {
            var effect = Instantiate(LoadEffect(effectType), parent);
            effect.transform.position = pos;
            if (time > 0)
            {
                // A time of 0 or below leaves destroying the effect to the caller.
                Destroy(effect, time);
            }

            return effect;
        }

        /// <summary>
        /// Like CreateEffect, but the effect comes from GameObjectPool and goes back to it.
        /// </summary>
        public GameObject GetEffect(EffectType effectType, Vector3 pos, float time, Transform parent = null)
        {
            var effect = GameObjectPool.Get(LoadEffect(effectType));
            // Parented before positioning, so pos stays a world position.
            effect.transform.SetParent(parent);
            effect.transform.position = pos;
            if (time > 0)
            {
                // The release coroutine runs on this manager; with time 0 or below the caller must
                // call GameObjectPool.Release.
                StartCoroutine(ReleaseEffect(effect, time));
            }

            return effect;
        }

        private IEnumerator ReleaseEffect(GameObject effect, float time)
        {
            yield return new WaitForSeconds(time);
            GameObjectPool.Release(effect);
        }

        public Material GetRandomMaterial(MaterialType materialType)
        {
            // For example MaterialType.Wall loads every material in HideSeek/Materials/build/wall;
            // an empty folder gives null.
            var materials = Resources.LoadAll<Material>("HideSeek/Materials/build/" + materialType.ToString().ToLower());
            return materials.Length == 0 ? null : materials[Random.Range(0, materials.Length)];
        }

        public Material GetLevelBGMaterial(string materialName)
        {
            return Resources.Load<Material>("HideSeek/Materials/bg/" + materialName);
        }

        public Material GetPlayerPeopleMaterial(string materialName)
        {
            return Resources.Load<Material>("HideSeek/Materials/people/" + materialName);
        }

        public GameObject GetPeoplePartPfb(string partName)
        {
            return Resources.Load<GameObject>("HideSeek/Parts/" + partName);
        }

        public Transform CreateLevelFoundation(string foundationName)
        {
            var foundationPfb = Resources.Load<GameObject>("HideSeek/Foundations/" + foundationName);
            // Null when no foundation prefab has that name.
            return foundationPfb ? Instantiate(foundationPfb).transform : null;
        }
    }
}
