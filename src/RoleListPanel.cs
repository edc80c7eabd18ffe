/*
 * Shop list of people skins. Show rebuilds one RoleBuyItem per entry in
 * PrefabsManager.PeopleSkinCfgs and marks each as owned or selected from PlayerData. It then sets
 * the grid's content height so the scroll area covers every row. OnEnable fades and scales the
 * panel in, and Hide scales it up and fades it out, calling the base Hide only once the fade
 * completes.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace HideSeek
{
    /// <summary>
    /// 商店角色列表界面
    /// </summary>
    public class RoleListPanel : UIItemBase
    {
        public float AnimTime = 0.3f;
        public RectTransform itemGroup; //上面的条目的父物体
        public RectTransform ChildPanelRect;

        private CanvasGroup _canvasGroup;

        protected override void Awake()
        {
            base.Awake();
            _canvasGroup = GetComponent<CanvasGroup>();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            _canvasGroup.alpha = 0.5f;
            ChildPanelRect.localScale = new Vector3(0.8f, 0.8f, 0.8f);
            ChildPanelRect.DOScale(Vector3.one, AnimTime);
            _canvasGroup.DOFade(1, AnimTime);
        }
        
        public override void Show()
        {
            base.Show();
            // Old items are removed first, so repeated Show calls do not duplicate entries.
            MarkTools.RemoveChild(itemGroup, false);
            var boughtSkins = DataManager.Instance.PlayerData.Skins;
            var seletedId = DataManager.Instance.PlayerData.SkinId;
            var count = 0;
            foreach (var peopleSkinCfg in PrefabsManager.Instance.PeopleSkinCfgs)
            {
                GameObject item = Instantiate(PrefabsManager.Instance.roleItemUIPfb);
                item.GetComponent<RectTransform>().SetParent(itemGroup,false);
                var isBought = boughtSkins.Contains(peopleSkinCfg.Id);
                item.GetComponent<RoleBuyItem>().Init(isBought, peopleSkinCfg, seletedId == peopleSkinCfg.Id);
                count++;
            }

            base.OnEnable();
            //设置滚动条滑动值
            int horNum = 3;
            var group = itemGroup.GetComponent<GridLayoutGroup>();
            var childHeight = (count + horNum - 1) / horNum * group.cellSize.y;
            childHeight += (count + horNum - 1) / horNum * group.spacing.y;
            itemGroup.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, childHeight);
        }

        public override void Hide()
        {
            ChildPanelRect.DOScale(new Vector3(1.2f, 1.2f, 1.2f), AnimTime);
            // base.Hide runs in the fade's completion callback, so the panel stays active for the
            // whole AnimTime of the fade-out.
            _canvasGroup.DOFade(0,AnimTime).OnComplete(() =>
            {
                base.Hide();
            });
        }

        public void AdsAddGoldBtn()
        {
            Android_Unity_Ads.ShiPin_Id = 2;
            Android_Unity_Ads.m_Android_Unity_Ads.ShiPinShow();
        }

        /// <summary>
        /// Adds a flat 100 gold and reports the ad through TDManager.
        /// </summary>
        private void AddGoleEvent()
        {
            DataManager.Instance.UpdateGoldNum(100);
            TDManager.AdVideoEvent("双倍金币", false);
        }
    }
}
