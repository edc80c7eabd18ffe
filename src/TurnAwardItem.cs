/*
 * Fills a wheel cell's label from its config: Type 0 shows a skin label, Type 1 a multiplier, any
 * other the plain Value, with the config's font size.
 */
using UnityEngine;
using UnityEngine.UI;

namespace HideSeek
{
    /// <summary>
    /// 转盘上的一格
    /// </summary>
    public class TurnAwardItem : MonoBehaviour
    {
        public Text awardLab;

        public void Init(TurnAwardCfg turnAwardCfg)
        {
            awardLab.fontSize = turnAwardCfg.FontSize;
            switch (turnAwardCfg.Type)
            {
                case 0:
                    awardLab.text = "皮肤";
                    break;
                case 1:
                    // Value 2 shows as x2.
                    awardLab.text = "x" + turnAwardCfg.Value;
                    break;
                default:
                    awardLab.text = turnAwardCfg.Value.ToString();
                    break;
            }
        }
    }
}
