/*
 * Shows the end-of-level screen from a LevelDataResultEntity. Show first hides every sub-panel. On
 * award levels it then hands the collected count to TurntabelPanel. On other levels it shows the
 * win or lose panel, tints the background and plays a scale-in tween. For a seeker result it also
 * fills a grid with one entry per hider. The other methods are button callbacks that send
 * InitLevel, request an ad video, resume play with the Through item, or ask UIManager for the next
 * level.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace HideSeek
{
    public class ResultPanel : UIItemBase
    {
        public RectTransform resultInfo;
        public LosePanel losePanel;
        public WinPanel winPanel;
        public TurntabelPanel TurntabelPanel;
        public GameObject seekerPanel;
        public GameObject seekerAdBtn;
        public GridLayoutGroup caughtGroup;
        public Image BG;
        public GameObject PlayAgainBtnGO;
        public Color winColor;
        public Color loseColor;
        public Sprite caughtSprite;

        private List<Image> itemList;

        public void Show(LevelDataResultEntity levelDataResult)
        {
            base.Show();
            // Every sub-panel is reset first, so a panel left open by the previous result is not
            // shown beside the new one.
            losePanel.Hide();
            winPanel.Hide();
            TurntabelPanel.Hide();
            resultInfo.gameObject.SetActive(false);
            seekerPanel.SetActive(false);
            if (GameManager.Instance.LevelType == LevelType.Award)
            {
                TurntabelPanel.ShowAndGetTurnAward(levelDataResult.CollectNum);
            }
            else
            {
                resultInfo.gameObject.SetActive(true);
                if (levelDataResult.IsWin)
                {
                    BG.color = winColor;
                    winPanel.Show(levelDataResult);
                    // On a win, play-again is hidden while the guide is running; after a loss it
                    // is always shown.
                    PlayAgainBtnGO.SetActive(GuideManager.IsGuide == false);
                }
                else
                {
                    losePanel.Show(levelDataResult.IsSeeker);
                    BG.color = loseColor;
                    PlayAgainBtnGO.SetActive(true);
                }

                //显示鬼的面板
                if (levelDataResult.IsSeeker)
                {
                    seekerPanel.SetActive(true);
                    // The grid is cleared before it is rebuilt, so entries from an earlier result
                    // do not pile up.
                    MarkTools.RemoveChild(caughtGroup.transform, false);
                    // Entries below CaughtNum take names from CaughtNames and the rest from
                    // UnCaughtNames. For example, TotalNum 5 with CaughtNum 3 dequeues three
                    // caught names and two uncaught names. Dequeue throws on an empty queue, so
                    // each queue must hold at least its share, and the names are consumed by this
                    // call.
                    for (int i = 0; i < levelDataResult.TotalNum; i++)
                    {
                        GameObject go = Instantiate(PrefabsManager.Instance.caughtItemUIPfb, caughtGroup.transform, true);
                        if (i < levelDataResult.CaughtNum)
                        {
                            go.GetComponentInChildren<Text>().text = levelDataResult.CaughtNames.Dequeue();
                        }
                        else
                        {
                            // Only uncaught entries get caughtSprite; caught entries keep the
                            // prefab's image.
                            go.GetComponent<Image>().sprite = caughtSprite;
                            go.GetComponentInChildren<Text>().text = levelDataResult.UnCaughtNames.Dequeue();
                        }
                    }
                    // The seeker ad button is offered only while at least one hider remains
                    // uncaught.
                    if (levelDataResult.CaughtNum < levelDataResult.TotalNum)
                    {
                        //开启按钮
                        seekerAdBtn.SetActive(true);
                    }
                    else
                    {
                        //关闭按钮
                        seekerAdBtn.SetActive(false);
                    }
                }

                // The info block starts at 80% scale and tweens to full size over two seconds each
                // time a non-award result is shown.
                resultInfo.localScale = new Vector3(0.8f, 0.8f, 1);
                resultInfo.DOScale(Vector3.one, 2);
            }
        }

        /// <summary>
        /// 初始化下一局
        /// 刷新角色信息
        /// </summary>
        public void PlayAgainBtn()
        {
            EventUtil.SendMessage(GameEventType.InitLevel);
        }

        public void StartThoughGameBtn()
        {
            print("当鬼穿墙继续");
            Android_Unity_Ads.ShiPin_Id = 5;
            Android_Unity_Ads.m_Android_Unity_Ads.ShiPinShow();
        }

        /// <summary>
        /// Resumes the level with Through as the player's ad item. It calls OverLevelTime(false),
        /// sends StartGame, then reports the ad and the level state through TDManager.
        /// </summary>
        private void ContinueGameWithThough()
        {
            DataManager.Instance.PlayerData.AdItem = ItemType.Through;
            UIManager.Instance.OverLevelTime(false);
            EventUtil.SendMessage(GameEventType.StartGame);
            TDManager.AdVideoEvent("穿墙复活", true);
            TDManager.LevelEvent(GameManager.Instance.CurLevelCtrl.PlayerIsSeeker, GameManager.Instance.CurLevelCtrl.SeekerNum, EnumTdLevelState.Res);
        }

        /// <summary>
        /// 开始下一关
        /// </summary>
        public void NextLevelBtn()
        {
            print("下一关");
            UIManager.Instance.NextLevel();
        }
    }
}
