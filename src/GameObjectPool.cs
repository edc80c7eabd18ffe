/*
 * Pools GameObject copies per prefab. Get pops the latest released live copy and reactivates it,
 * or instantiates and records which prefab it came from. Release deactivates and unparents a copy
 * and pushes it onto its prefab's stack.
 */
using System.Collections.Generic;
using UnityEngine;

namespace HideSeek
{
    /// <summary>
    /// Reuses released copies of a prefab instead of instantiating new ones.
    /// </summary>
    public static class GameObjectPool
    {
        /// <summary>
        /// Entries are added for each new copy and never removed.
        /// </summary>
        private static readonly Dictionary<GameObject, GameObject> _prefabOf = new Dictionary<GameObject, GameObject>();
        private static readonly Dictionary<GameObject, Stack<GameObject>> _released = new Dictionary<GameObject, Stack<GameObject>>();

        public static GameObject Get(GameObject prefab)
        {
            Stack<GameObject> released;
            if (_released.TryGetValue(prefab, out released))
            {
                while (released.Count > 0)
                {
                    var go = released.Pop();
                    // A released copy may have been destroyed since, for example with its scene.
                    if (go)
                    {
                        go.SetActive(true);
                        return go;
                    }
                }
            }

            // Only copies made here are registered; Release of any other object throws
            // KeyNotFoundException.
            var copy = Object.Instantiate(prefab);
            _prefabOf[copy] = prefab;
            return copy;
        }

        public static void Release(GameObject go)
        {
            var prefab = _prefabOf[go];
            go.SetActive(false);
            // Unparented so the waiting copy no longer follows or dies with its last parent.
            go.transform.SetParent(null);
            Stack<GameObject> released;
            if (!_released.TryGetValue(prefab, out released))
            {
                released = new Stack<GameObject>();
                _released.Add(prefab, released);
            }

            released.Push(go);
        }
    }
}
