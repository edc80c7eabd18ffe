/*
 * Scene singleton set in Awake that checks GameManager.Instance.ShowAd before ad calls; the other
 * entry points are empty bodies.
 */
using System;

using UnityEngine;


namespace HideSeek
{
    public class AdManager : MonoBehaviour
    {
        public static AdManager Instance;

        void Awake()
        {
            Instance = this;
        }

        public void OpenReview()
        {
        }


        public void ShowBanner()
        {
            if (GameManager.Instance.ShowAd)
            {
                _ = GameManager.Instance.NoAdsService;
            }
        }

        public void CloseBanner()
        {
        }

        public void ShowChaping()
        {
        }

        /// <summary>
        /// 展示视频
        /// </summary>
        /// <param name="callback"></param>
        public void ShowVideo(Action callback)
        {
            // The callback runs at once only when ads are off; when ShowAd is true this method
            // never invokes it.
            if (!GameManager.Instance.ShowAd)
            {
                callback();
            }
        }
    }
}
