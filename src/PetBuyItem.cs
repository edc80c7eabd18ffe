/*
 * Drives one shop entry for a pet. Init stores the PetCfg and the owned flag, shows the pet's
 * sprite, then sets the buy button and background from them. While enabled, the entry listens for
 * ChangePet events and switches to the selected background only when the event's id equals its own
 * config id. Buying takes one of two paths. A normal price deducts gold and grants the pet at
 * once. A price of -1 shows an Android_Unity_Ads video and grants the pet four seconds later
 * through a coroutine. Selecting is forwarded to DataManager only when the pet is owned.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace HideSeek
{
    /// <summary>
    /// 商店皮肤条目
    /// </summary>
    public class PetBuyItem : UIItemBase
    {
        public Image BgImg;
        public Image BuyBtnImg;
        public Image RoleImg;
        public Button BuyBtn;
        public GameObject PriceObj;
        public Text PriceLab;
        public Sprite Bought;
        public Sprite AdsBtnSprite;
        public Sprite SelectedSprite;

        /// <summary>
        /// Captured in Awake from the background's prefab sprite, so UpdateBG can restore it when
        /// this entry is no longer the selected one.
        /// </summary>
        private Sprite OriginalSprite;
        private PetCfg _petCfg;

        private bool isBought;
        /// <summary>
        /// Static reference that OnEnable, OnDisable and Init each set to this entry, so it holds
        /// the entry that most recently ran one of them.
        /// </summary>
        public static PetBuyItem ins;
        protected override void Awake()
        {
            base.Awake();
            OriginalSprite = BgImg.sprite;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            EventUtil.AddListener(GameEventType.ChangePet, ChangePet);
            ins = this;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            EventUtil.RemoveListener(GameEventType.ChangePet, ChangePet);
            ins = this;
        }

        private void ChangePet(object obj)
        {
            // The payload must be a boxed int pet id. Init must have run first so that _petCfg is
            // set.
            int petId = (int)obj;
            UpdateBG(_petCfg.Id == petId);
        }

        /// <summary>
        /// 初始化条目状态
        /// </summary>
        /// <param name="isBought">是否买过</param>
        /// <param name="petCfg">皮肤配置</param>
        /// <param name="isSelect">是否选中</param>
        public void Init(bool isBought, PetCfg petCfg, bool isSelect = false)
        {
            ins = this;
            Show();
            this.isBought = isBought;
            this._petCfg = petCfg;
            RoleImg.sprite = petCfg.Sprite;
            UpdateBuyState();
            UpdateBG(isSelect);
        }

        /// <summary>
        /// An owned entry gets the Bought sprite, a hidden price and a disabled button component.
        /// An unowned entry gets its price label, and a price of -1 swaps in the ad sprite and
        /// hides the price.
        /// </summary>
        private void UpdateBuyState()
        {
            if (isBought)
            {
                BuyBtnImg.sprite = Bought;
                PriceObj.SetActive(false);
                BuyBtn.enabled = false;
            }
            else
            {
                // The price is written before the -1 check, so an ad pet's label still holds "-1",
                // but its PriceObj is hidden right after.
                PriceLab.text = _petCfg.Price + "";
                if (_petCfg.Price == -1)
                {
                    BuyBtnImg.sprite = AdsBtnSprite;
                    PriceObj.SetActive(false);
                }
            }
        }

        private void UpdateBG(bool isSelect)
        {
            if (isSelect)
            {
                BgImg.sprite = SelectedSprite;
            }
            else
            {
                BgImg.sprite = OriginalSprite;
            }
        }

        /// <summary>
        /// 角色选择按钮回调
        /// </summary>
        public void SelectBtnEvent()
        {
            if (!isBought)
            {
                return;
            }
            DataManager.Instance.ChangePet(_petCfg.Id);
        }

        /// <summary>
        /// 角色购买按钮回调事件
        /// </summary>
        public void BuyBtnEvent()
        {
            // A price of -1 marks a pet unlocked by video. The Countdown coroutine starts as soon
            // as the video is requested, and it does not wait on any result from the ad call.
            if (_petCfg.Price == -1)
            {
                Android_Unity_Ads.ShiPin_Id = 4;
                Android_Unity_Ads.m_Android_Unity_Ads.ShiPinShow();
                StartCoroutine(Countdown());
            }
            else
            {
                // Gold equal to the price is enough; for example, 100 gold buys a 100-price pet
                // and leaves 0.
                if (DataManager.Instance.PlayerData.Gold < _petCfg.Price)
                {
                    UIManager.Instance.ShowMsg("金币数量不足 :)");
                    return;
                }

                DataManager.Instance.UpdateGoldNum(-_petCfg.Price);
                GetPet();
            }
        }

        /// <summary>
        /// Shared end of both purchase paths: it records ownership in DataManager, disables the
        /// button, then redraws the entry in its owned state.
        /// </summary>
        public void GetPet()
        {
            DataManager.Instance.AddPet(_petCfg.Id);
            BuyBtn.enabled = false;
            isBought = true;
            UpdateBuyState();
        }

        /// <summary>
        /// Runs on this MonoBehaviour, so deactivating the entry before the four seconds pass stops
        /// the coroutine and GetPet is not called.
        /// </summary>
        IEnumerator Countdown()
        {
            yield return new WaitForSeconds(4);
            GetPet();
        }
    }
}
