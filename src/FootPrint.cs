/*
 * Lays alternating left and right footprint particles behind its moving object for a limited time,
 * then returns the object to the pool. _reTime is the countdown set by SetRelease. While it
 * exceeds the particle system's duration, a new print is emitted whenever the carrier has moved
 * more than Delta. During the final stretch of one duration the sound stops and the existing
 * prints play out. For People roles, every second print also sends a footprint alert at the
 * parent's position and plays the water splash.
 */
using UnityEngine;

namespace HideSeek
{
    public class FootPrint : MonoBehaviour
    {
        private Transform _transform;
        public float Delta = 0.7f; //发射脚印的最小间隔距离
        public float Gap = 0.3f; //左右脚印间隔
        /// <summary>
        /// Flipped after each print, so with Gap 0.3 the prints sit 0.3 to the right of the path,
        /// then 0.3 to the left, and so on.
        /// </summary>
        public float Dir = 1; //1 => 右            -1 => 左
        private Vector3 _lastEmit; //最后一次发射的位置
        public ParticleSystem FootWater;
        private int _randomId;

        /// <summary>
        /// Remaining lifetime in seconds; while it is zero or less FixedUpdate does nothing, so the
        /// component is idle until SetRelease is called.
        /// </summary>
        private float _reTime;
        private float _duration; //脚印存活时间
        private bool _isPeople;
        private int _interval;
        private Transform _parent;
        private Renderer _renderer;
        private ParticleSystem _footParticle;
        private AudioSource _audioSource;

        private void Awake()
        {
            _transform = transform;
            _renderer = GetComponent<Renderer>();
            _footParticle = GetComponent<ParticleSystem> ();
            _audioSource = GetComponent<AudioSource>();
            _duration = _footParticle.main.duration;
            _randomId = Random.Range(0, 10000);
        }

        private void FixedUpdate()
        {
            if (_reTime > 0)
            {

                // Distance is measured from the unshifted carrier position stored in _lastEmit, so
                // Delta spaces the path itself, not the staggered print positions.
                if (_reTime > _duration && Vector3.Distance(_lastEmit, transform.position) > Delta)
                {
                    Vector3 emitPosition = _transform.position;
                    Vector3 emitOffset = _transform.right * Gap * Dir;
                    Dir = -Dir;
                    ParticleSystem.EmitParams emitArgs = new ParticleSystem.EmitParams()
                    {
                        position = emitPosition + emitOffset,
                        rotation = _transform.rotation.eulerAngles.y,
                    };
                    _footParticle.Emit(emitArgs, 1);
                    _lastEmit = emitPosition;

                    // _interval counts prints since the last alert. Trace: first print 0 becomes
                    // 1, second print sends the alert and resets to 0, third becomes 1. For
                    // non-People roles it only keeps counting.
                    if (_isPeople && _interval > 0)
                    {
                        _interval = 0;
                        EventUtil.SendMessage(GameEventType.ItemEvent, new ItemEventStruct(_randomId, ItemEventType.FootPrint, _parent.position));
                        FootWater.Play();
                    }
                    else
                    {
                        _interval++;
                    }
                }
                else if (_reTime <= _duration)
                {
                    _audioSource.Stop();
                }

                // Inside FixedUpdate, Time.deltaTime returns the fixed timestep.
                _reTime -= Time.deltaTime;

                if (_reTime <= 0)
                {
                    // After release _reTime stays at or below zero, so nothing more happens until
                    // the next SetRelease.
                    GameObjectPool.Release(gameObject);
                }
            }
        }

        public void SetRelease(float reTime)
        {
            // With reTime 0 the countdown equals one particle duration, so no new prints are laid
            // and the object is pooled once the existing prints have had time to fade.
            _reTime = reTime + _duration;
        }

        public void SetRelease(Color color, float reTime, bool isPeople)
        {
            // The parent is captured here and used later as the position of every footprint alert.
            _parent = transform.parent;
            _isPeople = isPeople;
            // Alpha is forced to half whatever color is passed in; writing through material gives
            // this renderer its own material instance.
            color.a = 0.5f;
            _renderer.material.SetColor("_TintColor", color);
            _reTime = reTime + _duration;
            // Sound starts only when the call opens a new trail, not when it merely retires one
            // with zero time.
            if (reTime > 0)
            {
                if (AudioManager.AllowPlay)
                {
                    _audioSource.Play();  
                }
                
            }
        }
    }
}
