/*
 * Base for UI elements that caches its RectTransform, shows or hides itself by toggling its
 * GameObject, and listens for the Prepare, StartGame and EndGame events only while enabled.
 * Subclasses override the empty handlers.
 */
using UnityEngine;

namespace HideSeek
{
    public class UIItemBase : MonoBehaviour
    {
        protected RectTransform _rect;

        protected virtual void Awake()
        {
            _rect = GetComponent<RectTransform>();
        }

        protected virtual void Start()
        {
        }

        public virtual void Show()
        {
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Deactivating the GameObject also triggers OnDisable, so a hidden item stops receiving
        /// game events until shown again.
        /// </summary>
        public virtual void Hide()
        {
            gameObject.SetActive(false);
        }

        public virtual void OnOff()
        {
            // activeSelf reads only this object's own flag, so an item under an inactive parent
            // still counts as shown and gets hidden.
            if (gameObject.activeSelf)
            {
                Hide();
            }
            else
            {
                Show();
            }
        }

        /// <summary>
        /// 注册游戏事件处理
        /// </summary>
        protected virtual void OnEnable()
        {
            EventUtil.AddListener(GameEventType.Prepare, PrepareGameEvent);
            EventUtil.AddListener(GameEventType.StartGame, StartGame);
            EventUtil.AddListener(GameEventType.EndGame, GameEnd);
        }

        protected virtual void OnDisable()
        {
            // Mirrors OnEnable handler for handler, so each enable and disable cycle adds and
            // removes the same three listeners.
            EventUtil.RemoveListener(GameEventType.Prepare, PrepareGameEvent);
            EventUtil.RemoveListener(GameEventType.StartGame, StartGame);
            EventUtil.RemoveListener(GameEventType.EndGame, GameEnd);
        }

        protected virtual void PrepareGameEvent(object obj)
        {
        }

        protected virtual void StartGame(object obj)
        {
        }

        protected virtual void GameEnd(object obj)
        {
        }
    }
}
