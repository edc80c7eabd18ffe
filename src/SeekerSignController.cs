/*
 * Hides the assigned seeker sign object while this object's renderer is visible to any camera. It
 * shows the sign again once no camera sees the renderer, with a null check before each change.
 */
using UnityEngine;

namespace HideSeek
{
    public class SeekerSignController : MonoBehaviour
    {
        public GameObject _seekerSignObj;
        public void Init(GameObject seekerSignObj)
        {
            _seekerSignObj = seekerSignObj;
        }

        void OnBecameVisible()
        {
            print("进入屏幕：" + _seekerSignObj);
            if (_seekerSignObj)
            {
                _seekerSignObj.SetActive(false);
            }
        }
        private void OnBecameInvisible()
        {
            print("从屏幕出去：" + _seekerSignObj);
            if (_seekerSignObj)
            {
                _seekerSignObj.SetActive(true);
            }
        }
    }
}
