/*
 * Settings panel that shows the audio on or off icon and maps the saved joystick-size slider to
 * the joystick's scale, saving every change through DataManager. Start also sets ChaPing_Id to
 * 1000 and calls ChaPingShow.
 */
using UnityEngine;
using UnityEngine.UI;

namespace HideSeek
{
    public class SettingPanel : UIItemBase
    {
        public Image AudioState;
        public Transform JoystickTrans;
        public Slider Slider;
        public Sprite PlaySprite;
        public Sprite MuteSprite;

        protected override void Start()
        {
            base.Start();
            ChangeAudioState(AudioManager.AllowPlay);
            Android_Unity_Ads.ChaPing_Id = 1000;
            Android_Unity_Ads.ChaPingShow();
            Slider.value = DataManager.Instance.PlayerData.JoystickSize;
            // The scale is 0.5 + value * 0.5, so a slider range of 0..1 gives 0.5x to 1x; for
            // example, 0.4 gives 0.7.
            JoystickTrans.localScale = Vector3.one * (0.5f + Slider.value * 0.5f);
        }

        /// <summary>
        /// 改变音乐状态
        /// </summary>
        public void ChangeAudioStateBtnEvent()
        {
            // The value ChanageAudio returns is used as the new on or off state for the icon.
            ChangeAudioState(DataManager.Instance.ChanageAudio());
        }

        /// <summary>
        /// 改变音乐状态
        /// </summary>
        /// <param name="isPlay"></param>
        private void ChangeAudioState(bool isPlay)
        {
            AudioState.sprite = isPlay ? PlaySprite : MuteSprite;
        }
        
        public void OnJoystickChanged()
        {
            float slide = Slider.value;
            JoystickTrans.localScale = Vector3.one * (0.5f + slide * 0.5f);
            DataManager.Instance.SetJoystickSize(slide);
        }
    }
}
