using UnityEngine;

namespace HideSeek
{
    /// <summary>
    /// 引导点：引导阶段 Stage 中第 StepId 步，AI 鬼依次走到这里
    /// </summary>
    public class GuideObj : MonoBehaviour
    {
        public int Stage;
        public int StepId;
    }
}
