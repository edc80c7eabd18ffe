/*
 * Keeps a pet model following the player through an AIPath agent and drives its animator through
 * one integer parameter. UpdatePetType rebuilds the model from the configured pet on Start and on
 * each ChangePet event. SetPlayer gives Update its target, and until then the pet stays idle.
 * Update switches between Run and Idle by distance, and UpdateState passes each change on to
 * UpdateAnimState.
 */
using UnityEngine;
using Pathfinding;

namespace HideSeek
{
    public class PetController: MonoBehaviour
    {
        /// <summary>
        /// The two distances form a band: an idle pet starts running only beyond MaxFollowDis, and
        /// a running pet keeps running until it is within MinFollowDis. With 2 and 1.5, a pet 1.8
        /// away stays idle if it was idle but keeps running if it was running.
        /// </summary>
        public float MaxFollowDis = 2f;
        public float MinFollowDis = 1.5f;
        public float DanceWaitTime = 2f;
        
        private AIPath _aiPath;
        private Transform _transform;
        private Animator _animator;
        private Transform _playerTrans;
        private PetState _petState;
        private PetAnimState _petAnimState;
        private static readonly int PetAnimStateParam = Animator.StringToHash("PetAnimState");
        private float _waitTime;

        private void Awake()
        {
            _transform = transform;
            _aiPath = GetComponent<AIPath>();
        }

        private void Start()
        {
            UpdatePetType(null);
        }

        private void OnEnable()
        {
            EventUtil.AddListener(GameEventType.ChangePet, UpdatePetType);
        }

        private void OnDisable()
        {
            EventUtil.RemoveListener(GameEventType.ChangePet, UpdatePetType);
        }

        public void UpdatePetType(object obj)
        {
            UpdateState(PetState.None);
            MarkTools.RemoveChild(_transform);
            PetCfg petCfg = DataManager.Instance.GetPlayerPet();
            // Clearing the cached animator and anim state makes UpdateAnimState skip while no pet
            // exists, and lets the new animator receive Idle even if Idle was the last value sent.
            _animator = null;
            _petAnimState = PetAnimState.None;
            if (petCfg != null)
            {
                var petGo = Instantiate(petCfg.PetPfb, _transform);
                petGo.transform.localPosition = Vector3.zero;
                petGo.GetComponentInChildren<Renderer>().material = petCfg.Material;
                _animator = petGo.GetComponent<Animator>();
                UpdateState(PetState.Idle);
            }
        }

        public void SetPlayer(Transform playerTrans)
        {
            _playerTrans = playerTrans;
            // Puts the pet half a unit to the player's right and one unit behind, in the player's
            // local space, facing the player.
            _transform.position = _playerTrans.TransformPoint(new Vector3(.5f, 0, -1));
            _transform.LookAt(_playerTrans);
        }

        private void Update()
        {
            if (!_playerTrans)
            {
                UpdateState(PetState.Idle);
                return;
            }
            
            float curDis = Vector3.Distance(_transform.position, _playerTrans.position);
            float maxDis = _petState == PetState.Idle ? MaxFollowDis : MinFollowDis;
            if (curDis > maxDis)
            {
                _aiPath.canMove = true;
                _aiPath.destination = _playerTrans.position;
                UpdateState(PetState.Run);
            }
            else
            {
                // Inside range the agent stops. Only a pet that was already idle gathers wait
                // time. After DanceWaitTime seconds the animation becomes Dance while the logical
                // state stays Idle, so the UpdateState(Idle) call below leaves Dance playing until
                // the pet runs again.
                _aiPath.canMove = false;

                if (_petState == PetState.Idle)
                {
                    _waitTime += Time.deltaTime;
                    if (_waitTime >= DanceWaitTime)
                    {
                        _waitTime = 0;
                        UpdateAnimState(PetAnimState.Dance);
                    }
                }
                UpdateState(PetState.Idle);
            }
        }

        #region Function
        private enum PetState
        {
            None,
            Idle,
            Run
        }
        
        public enum PetAnimState
        {
            None,
            Idle,
            Run,
            Dance
        }
        
        private void UpdateState(PetState petState)
        {
            // A repeated state does nothing, and None has no case, so it changes the state without
            // touching the animator.
            if (Equals(petState, _petState)) return;
            
            _petState = petState;
            switch (petState)
            {
                case PetState.Idle:
                    UpdateAnimState(PetAnimState.Idle);
                    break;
                case PetState.Run:
                    UpdateAnimState(PetAnimState.Run);
                    break;
            }
        }

        private void UpdateAnimState(PetAnimState petAnimState)
        {
            if (!_animator || Equals(petAnimState, _petAnimState)) return;
            
            _petAnimState = petAnimState;
            print("设置宠物动画值为：" + (int)_petAnimState);
            _animator.SetInteger(PetAnimStateParam, (int)_petAnimState);
        }
        #endregion
    }
}
