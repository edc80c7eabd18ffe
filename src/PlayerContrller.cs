/*
 * Drives the player's role from the keyboard axes or an on-screen joystick, on top of
 * RoleController. Move turns the role toward the input and moves the rigidbody by position each
 * physics step. The Use methods start three timed item effects (speed boost, wall passing,
 * half-transparent skin), and Update counts them down only while the level is Playing. Floor and
 * wall contact counts from the collision callbacks feed Move's gravity and slowdown rules.
 */
using System;
using UnityEngine;

namespace HideSeek
{
    public class PlayerContrller: RoleController
    {
        Vector2 fingerDownPos;
        Vector3 direction;
        float originalSpeed;
        Material _originalMaterial;
        GameObject accTrailingObj;
        public FloatingJoystick joystick;
        /// <summary>
        /// Remaining seconds of the speed boost, the wall passing and the invisibility. Each effect
        /// ends on the frame its timer drops to zero or below.
        /// </summary>
        float accRemainingTime;
        float throughTime;
        GameObject throughHaloObj;
        
        float invisibleTime;

        /// <summary>
        /// Numbers of floor and wall colliders currently touched. Collision enter adds one and exit
        /// removes one, so several overlapping contacts are each counted.
        /// </summary>
        int _floorNum;
        int _wallNum;

        #region MonoBehaviour Function

        protected override void Awake()
        {
            base.Awake();
            gameObject.AddComponent<AudioListener>();
            roleBaseType = RoleBaseType.Player;
            
            ChangeLayer(Layer.Player);
        }

        protected override void Start()
        {
            base.Start();
            // The halo shown during wall passing sits one unit above the player's origin and
            // starts hidden.
            throughHaloObj = Instantiate(PrefabsManager.Instance.throughHaloPfb, _transform, true);
 
            throughHaloObj.SetActive(false);
            throughHaloObj.transform.localPosition = Vector3.up;
            
            originalSpeed = DataManager.Instance.RoleInitSpeed;
            joystick = UIManager.Instance.variableJoystick;
            accTrailingObj = PrefabsManager.Instance.CreateEffect(EffectType.AccTrailing, _transform.position, -1, _transform);
            
            accTrailingObj.SetActive(false);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            EventUtil.AddListener(GameEventType.ChangeSkin, ChangeSkin);
            if (joystick != null)
            {
                joystick.Reset();                
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            EventUtil.RemoveListener(GameEventType.ChangeSkin, ChangeSkin);
        }

        private void Update()
        {
            if (levelController.GameState != LevelGameState.Playing)
            {
                return;
            }
            
            if (accRemainingTime > 0)
            {
                accRemainingTime -= Time.deltaTime;
                if (accRemainingTime <= 0)
                {
                    // Speed is restored only while it is still above the base speed, and the trail
                    // and the animator speed are reset together with it.
                    if (speed > originalSpeed)
                    {
                        speed = originalSpeed;
                        accTrailingObj.SetActive(false);
                        animator.speed = 1f;
                    }
                }
            }

            if (throughTime > 0)
            {
                throughTime -= Time.deltaTime;
                if (throughTime <= 0)
                {
                    Physics.IgnoreLayerCollision((int)Layer.Player, (int)Layer.Wall, false);
                    Physics.IgnoreLayerCollision((int)Layer.Player, (int)Layer.WallBoard, false);
                    throughHaloObj.SetActive(false);
                }
            }

            if (invisibleTime > 0)
            {
                invisibleTime -= Time.deltaTime;
                if (invisibleTime <= 0)
                {
                    skinnedMesh.material = _originalMaterial;
                }
            }
        }

        void OnCollisionEnter(Collision other)
        {
            if (other.gameObject.layer == (int)Layer.Floor)
            {
                _floorNum++;
            }
            else if (other.gameObject.layer == (int)Layer.Wall || other.gameObject.layer == (int)Layer.WallBoard)
            {
                _wallNum++;
            }
        }
        
        void OnCollisionExit(Collision other)
        {
            if (other.gameObject.layer == (int)Layer.Floor)
            {
                _floorNum--;
            }
            else if (other.gameObject.layer == (int)Layer.Wall || other.gameObject.layer == (int)Layer.WallBoard)
            {
                _wallNum--;
            }
        }
        #endregion

        #region Function
        protected override void StartGame(object obj)
        {
            base.StartGame(obj);
            // The player is always put back to Normal at start, while the base keeps a Caught role
            // caught.
            SetRolePlayState(RolePlayState.Normal);
        }

        protected override void EndGame(object obj)
        {
            base.EndGame(obj);
            animator.speed = 1f;
        }

        protected override void Move()
        {
            base.Move();

            //上下左右
            float moveSpeed = speed;
            // Touching two or more wall colliders at once halves the speed. With speed 10, the
            // move becomes 5 units per second.
            if (_wallNum >= 2)
            {
                moveSpeed = moveSpeed / 2;
            }
            float horInput = Input.GetAxis("Horizontal");
            float verInput = Input.GetAxis("Vertical");
            // The keyboard value is used unless its magnitude is under 0.01, in which case the
            // joystick value is taken for that axis alone.
            horInput = Math.Abs(horInput) < 0.01f ? joystick.Horizontal : horInput;
            verInput = Math.Abs(verInput) < 0.01f ? joystick.Vertical : verInput;

            // Horizontal input maps to world +Z and vertical input to world -X, so the control
            // axes are turned a quarter turn against the world axes.
            direction = Vector3.forward * horInput + Vector3.right * -verInput;
            // During the guide, input is ignored while the camera follows some other transform.
            if (GuideManager.IsGuide && CameraManager.Instance.TargetTrans != _transform)
            {
                direction = Vector3.zero;
            }
            if (direction.magnitude >= 0.1f)
            {
                SetAnimState(AnimState.Walk);

                Transform t = transform;
                t.LookAt(t.position + direction);

                moveDirection = t.forward * moveSpeed;
            }
            else
            {
                SetAnimState(AnimState.Idle);
            }

            // With no floor contact a downward 9.8 is added, even without input, since base.Move
            // zeroed the vector. At a 0.02 s step that is 0.196 units of fall per step.
            if (_floorNum == 0)
            {
                moveDirection +=  -_transform.up * 9.8f;
            }
            else
            {
                _rigidbody.useGravity = true;
            }

            // Moving by position with the step's displacement and then zeroing velocity stops
            // physics from carrying momentum from one step to the next.
            moveDirection *= Time.deltaTime;
            _rigidbody.MovePosition(_transform.position + moveDirection);

            _rigidbody.velocity = Vector3.zero;
        }

        public override void UpdateSkin(int skinId)
        {
            base.UpdateSkin(skinId);
            // Saves the skin's material so that invisibility can copy it and later restore it.
            // UseInvisibleItem needs this to have run first.
            _originalMaterial = skinnedMesh.material;
        }
        
        public override bool GetCaught()
        {
            // Invisibility blocks the catch, and a successful base catch sends an EndGame event.
            // The method returns false in every case.
            if (invisibleTime <= 0 && base.GetCaught())
            {
                EventUtil.SendMessage(GameEventType.EndGame);
            }
            return false;
        }
        #endregion

        #region Item
        public void UseAccItem()
        {
            accRemainingTime = DataManager.Instance.AccTime;
            speed = DataManager.Instance.RoleActSpeed;
            // Animator speed follows the boost ratio. For example, a boost speed of 15 over a base
            // of 10 plays animations at 1.5 times normal speed.
            animator.speed = speed / originalSpeed;
            accTrailingObj.SetActive(true);
        }

        public void UseThroughItem()
        {
            throughTime = DataManager.Instance.ThroughTime;
            Physics.IgnoreLayerCollision((int)Layer.Player, (int)Layer.Wall, true);
            Physics.IgnoreLayerCollision((int)Layer.Player, (int)Layer.WallBoard, true);
            throughHaloObj.SetActive(true);
        }

        public void UseInvisibleItem()
        {
            invisibleTime = DataManager.Instance.InvTime;
            skinnedMesh.material = PrefabsManager.Instance.peopleHideMaterial;
            Color hideColor = _originalMaterial.color;
            hideColor.a = 0.5f;
            skinnedMesh.material.color = hideColor;
            skinnedMesh.material.mainTexture = _originalMaterial.mainTexture;
        }

        #endregion

        private void ChangeSkin(object obj)
        {
            int skinId = (int) obj;
            UpdateSkin(skinId);
        }
    }
}
