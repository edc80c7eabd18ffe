/*
 * Drives one shop entry for a people skin. Init stores the PeopleSkinCfg and the owned flag, loads
 * the sprite from the people atlas by the config's Name, and sets the button and background. While
 * enabled, the entry follows ChangeSkin events and highlights itself only when the event's skin id
 * equals its own. Buying uses gold only: it deducts the price, adds the skin and switches the
 * entry to its owned state. Selecting is ignored until the skin is owned.
 */
using UnityEngine;
using UnityEngine.UI;

namespace HideSeek
{
    /// <summary>
    /// 商店皮肤条目
    /// </summary>
    public class RoleBuyItem : UIItemBase
    {
        public Image bgImg;
        public Image buyBtnImg;
        public Image roleImg;
        public Button buyBtn;
        public GameObject priceObj;
        public Text priceLab;
        public Sprite bought;
        /// <summary>
        /// Taken from bgImg in Awake, so UpdateBG can restore the unselected look.
        /// </summary>
        private Sprite originalSprite;
        public Sprite selectedSprite;

        private PeopleSkinCfg _peopleSkinConfig;

        private bool isBought; //是否已经购买这个皮肤了

        protected override void Awake()
        {
            base.Awake();
            originalSprite = bgImg.sprite;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            EventUtil.AddListener(GameEventType.ChangeSkin, ChangeSkin);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            EventUtil.RemoveListener(GameEventType.ChangeSkin, ChangeSkin);
        }

        private void ChangeSkin(object obj)
        {
            // The payload must be a boxed int skin id, and Init must have run so that the config
            // is set.
            int skinId = (int)obj;
            UpdateBG(_peopleSkinConfig.Id == skinId);
        }

        /// <summary>
        /// 初始化条目状态
        /// </summary>
        /// <param name="isBought">是否买过</param>
        /// <param name="peopleSkinConfig">皮肤配置</param>
        /// <param name="isSelect">是否选中</param>
        public void Init(bool isBought, PeopleSkinCfg peopleSkinConfig, bool isSelect = false)
        {
            Show();
            this.isBought = isBought;
            this._peopleSkinConfig = peopleSkinConfig;
            roleImg.sprite = PrefabsManager.Instance.peopleAtlas.GetSprite(peopleSkinConfig.Name);
            UpdateBuyState();
            UpdateBG(isSelect);
        }

        /// <summary>
        /// An owned entry gets the Bought sprite, a hidden price and a disabled button component.
        /// For an unowned entry only the price label is set, so the button keeps its prefab sprite.
        /// </summary>
        private void UpdateBuyState()
        {
            if (isBought)
            {
                buyBtnImg.sprite = bought;
                priceObj.SetActive(false);
                buyBtn.enabled = false;
            }
            else
            {
                priceLab.text = _peopleSkinConfig.Price + "";
            }
        }

        private void UpdateBG(bool isSelect)
        {
            if (isSelect)
            {
                bgImg.sprite = selectedSprite;
            }
            else
            {
                bgImg.sprite = originalSprite;
            }
        }

        /// <summary>
        /// 角色选择按钮回调
        /// </summary>
        public void SelectBtn()
        {
            if (!isBought)
            {
                return;
            }
            DataManager.Instance.ChangeSkin(_peopleSkinConfig.Id);
        }

        /// <summary>
        /// 角色购买按钮回调事件
        /// </summary>
        public void BuyBtn()
        {
            // A skin that costs exactly the player's gold can be bought, leaving zero.
            if (DataManager.Instance.PlayerData.Gold < _peopleSkinConfig.Price)
            {
                UIManager.Instance.ShowMsg("金币数量不足 :)");
                return;
            }

            // Gold is deducted before the skin is added. The button component is then disabled,
            // which stops further clicks from charging again.
            DataManager.Instance.UpdateGoldNum(-_peopleSkinConfig.Price);
            DataManager.Instance.AddSkin(_peopleSkinConfig.Id);
            buyBtn.enabled = false; //禁用按钮组件
            isBought = true;
            UpdateBuyState();
        }
    }
}
