/*
 * Win summary. Show fills the rescue and collection labels for hiders and stores rescued plus
 * collected gold as the double-gold bonus. When an unowned skin exists and this level has not yet
 * moved the skin progress, it advances the progress and animates a bar split into fifths. The bar
 * completes on every fifth step and then opens the skin award. DoubleGoleEvent credits the stored
 * bonus and hides its button.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace HideSeek
{
    public class WinPanel : UIItemBase
    {
        [Tooltip("救的人数")] public Text rescuedNumLab;
        [Tooltip("救人获得的金币")] public Text rescuedGoldLab;
        [Tooltip("收集的金币")] public Text collectNumLab;
        [Tooltip("双倍的金币")] public Text doubleLab;
        public GameObject peoplePanel;
        public GameObject doubleBtn;
        public GameObject SkinProgressObj;
        public Image SkinProgressImg;
        private int doubleGold;
        public static WinPanel ins;
        public void Awake()
        {
            ins = this;
        }
        public void Show(LevelDataResultEntity levelDataResultEntity)
        {
            base.Show();
            // The bonus equals rescued gold plus collected gold; for example, 30 and 20 give 50.
            doubleGold = levelDataResultEntity.RescuedGold + levelDataResultEntity.CollectNum;
            doubleLab.text = doubleGold.ToString();
            if (levelDataResultEntity.IsSeeker)
            {
                peoplePanel.SetActive(false);
            }
            else
            {
                peoplePanel.SetActive(true);
                rescuedNumLab.text = levelDataResultEntity.RescuedNum.ToString();
                rescuedGoldLab.text = levelDataResultEntity.RescuedGold.ToString();
                collectNumLab.text = levelDataResultEntity.CollectNum.ToString();
            }

            doubleBtn.SetActive(true);
            int skinId = DataManager.Instance.GetNoHaveGoodSkinId();
            // Progress moves at most once per level: LevelSkinStep is raised to Level + 1, and the
            // check requires Level + 1 to exceed it. A GetNoHaveGoodSkinId result of -1 skips the
            // bar.
            if (!GuideManager.IsGuide && skinId != -1 && DataManager.Instance.PlayerData.Level + 1 > DataManager.Instance.PlayerData.LevelSkinStep)
            {
                SkinProgressObj.SetActive(true);
                DataManager.Instance.SetLevelSkinStep(DataManager.Instance.PlayerData.Level + 1);
                // Step runs from 0 to 4; for example, LevelSkinStep 7 is step 2 (bar to 0.4), and
                // 10 is step 0 (bar full, award shown).
                int step = DataManager.Instance.PlayerData.LevelSkinStep % 5;
                // The disable mask stays on until ProgressAnim finishes.
                UIManager.Instance.OpenOrCloseDisableMask(true);
                StartCoroutine(ProgressAnim(step, skinId));
            }
            else
            {
                SkinProgressObj.SetActive(false);
            }
        }

        IEnumerator ProgressAnim(int step, int skinId)
        {
            float fillAmount;
            if (step==0)
            {
                fillAmount = 1;
            }
            else
            {
                fillAmount = step / 5f;
            }
            
            // Animates the last fifth of the bar over one second, starting 0.2 below the target.
            // The assignment after the loop snaps to the exact value, because the loop can
            // overshoot by one frame's time.
            float initAmount = fillAmount - 0.2f;
            float animTime = 0;
            while (animTime<1)
            {
                yield return null;
                animTime += Time.deltaTime;
                SkinProgressImg.fillAmount = initAmount + animTime * 0.2f;
            }

            SkinProgressImg.fillAmount = fillAmount;

            if (step==0)
            {
                UIManager.Instance.ShowSkinAward(skinId);
            }
            
            UIManager.Instance.OpenOrCloseDisableMask(false);
        }

        public void DoubleGoldBtn()
        {
            Android_Unity_Ads.ShiPin_Id = 3;
            Android_Unity_Ads.m_Android_Unity_Ads.ShiPinShow();
        }

        public void DoubleGoleEvent()
        {
            DataManager.Instance.UpdateGoldNum(doubleGold);
            doubleBtn.SetActive(false);
            TDManager.AdVideoEvent("双倍金币", false);
        }
    }
}
