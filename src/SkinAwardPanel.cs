/*
 * Popup that offers a skin. ShowAward looks up the config by skinId, loads its sprite from the
 * people atlas and shows the panel. A watched AdManager video then hides the panel, adds the skin,
 * makes it the current skin and reports the ad.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace HideSeek
{
    /// <summary>
    /// 皮肤奖池界面
    /// </summary>
    public class SkinAwardPanel : UIItemBase
    {
        public RectTransform PanelRect;
        public Image SkinImg;

        private int _skinId;

        public override void Show()
        {
            // The grow-and-spin intro runs only when the panel opens from hidden: five full turns
            // and a scale from 0.1 to 1 over one second. A Show while already visible does not
            // restart it.
            if (gameObject.activeSelf == false)
            {
                PanelRect.localScale = new Vector3(0.1f, 0.1f, 0.1f);
                PanelRect.DOScale(Vector3.one, 1f);
                PanelRect.DOLocalRotate(new Vector3(0, 360 * 5, 0), 1, RotateMode.FastBeyond360).SetEase(Ease.Linear);
            }
            base.Show();
        }

        public void ShowAward(int skinId)
        {
            this._skinId = skinId;
            // skinId is passed straight to the PeopleSkinCfgs indexer, so it must be a valid index
            // there.
            var peopleSkinCfg = PrefabsManager.Instance.PeopleSkinCfgs[skinId];
            SkinImg.sprite = PrefabsManager.Instance.peopleAtlas.GetSprite(peopleSkinCfg.Name);
            Show();
        }

        public void AdBtnEvent()
        {
            AdManager.Instance.ShowVideo(AdEvent);
        }

        private void AdEvent()
        {
            Hide();
            DataManager.Instance.AddSkin(_skinId);
            DataManager.Instance.ChangeSkin(_skinId);
            TDManager.AdVideoEvent("皮肤奖励", false);
        }
    }
}
