/*
 * Each time the object is enabled, sets Android_Unity_Ads.ChaPing_Id to 1000, calls ChaPingShow,
 * then calls HengFuClose(1).
 */
using UnityEngine;

namespace HideSeek
{
    public class Set1000 : MonoBehaviour
    {
        void Start()
        {

        }

        private void OnEnable()
        {
            Android_Unity_Ads.ChaPing_Id = 1000;
            Android_Unity_Ads.ChaPingShow();
            Android_Unity_Ads.HengFuClose(1);
        }

        void Update()
        {

        }

    }
}
