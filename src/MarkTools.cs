/*
 * Random index selection and child removal helpers.
 */
using UnityEngine;

namespace HideSeek
{
    public static class MarkTools
    {
        /// <summary>
        /// count different indices below total, in random order: none when count &lt;= 0, all when
        /// count &gt;= total.
        /// </summary>
        public static int[] RandomCountNumber(int total, int count)
        {
            if (count <= 0)
            {
                return new int[0];
            }

            var indices = new int[total];
            for (var i = 0; i < total; i++)
            {
                indices[i] = i;
            }

            if (count >= total)
            {
                return indices;
            }

            // 部分洗牌：前 count 个就是结果
            for (var i = 0; i < count; i++)
            {
                // One partial Fisher-Yates step: with total 5 and count 2, i = 0 swaps with any of
                // 0..4, then i = 1 with any of 1..4.
                var j = Random.Range(i, total);
                var temp = indices[i];
                indices[i] = indices[j];
                indices[j] = temp;
            }

            var result = new int[count];
            // Copies only the shuffled front.
            System.Array.Copy(indices, result, count);
            return result;
        }

        public static void RemoveChild(Transform parent, bool immediate = true)
        {
            // Goes backwards, since immediate destruction shifts the indices of later children.
            for (var i = parent.childCount - 1; i >= 0; i--)
            {
                var child = parent.GetChild(i).gameObject;
                if (immediate)
                {
                    Object.DestroyImmediate(child);
                }
                else
                {
                    // Destroy waits until the frame ends, so childCount does not drop during this
                    // loop.
                    Object.Destroy(child);
                }
            }
        }
    }
}
