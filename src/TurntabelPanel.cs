/*
 * Prize wheel for award levels. Init builds one slice per TurnAwardCfg, placed 36 degrees apart,
 * and sums their weights; it rebuilds only after an UpdateSkinCfg event clears _isInit.
 * ShowAndGetTurnAward picks a slice by weighted random and spins the wheel onto it. When the tween
 * ends it applies the prize as a skin popup, a gold multiplier or flat gold. _goldNum holds the
 * running total shown by GoldNumNumber. The ad button gives one extra spin each time the panel
 * opens from hidden.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace HideSeek
{
    public class TurntabelPanel : UIItemBase
    {
        public GameObject AdBtn;
        public RectTransform TurnImgTrans;
        public CountingNumber GoldNumNumber;
        public GameObject TurnAwardItemPfb;
        /// <summary>
        /// False means the slices and _totalWeight must be rebuilt on the next Init.
        /// </summary>
        private bool _isInit;
        private int _totalWeight;
        private int _goldNum;

        protected override void Start()
        {
            base.Start();
            Init();
            EventUtil.AddListener(GameEventType.UpdateSkinCfg, InitEvent);
            GoldNumNumber.ChangeTo(_goldNum);
        }

        public override void Show()
        {
            if (gameObject.activeSelf == false)
            {
                base.Show();
                AdBtn.SetActive(true);
                // The running total and the ad button are reset only when the panel opens from
                // hidden.
                _goldNum = 0;
                _rect.localScale = new Vector3(0.5f, 0.5f, 0.5f);
                _rect.DOScale(Vector3.one, 1f);
            }

            UIManager.Instance.ShowOrHideTopPanle(false);
            Init();
        }

        public override void Hide()
        {
            base.Hide();
            UIManager.Instance.ShowOrHideTopPanle(true);
        }

        private void InitEvent(object obj)
        {
            _isInit = false;
        }

        private void Init()
        {
            if (_isInit == false) //第一次调用UI时 执行
            {
                _isInit = true;
                _totalWeight = 0;
                List<TurnAwardCfg> turnAwardCfgs = DataManager.Instance.TurnAwardCfgs;
                if (TurnAwardItemPfb)
                {
                    MarkTools.RemoveChild(TurnImgTrans, true);
                    for (int i = 0; i < turnAwardCfgs.Count; i++)
                    {
                        TurnAwardCfg turnAwardCfg = turnAwardCfgs[i];
                        Transform turn = Instantiate(TurnAwardItemPfb, TurnImgTrans).GetComponent<Transform>();
                        turn.localPosition = Vector3.zero;
                        // Slice i sits at -36 * i degrees, so ten slices make one full turn.
                        turn.localEulerAngles = new Vector3(0, 0, -36 * i);
                        turn.GetComponent<TurnAwardItem>().Init(turnAwardCfg);
                        _totalWeight += turnAwardCfg.Weight;

                    }
                }
            }
        }

        public void ShowAndGetTurnAward(int goldNum)
        {
            Show();
            this._goldNum = goldNum;
            GoldNumNumber.ChangeTo(_goldNum);
            // Rotation is reset first, so the final angle depends only on the chosen index.
            TurnImgTrans.eulerAngles = Vector3.zero; //每次开始转时相对回归原点
            // Rolls 1 to _totalWeight inclusive; the first slice whose cumulative weight reaches
            // the roll wins. For example, weights 5, 3 and 2 with a roll of 6 pass 5, reach 8 and
            // choose index 1. A total weight of 0 makes Range(1, 1) return 1, no slice reaches it,
            // and index 0 stays chosen.
            int rand = Random.Range(1, _totalWeight + 1);
            int weightSum = 0;
            int itemIndex = 0;
            List<TurnAwardCfg> turnAwardCfgs = DataManager.Instance.TurnAwardCfgs;
            for (int i = 0; i < turnAwardCfgs.Count; i++)
            {
                weightSum += turnAwardCfgs[i].Weight;
                if (weightSum >= rand)
                {
                    itemIndex = i;
                    break;
                }
            }

            // The tween ends at z = -AwardTurnTime full turns plus 36 * index, which cancels the
            // slice's -36 * i placement so the chosen slice comes back to angle zero. OutCirc
            // slows the three-second spin toward its end.
            TurnImgTrans.DOLocalRotate(new Vector3(0, 0, -DataManager.Instance.AwardTurnTime * 360f + 36 * itemIndex),
                3,
                RotateMode.FastBeyond360).SetEase(Ease.OutCirc).OnComplete(() =>
            {
                // A Type other than 0, 1 or 2 gives no prize.
                TurnAwardCfg turnAwardCfg = turnAwardCfgs[itemIndex];
                switch (turnAwardCfg.Type)
                {
                    case 0: //Skin
                        {
                            GetSkin();
                            break;
                        }
                    case 1: //Rate
                        {
                            GetRateGold(turnAwardCfg.Value);
                            break;
                        }
                    case 2: //Gold
                        {
                            GetGold(turnAwardCfg.Value);
                            break;
                        }
                }
            });
        }

        private void GetSkin()
        {
            //添加皮肤奖励
            int skinId = DataManager.Instance.GetNoHaveGoodSkinId();
            UIManager.Instance.ShowSkinAward(skinId);
        }

        /// <summary>
        /// Credits only the difference between the multiplied total and the current total; for
        /// example, 40 gold at rate 3 adds 80 and shows 120.
        /// </summary>
        private void GetRateGold(int rate)
        {
            int award = this._goldNum * rate;
            DataManager.Instance.UpdateGoldNum(award - _goldNum);
            this._goldNum = award;
            GoldNumNumber.ChangeTo(_goldNum);
        }

        private void GetGold(int num)
        {
            this._goldNum += num;
            DataManager.Instance.UpdateGoldNum(num);
            GoldNumNumber.ChangeTo(_goldNum);
        }

        public void SpinAdBtnEvent()
        {
            AdManager.Instance.ShowVideo(SpinAdEvent);
        }

        /// <summary>
        /// The ad button is hidden first, then the wheel spins again using the current total as its
        /// base.
        /// </summary>
        private void SpinAdEvent()
        {
            AdBtn.SetActive(false);
            ShowAndGetTurnAward(this._goldNum);
            TDManager.AdVideoEvent("转盘购买", false);
        }
    }
}
