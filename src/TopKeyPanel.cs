/*
 * Key counter shown at the top. Show snaps the panel to y 0 and paints the first GetKeyNum images
 * with the has-key sprite. ShowAnim(true) slides the panel down from y 90 over half a second,
 * waits two seconds, slides it back up and hides it.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace HideSeek
{
    public class TopKeyPanel : UIItemBase
    {
        public List<Image> keyImages;
        public Sprite noKeySprite;
        public Sprite hasKeySprite;

        protected override void Awake()
        {
            base.Awake();
            _rect = GetComponent<RectTransform>();
        }

        public override void Show()
        {
            base.Show();
            // Killing running tweens stops a pending slide-out from an earlier ShowAnim from
            // moving or hiding the panel after this Show.
            _rect.DOKill();
            var anchoredPosition = _rect.anchoredPosition;
            anchoredPosition.y = 0;
            _rect.anchoredPosition = anchoredPosition;
            UpdateKeyNum();
        }

        public void ShowAnim(bool isAnim)
        {
            Show();
            if (isAnim)
            {
                Vector3 anchoredPosition = _rect.anchoredPosition;
                anchoredPosition.y = 90;
                _rect.anchoredPosition = anchoredPosition;
                _rect.DOAnchorPosY(0, 0.5f).OnComplete(BackAnim);
            }
        }

        private void BackAnim()
        {
            _rect.DOAnchorPosY(90, 0.5f).SetDelay(2).OnComplete(Hide);
        }

        /// <summary>
        /// 更新钥匙状态
        /// </summary>
        public void UpdateKeyNum()
        {
            // Images at or beyond keyNum get the empty sprite; for example, 2 keys with 3 images
            // fill the first two. A count above the list size fills them all.
            int keyNum = DataManager.Instance.GetKeyNum();
            if (keyImages != null)
            {
                for (int i = 0; i < keyImages.Count; i++)
                {
                    if (i < keyNum)
                    {
                        keyImages[i].sprite = hasKeySprite;
                    }
                    else
                    {
                        keyImages[i].sprite = noKeySprite;
                    }
                }
            }
        }
    }
}
