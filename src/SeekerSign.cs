/*
 * Screen-edge marker that points at a tracked transform. Init sets the target. Each frame, while a
 * game is running outside award levels, Update shows the image only when the target is off camera.
 * It projects the target to screen space, clamps the marker inside the screen by half its own
 * size, and rotates it to face the projected point. The game events turn tracking on and off, and
 * StartGame and GameEnd also hide the image.
 */
using UnityEngine;
using UnityEngine.UI;

namespace HideSeek
{
    /// <summary>
    /// 鬼追逐角色的标记 
    /// 挂在跟踪的角色上
    /// </summary>
    public class SeekerSign : UIItemBase
    {
        private Transform _targetTrans;
        private Image _img;

        private bool _isPlaying;

        protected override void Awake()
        {
            base.Awake();
            _img = GetComponentInChildren<Image>();
            _img.enabled = false;
        }

        protected override void PrepareGameEvent(object obj)
        {
            base.PrepareGameEvent(obj);
            // Tracking already begins when the game is prepared, before StartGame.
            _isPlaying = true;
        }

        protected override void StartGame(object obj)
        {
            base.StartGame(obj);
            _isPlaying = true;
            _img.enabled = false;
        }

        protected override void GameEnd(object obj)
        {
            base.GameEnd(obj);
            _isPlaying = false;
            _img.enabled = false;
        }

        /// <summary>
        /// 初始化追踪目标
        /// </summary>
        /// <param name="targetTrans"></param>
        public void Init(Transform targetTrans)
        {
            this._targetTrans = targetTrans;
        }

        void Update()
        {
            if (_isPlaying && GameManager.Instance.LevelType != LevelType.Award && _targetTrans)
            {
                // The image is shown only while the target is outside the camera's view.
                _img.enabled = IsInView(_targetTrans.position) == false;
                Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(Camera.main, _targetTrans.position);
                // Clamping keeps the whole marker on screen; for example, a 100-wide marker on a
                // 1920-wide screen keeps x between 50 and 1870.
                _rect.position = GetClampPos(screenPos, CalRectByCanvas());
                if (_rect)
                {
                    _rect.eulerAngles = LookAt2D(_rect, screenPos);
                }
            }
        }

        Vector2 GetClampPos(Vector2 pos, Rect area)
        {
            Vector2 tempPos = Vector2.zero;
            tempPos.x = Mathf.Clamp(pos.x, area.xMin, area.xMax);
            tempPos.y = Mathf.Clamp(pos.y, area.yMin, area.yMax);
            return tempPos;
        }

        /// <summary>
        /// Builds the range of allowed centre positions in screen pixels, inset from each edge by
        /// half the marker's sizeDelta. It uses sizeDelta directly as pixels.
        /// </summary>
        Rect CalRectByCanvas()
        {
            Rect rect = Rect.zero;
            Vector2 size = _rect.sizeDelta;
            rect.xMax = Screen.width - size.x / 2;
            rect.yMax = Screen.height - size.y / 2;
            rect.xMin = size.x / 2;
            rect.yMin = size.y / 2;
            return rect;
        }

        /// <summary>
        /// Returns Euler angles whose z turns the marker's up axis toward the target. Atan2 gives
        /// the direction's angle from the x axis, and 90 is subtracted so that up is the reference.
        /// The difference from the current z is wrapped when it exceeds 180. For example, a target
        /// straight to the right gives 0 - 90 = -90 degrees.
        /// </summary>
        Vector3 LookAt2D(Transform from, Vector3 to)
        {
            Vector3 v = from.position;
            float angle = Mathf.Atan2(to.y - v.y, to.x - v.x) * Mathf.Rad2Deg - 90;
            float rot = angle - from.eulerAngles.z;
            if (rot > 180)
            {
                rot -= 360;
            }

            return new Vector3(0, 0, from.eulerAngles.z + rot);
        }

        /// <summary>
        /// True only when the point is in front of the camera and inside the 0..1 viewport range on
        /// both axes. The dot-product test is needed because points behind the camera can also
        /// project inside 0..1. Returns false when there is no main camera.
        /// </summary>
        bool IsInView(Vector3 worldPos)
        {
            if (Camera.main != null)
            {
                Transform camTransform = Camera.main.transform;
                Vector2 viewPos = Camera.main.WorldToViewportPoint(worldPos);
                Vector3 dir = (worldPos - camTransform.position).normalized;
                float dot = Vector3.Dot(camTransform.forward, dir);
                if (dot > 0 && viewPos.x >= 0 && viewPos.x <= 1 && viewPos.y >= 0 && viewPos.y <= 1)
                    return true;
                else return false;
            }
            else
            {
                return false;
            }
        }
    }
}
