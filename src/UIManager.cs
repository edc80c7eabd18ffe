/*
 * Drives the round from the screen. The start buttons call PrepareGame, which sets every role's
 * type, sends Prepare and starts a countdown that sends StartGame. During Playing, Update counts
 * down the level time and at zero sends EndGame through OverLevelTime. GameEnd takes the result
 * once, shows it and passes it to the guide. It also hands out pooled name labels and updates the
 * counters.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace HideSeek
{
    /// <summary>
    /// The screen: start buttons, the Prepare countdown and the level timer that start and end the
    /// round, the result, labels and the panels the game code opens.
    /// </summary>
    public class UIManager : UIItemBase
    {
        public static UIManager Instance;

        public ResultPanel resultPanel;
        public TipsPanel tipsPanel;
        public TopKeyPanel topKeyPanel;
        public SkinAwardPanel skinAwardPanel;
        public FloatingJoystick variableJoystick;
        // 按鬼的序号取用
        public List<RectTransform> warnSigns;
        public List<RectTransform> SeekerSigns;
        public GameObject startPanel;
        public GameObject topPanel;
        public GameObject disableMask;
        public Text goldLab;
        public Text timeLab;
        public Text countDownLab;
        public Text caughtNumLab;
        public GameObject nameTextPfb;

        /// <summary>
        /// Hider total, the divisor shown in the caught counter.
        /// </summary>
        private int _peopleTotalNum;
        /// <summary>
        /// Seconds left in the round; StartGame sets it to DataManager's LevelTime.
        /// </summary>
        private float _levelTime;
        /// <summary>
        /// Set once the timer has ended the round, so EndGame is sent only once; ShowStartScreen
        /// clears it.
        /// </summary>
        private bool _isOverTime;
        /// <summary>
        /// Set when the result is shown; StartGame clears it.
        /// </summary>
        private bool _isResultShown;

        protected override void Awake()
        {
            base.Awake();
            Instance = this;
        }

        private void Update()
        {
            var level = GameManager.Instance.CurLevelCtrl;
            if (_isOverTime || !level || level.GameState != LevelGameState.Playing)
            {
                return;
            }

            _levelTime -= Time.deltaTime;
            // Rounded up and kept at or above 0: 4.2 seconds shows 5, a negative remainder shows
            // 0.
            timeLab.text = Mathf.CeilToInt(Mathf.Max(_levelTime, 0)).ToString();
            if (_levelTime <= 0)
            {
                OverLevelTime(true);
            }
        }

        public void ShowStartScreen()
        {
            resultPanel.Hide();
            ShowOrHideTopPanle(true);
            startPanel.SetActive(true);
            // Clears the timeout flag so the next round's timer can run.
            OverLevelTime(false);
            UpdateGoldNum();
        }

        public void HideBtn()
        {
            PrepareGame(false);
        }

        public void SeekBtn()
        {
            PrepareGame(true);
        }

        private void PrepareGame(bool isSeeker)
        {
            startPanel.SetActive(false);
            // Roles get their types before the Prepare message reaches listeners.
            GameManager.Instance.CurLevelCtrl.InitAllRoleType(isSeeker);
            EventUtil.SendMessage(GameEventType.Prepare);
            StartCoroutine(PrepareCountDown());
        }

        private IEnumerator PrepareCountDown()
        {
            countDownLab.gameObject.SetActive(true);
            // With PrepareTime 10 the label shows 10 down to 1, and StartGame is sent about 10
            // seconds later.
            for (var time = DataManager.Instance.PrepareTime; time > 0; time--)
            {
                countDownLab.text = time.ToString();
                AudioManager.Instance.PlayCountDown();
                yield return new WaitForSeconds(1);
            }

            countDownLab.gameObject.SetActive(false);
            EventUtil.SendMessage(GameEventType.StartGame);
        }

        protected override void StartGame(object obj)
        {
            base.StartGame(obj);
            resultPanel.Hide();
            _levelTime = DataManager.Instance.LevelTime;
            _isResultShown = false;
        }

        /// <summary>
        /// The result is taken once per round, however many EndGame messages arrive.
        /// </summary>
        protected override void GameEnd(object obj)
        {
            base.GameEnd(obj);
            if (_isResultShown)
            {
                return;
            }

            _isResultShown = true;
            // The level controller builds the result; the guide stage may advance from it.
            var result = GameManager.Instance.CurLevelCtrl.GetResult();
            resultPanel.Show(result);
            GuideManager.OnLevelResult(result);
        }

        /// <summary>
        /// true: the level time is over and the round ends; false: the timer may run again.
        /// </summary>
        public void OverLevelTime(bool isOver)
        {
            _isOverTime = isOver;
            if (isOver)
            {
                EventUtil.SendMessage(GameEventType.EndGame);
            }
        }

        public void NextLevel()
        {
            DataManager.Instance.NextLevel();
            EventUtil.SendMessage(GameEventType.InitLevel);
        }

        public RectTransform GetNameText(string roleName)
        {
            var nameText = GameObjectPool.Get(nameTextPfb);
            // False keeps the prefab's local layout under this canvas object.
            nameText.transform.SetParent(transform, false);
            nameText.GetComponentInChildren<Text>().text = roleName;
            return nameText.GetComponent<RectTransform>();
        }

        public void ReleaseNameText(RectTransform nameText)
        {
            // Takes only labels made by GetNameText, since the pool knows only its own copies.
            GameObjectPool.Release(nameText.gameObject);
        }

        public void SetPeopleTotalNum(int num)
        {
            _peopleTotalNum = num;
            // The counter restarts at 0 of the new total.
            caughtNumLab.text = "0/" + num;
        }

        public void SetCaughtPeopleNum(int num, bool isSeeker)
        {
            caughtNumLab.text = num + "/" + _peopleTotalNum;
        }

        public void UpdateGoldNum()
        {
            goldLab.text = DataManager.Instance.GetGoldNum().ToString();
        }

        public void UpdateKeyNum(bool isAnim)
        {
            topKeyPanel.ShowAnim(isAnim);
        }

        public void ShowMsg(string msg)
        {
            tipsPanel.Show(msg);
        }

        public void ShowOrHideTopPanle(bool isShow)
        {
            topPanel.SetActive(isShow);
        }

        /// <summary>
        /// -1 (every skin owned) shows nothing.
        /// </summary>
        public void ShowSkinAward(int skinId)
        {
            if (skinId >= 0)
            {
                skinAwardPanel.ShowAward(skinId);
            }
        }

        public void OpenOrCloseDisableMask(bool isOpen)
        {
            disableMask.SetActive(isOpen);
        }
    }
}
