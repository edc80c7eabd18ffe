/*
 * Applies a skin id to a character. It takes the skin config from PrefabsManager, swaps the
 * skinned mesh material by the config's name and attaches extra part models under the head, neck
 * or trunk bones. The part objects it creates are tracked, so the next UpdateSkin destroys them
 * before building the new set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace HideSeek
{
    public class SkinController : MonoBehaviour
    {
        public Transform HeadTrans;
        public Transform NeckTrans;
        public Transform TrunkTrans;

        private Transform _transform;
        SkinnedMeshRenderer skinnedMesh;
        private List<GameObject> _partGOList;
        private void Awake()
        {
            _transform = transform;
            skinnedMesh = GetComponentInChildren<SkinnedMeshRenderer>();
            _partGOList = new List<GameObject>();
        }

        public void UpdateSkin(int skinId)
        {
            // Boss身体由部件拼接而成，需先暂时先把部件销毁，再换配件
            if (_partGOList.Count > 0)
            {
                foreach (GameObject go in _partGOList)
                {
                    Destroy(go);
                }
                _partGOList.Clear();
            }
            // The skin id indexes PeopleSkinCfgs directly. An empty Name keeps the current
            // material.
            PeopleSkinCfg peopleSkinCfg = PrefabsManager.Instance.PeopleSkinCfgs[skinId];
            if (!string.IsNullOrEmpty(peopleSkinCfg.Name))
            {
                skinnedMesh.material = PrefabsManager.Instance.GetPlayerPeopleMaterial(peopleSkinCfg.Name);
            }
            if(peopleSkinCfg.PartModelNames != null && peopleSkinCfg.PartModelNames.Count > 0)
            {
                // PartModelNames and Parts are parallel lists paired by index, and the loop stops
                // at the shorter one. For names [a, b, c] with Parts [Head, Trunk], c is never
                // placed.
                for(int i = 0; i < peopleSkinCfg.PartModelNames.Count; i++)
                {
                    string partName = peopleSkinCfg.PartModelNames[i];
                    if(i >= peopleSkinCfg.Parts.Count)
                    {
                        break;
                    }
                    GameObject partPfb = PrefabsManager.Instance.GetPeoplePartPfb(partName);
                    if (partPfb)
                    {
                        Transform parent = null;
                        switch ((EnumBody)peopleSkinCfg.Parts[i])
                        {
                            case EnumBody.Head:
                                parent = HeadTrans;
                                break;
                            case EnumBody.Neck:
                                parent = NeckTrans;
                                break;
                            case EnumBody.Trunk:
                                parent = TrunkTrans;
                                break;
                        }

                        // A missing part prefab, a body value other than Head, Neck or Trunk, or
                        // an unassigned bone skips only that part.
                        if (parent == null)
                        {
                            continue;
                        }
                        var part = Instantiate(partPfb, parent);
                        part.transform.localPosition = Vector3.zero;
                        _partGOList.Add(part);
                    }
                }
            }
        }
    }
}
