/*
 * Plays game sound effects through AudioSources set in the Inspector. The Instance getter returns
 * the cached instance, else one found in the scene, else a new AudioManager on a fresh GameObject
 * parked far off screen. Each play method returns silently unless the static AllowPlay flag is
 * set.
 */
using UnityEngine;

namespace HideSeek
{

    public class AudioManager : MonoBehaviour
    {
        public AudioClip keyClip;
        public AudioClip goldClip;
        public AudioClip cageClip;
        public AudioClip WalkClip;
        public AudioClip SwimClip;
        public AudioSource itemAudio;

        public AudioSource btnAudio;

        public AudioSource downAudio;
        /// <summary>
        /// 单利静态对象
        /// </summary>
        private static AudioManager _instance;
        /// <summary>
        /// Lookup order is cached field, then FindObjectOfType, then creation, so at most one new
        /// object is made per missing instance.
        /// </summary>
        public static AudioManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    // 判断一下对应类型的对象是否已经生成了
                    _instance = FindObjectOfType<AudioManager>();
                }

                // 判断一下对当前的对象是否生成了
                if (_instance != null) // 已经生成了
                {
                    return _instance;// 保持不动
                }

                // 之前的 2 个条件都没有成功，这里去创建一个对象，并且将 创建的新对象附加到静态对象中
                _instance = new GameObject("AudioManager").AddComponent<AudioManager>();
                // 位置移动出屏幕
                _instance.transform.position = new Vector3(9999f, 9999f, 9999f);

                return _instance;
            }
        }

        /// <summary>
        /// 是否允许音效
        /// </summary>
        public static bool AllowPlay;

        /// <summary>
        /// 播放道具音效
        /// </summary>
        /// <param name="itemObj"></param>
        public void PlayItemAudio(ItemObj itemObj)
        {
            if (!AllowPlay)
            {
                return;
            }
            // One shared item source is moved to the item, so it plays from the item's position
            // and a new item sound cuts off the previous one.
            itemAudio.transform.position = itemObj.transform.position;
            // GoldBrick and Key share keyClip; any other ItemType leaves whatever clip was last
            // assigned.
            switch (itemObj.ItemType)
            {
                case ItemType.Gold:
                    itemAudio.clip = goldClip;
                    break;
                case ItemType.GoldBrick:
                case ItemType.Key:
                    itemAudio.clip = keyClip;
                    break;
                case ItemType.Cage:
                    itemAudio.clip = cageClip;
                    break;
            }

            itemAudio.Play();
        }
        /// <summary>
        /// 播放点击按钮音效
        /// </summary>
        public void PlayBtn()
        {
            if (!AllowPlay)
            {
                return;
            }
            btnAudio.Play();
        }
        /// <summary>
        /// 开际倒计时
        /// </summary>
        public void PlayCountDown()
        {
            if (!AllowPlay)
            {
                return;
            }
            downAudio.Play();
        }
    }
}
