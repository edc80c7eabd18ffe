/*
 * Lose message: seekers failed to catch enough hiders; hiders were caught.
 */
using UnityEngine.UI;

namespace HideSeek
{
    public class LosePanel : UIItemBase
    {
        public Text loseLab;

        public void Show(bool isSeeker)
        {
            base.Show();
            loseLab.text = isSeeker ? "时间到，抓到的人不够" : "你被抓住了";
        }
    }
}
