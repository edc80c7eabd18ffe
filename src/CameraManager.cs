/*
 * Keeps the main camera trailing a target at a fixed world offset. SetTarget stores the target and
 * picks the offset for the view type; each LateUpdate then eases the camera toward target plus
 * offset and turns it to face the target, while ImmediateLookAt jumps there in one step.
 * UIFollowTransform separately pins a UI rect to a world object's screen point.
 */
using UnityEngine;

namespace HideSeek
{
    /// <summary>
    /// On the main camera: follows its target from the offset of the current view.
    /// </summary>
    public class CameraManager : MonoBehaviour
    {
        public static CameraManager Instance;

        public float FollowSpeed = 5f;

        public Transform TargetTrans { get; private set; }

        private Vector3 _offset;

        private void Awake()
        {
            Instance = this;
        }

        public void SetTarget(Transform target, CameraViewType viewType)
        {
            TargetTrans = target;
            _offset = GetOffset(viewType);
        }

        // 相机在目标的 +x 方向俯视，屏幕右方为世界 +z
        private static Vector3 GetOffset(CameraViewType viewType)
        {
            switch (viewType)
            {
                case CameraViewType.Level:
                    return new Vector3(30, 45, 0);
                case CameraViewType.Seeker:
                    return new Vector3(14, 20, 0);
                case CameraViewType.PeoplePrepare:
                    return new Vector3(10, 14, 0);
                case CameraViewType.Observe:
                    return new Vector3(6, 6, 0);
                // People, and any other view without its own case, use this offset.
                default:
                    return new Vector3(12, 18, 0);
            }
        }

        private void LateUpdate()
        {
            // With no target set yet, or a destroyed one, the camera stays where it is.
            if (!TargetTrans)
            {
                return;
            }

            // At 60 fps and FollowSpeed 5 the factor is about 0.083, so the camera covers roughly
            // 8% of the remaining gap each frame; Lerp clamps the factor to 1, so a very long
            // frame snaps it there.
            transform.position = Vector3.Lerp(transform.position, TargetTrans.position + _offset, Time.deltaTime * FollowSpeed);
            transform.LookAt(TargetTrans);
        }

        public void ImmediateLookAt()
        {
            // Needs a target set by SetTarget first.
            transform.position = TargetTrans.position + _offset;
            transform.LookAt(TargetTrans);
        }

        public void UIFollowTransform(Transform target, RectTransform rect, Vector2 offset)
        {
            // The screen point from the main camera plus a pixel offset becomes the rect's
            // position.
            rect.position = RectTransformUtility.WorldToScreenPoint(Camera.main, target.position) + offset;
        }
    }
}
