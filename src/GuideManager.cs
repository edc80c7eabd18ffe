using System.Collections;
using UnityEngine;

namespace HideSeek
{
    /// <summary>
    /// 新手引导：引导关开局时，镜头跟着 AI 鬼依次走过本阶段的引导点，再回到玩家
    /// </summary>
    public class GuideManager : MonoBehaviour
    {
        public static int GuideStage
        {
            get { return DataManager.Instance.PlayerData.GuideStage; }
        }

        public static bool IsGuide
        {
            get { return GuideStage == 0; }
        }

        private void OnEnable()
        {
            EventUtil.AddListener(GameEventType.StartGame, StartGame);
        }

        private void OnDisable()
        {
            EventUtil.RemoveListener(GameEventType.StartGame, StartGame);
        }

        /// <summary>
        /// A won guide level moves the player on to the next guide stage.
        /// </summary>
        public static void OnLevelResult(LevelDataResultEntity result)
        {
            if (IsGuide && result.IsWin)
            {
                DataManager.Instance.PlayerData.GuideStage++;
                DataManager.Instance.SavePlayerData();
            }
        }

        private void StartGame(object obj)
        {
            var level = GameManager.Instance.CurLevelCtrl;
            var seeker = level.GetAISeeker();
            if (IsGuide && seeker)
            {
                StartCoroutine(Guide(level, seeker));
            }
        }

        private IEnumerator Guide(LevelController level, AIContrller seeker)
        {
            // The level and the roles handle this StartGame after us and aim the camera at the
            // player and reset the seeker, so the guide begins one frame later.
            yield return null;
            CameraManager.Instance.SetTarget(seeker.transform, CameraViewType.Seeker);
            Transform guideObj;
            for (var stepId = 0;
                 level.GameState == LevelGameState.Playing && (guideObj = level.GetGuideObj(GuideStage, stepId)) != null;
                 stepId++)
            {
                seeker.GuideMove(guideObj.position);
                // GuideMove puts the seeker in Warning until it reaches the point.
                while (seeker.RolePlayState == RolePlayState.Warning && level.GameState == LevelGameState.Playing)
                {
                    yield return null;
                }
            }

            if (level.GameState == LevelGameState.Playing)
            {
                CameraManager.Instance.SetTarget(level.PlayerContrller.transform, CameraViewType.People);
            }
        }
    }
}
