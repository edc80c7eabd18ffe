/*
 * Applies one background material to every child mesh renderer, and hands out spawn positions from
 * InitPoint in turn, wrapping around.
 */
using UnityEngine;
using System.Collections.Generic;
namespace HideSeek
{
    public class LevelBGController : MonoBehaviour
    {
        public List<Transform> InitPoint;
        private MeshRenderer[] _meshRenderers;
        private int index;
        void Awake()
{
            // Renderers are collected once here, so children added later are not retinted by Init.
            _meshRenderers = GetComponentsInChildren<MeshRenderer>();
        }

        public void Init(Material bgMaterial)
        {
            foreach (MeshRenderer meshRenderer in _meshRenderers)
            {
                meshRenderer.material = bgMaterial;
            }
        }
        public Vector3 GetPointPosition()
        {
            // Wraps before reading: with three points, calls return 0, 1, 2, 0 and so on. An empty
            // list throws on the read.
            if (index >= InitPoint.Count)
            {
                index = 0;
            }
            return InitPoint[index++].position;
        }
    }
}
