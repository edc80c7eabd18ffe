/*
 * Sets the message text, then shows the panel through the base Show.
 */
using UnityEngine.UI;

namespace HideSeek
{
    public class TipsPanel : UIItemBase
    {
        public Text MsgText;

        public void Show(string msg)
        {
            this.MsgText.text = msg;
            base.Show();
        }
    }
}
