/*
 * Holds the behaviour shared by the player and AI roles in a level. Awake gathers components and
 * the child particle nodes and sets up the capsule rigidbody. The Prepare, StartGame and EndGame
 * events reset wall collision and show or hide the scan object. FixedUpdate asks IsActivity
 * whether the level state allows action, then either moves through the overridable Move or, when
 * caught, shows the dispirited pose and calls for help at intervals. GetCaught and Rescued switch
 * the play state and its cool-down timers, and SetAnimState keeps the animator, dust, audio and
 * dust events in step.
 */
using System;
using UnityEngine;
using Pathfinding;

namespace HideSeek
{
    public class RoleController: MonoBehaviour
    {
        protected Transform _transform;
        protected Rigidbody _rigidbody;
        protected CapsuleCollider _capsuleCollider;
        protected AudioSource _moveAudio;
        protected Animator animator;
        protected Transform bodyTrans;  // 身体节点
        /// <summary>
        /// Cached animation state. SetAnimState compares against it to skip repeated writes, and
        /// FixedUpdate and IsActivity read it.
        /// </summary>
        private AnimState animState = AnimState.Idle;
        protected RoleBaseType roleBaseType = RoleBaseType.AI;
        
        public string RoleName { get; private set; }

        public RolePlayState RolePlayState { get; private set; }

        /// <summary>
        /// Counts down in FixedUpdate after a catch. While it is above zero, CallHelp stays silent.
        /// </summary>
        public float RescuedCoolTime { get; private set; } = 0;
        public RoleBaseType RoleBaseType { get { return roleBaseType; } }

        public RolePlayType RolePlayType { get; private set; }

        protected SkinController _skinController;
        private GameObject scanObj;
        private float _dustCoolTime;
        private ParticleSystem dustParticle;            // 行走尘土粒子
        private ParticleSystem waterDustParticle;       // 游泳尘土粒子
        private ParticleSystem smokeParticle;           // 烟雾粒子（被抓的时候）
        private ParticleSystem _curDust;                // 当前尘土粒子
        
        public LevelController levelController;
        protected int randomId;
        private float helpTime;
        /// <summary>
        /// Set on rescue and counted down in FixedUpdate. While it is above zero, GetCaught refuses
        /// a new catch.
        /// </summary>
        private float caughtCoolTime;
        protected static class PlayerInitData
        {
            public const float radius = 0.8f;
            public const float height = 3f;
            public static readonly Vector3 center = new Vector3(0, 1.4f, 0);
        }

        protected SkinnedMeshRenderer skinnedMesh;
        protected float speed = 10;
        protected Vector3 moveDirection = Vector3.forward;
        
        #region MonoBehaviour Function

        protected virtual void Awake()
        {
            _transform = transform;
            animator = GetComponent<Animator>();
            skinnedMesh = GetComponentInChildren<SkinnedMeshRenderer>();
            _moveAudio = GetComponent<AudioSource>();
            _skinController = GetComponent<SkinController>();
            bodyTrans = _transform.Find("Body");
            // Find returns null for a missing child, and the GetComponent call then throws. Each
            // role therefore needs Dust, WaterDust and Smoke children.
            dustParticle = _transform.Find("Dust").GetComponent<ParticleSystem>();
            waterDustParticle = _transform.Find("WaterDust").GetComponent<ParticleSystem>();
            smokeParticle = _transform.Find("Smoke").GetComponent<ParticleSystem>();

            // Random id in the range 0 to 9999 that tags this role's ItemEvent messages.
            randomId = UnityEngine.Random.Range(0, 10000);
            _curDust = dustParticle;
            
            InitRigidbody();
        }
        
        protected virtual void Start()
        {
            
        }

        private void InitRigidbody()
        {
            _rigidbody = GetComponent<Rigidbody>();
            _capsuleCollider = GetComponent<CapsuleCollider>();
            // When no Rigidbody is present, both a collider and a rigidbody are added. The capsule
            // is then sized the same way in every case, and rotation is frozen so collisions
            // cannot tip the role over.
            if (_rigidbody == null)
            {
                _capsuleCollider = gameObject.AddComponent<CapsuleCollider>();
                _rigidbody = gameObject.AddComponent<Rigidbody>();
            }
            _rigidbody.mass = 100;
            _rigidbody.freezeRotation = true;
            _capsuleCollider.center = PlayerInitData.center;
            _capsuleCollider.radius = PlayerInitData.radius;
            _capsuleCollider.height = PlayerInitData.height;
        }

        protected virtual void OnEnable()
        {
            EventUtil.AddListener(GameEventType.Prepare, Prepare);
            EventUtil.AddListener(GameEventType.StartGame, StartGame);
            EventUtil.AddListener(GameEventType.EndGame, EndGame);
            // Sends the cached state again on enable, so a re-enabled animator shows the current
            // pose.
            animator.SetInteger(AnimParam.State, (int) animState);
        }

        protected virtual void OnDisable()
        {
            EventUtil.RemoveListener(GameEventType.Prepare, Prepare);
            EventUtil.RemoveListener(GameEventType.StartGame, StartGame);
            EventUtil.RemoveListener(GameEventType.EndGame, EndGame);
        }

        protected virtual void FixedUpdate()
        {
            if (IsActivity())
            {
                if (RolePlayState == RolePlayState.Caught)
                {
                    SetAnimState(AnimState.Dispirited);
                    CallHelp();
                }
                else
                {
                    Move();
                }
            }
            // Caught roles call for help instead of moving. The cool-down timers and the dust
            // below count down every step, whatever the game state.
            if (caughtCoolTime > 0)
            {
                caughtCoolTime -= Time.deltaTime;
            }
            if (RescuedCoolTime > 0)
            {
                RescuedCoolTime -= Time.deltaTime;
            }

            if (animState == AnimState.Walk)
            {
                PlayDustEf();
            }
        }

        private void PlayDustEf()
        {
            // Dust replays every 2 seconds of walking. SetAnimState seeds this timer at 2, and
            // each time it reaches zero it is set back to 2 and the current dust plays again.
            if (_dustCoolTime > 0)
            {
                _dustCoolTime -= Time.deltaTime;
                if (_dustCoolTime <= 0)
                {
                    _dustCoolTime = 2f;
                    _curDust.Play();
                }
            }
        }
        #endregion

        #region Function

        private bool IsActivity()
        {
            if (levelController.GameState == LevelGameState.Playing)
            {
                return true;
            }

            // During Prepare only the People roles may move. All others stand in the Facepalm
            // pose.
            if (levelController.GameState == LevelGameState.Prepare)
            {
                if (RolePlayType == RolePlayType.People)
                {
                    return true;
                }
                else
                {
                    SetAnimState(AnimState.Facepalm);
                    return false;
                }
            }
            // At End, a Dance or Dispirited pose set by PlayerGameAinm is kept and any other pose
            // falls back to Idle. Every other game state idles the role.
            if (levelController.GameState == LevelGameState.End)
            {
                if (animState != AnimState.Dance && animState != AnimState.Dispirited)
                {
                    SetAnimState(AnimState.Idle);
                }
                return false;
            }
            SetAnimState(AnimState.Idle);
            return false;
        }

        /// <summary>
        /// Resets speed and play state for a round. Roles other than People get a scan object that
        /// stays hidden until StartGame.
        /// </summary>
        public virtual void Init(RolePlayType rolePlayType)
        {
            speed = DataManager.Instance.RoleInitSpeed;
            this.RolePlayType = rolePlayType;
            // 未进入被抓的状态
            RolePlayState = RolePlayState.Normal;

            if (rolePlayType != RolePlayType.People)
            {
                // The scan prefab sits just above the role's feet and is given this role through
                // FieldOfView.Init.
                scanObj = Instantiate(PrefabsManager.Instance.scanPfb, transform, true);
                scanObj.transform.localPosition = new Vector3(0, 0.1f, 0);
                scanObj.transform.localRotation = Quaternion.identity;
                scanObj.SetActive(false);
                scanObj.GetComponent<FieldOfView>().Init(this);
            }
        }

        public virtual void InitName(string name)
        {
            RoleName = name;
        }
        
        public virtual void SetSignRect(RectTransform warnRect, RectTransform seekerRect)
        {
            
        }

        protected virtual void Prepare(object obj)
        {
            // Clears any wall passing left over from the previous round.
            Physics.IgnoreLayerCollision((int)Layer.Player, (int)Layer.Wall, false);
            Physics.IgnoreLayerCollision((int)Layer.Player, (int)Layer.WallBoard, false);
        }

        protected virtual void StartGame(object obj)
        {
            // A role that is already Caught keeps that state when play starts, and every other
            // role is set to Normal.
            if(this.RolePlayState != RolePlayState.Caught)
            {
                SetRolePlayState(RolePlayState.Normal);
            }
            
            if (scanObj != null)
            {
                scanObj.SetActive(true);
            }
        }

        protected virtual void EndGame(object obj)
        {
            Physics.IgnoreLayerCollision((int)Layer.Player, (int)Layer.Wall, false);
            Physics.IgnoreLayerCollision((int)Layer.Player, (int)Layer.WallBoard, false);
            if (scanObj != null)
            {
                scanObj.SetActive(false);
            }
        }

        protected virtual void Move()
        {
            // The base movement is none. PlayerContrller's override calls this first and then
            // fills moveDirection.
            moveDirection = Vector3.zero;
        }

        protected virtual void SetRolePlayState(RolePlayState state)
        {
            RolePlayState = state;
            // A caught role's mass drops to 5, so it is pushed far more easily than a free role at
            // 100.
            _rigidbody.mass = this.RolePlayState == RolePlayState.Caught ? 5 : 100;
        }

        public void PlayerGameAinm(bool isWin)
        {
            this.SetAnimState(isWin ? AnimState.Dance : AnimState.Dispirited);
        }
        
        protected void SetAnimState(AnimState animState)
        {
            // Only a change runs the effects below, so a Walk held over many frames starts the
            // dust, the dust event and the audio once.
            if (this.animState == animState)
            {
                return;
            }
            
            this.animState = animState;
            if (animator != null)
            {
                animator.SetInteger(AnimParam.State, (int)animState);
            }
            
            if (animState == AnimState.Walk)
            {
                _dustCoolTime = 2f;             // 给个默认的值，保证能进入_dustCoolTime<=0逻辑
                _curDust.Play();
                
                if (RolePlayType == RolePlayType.People)
                {
                    // Only People roles announce their dust position, tagged with randomId.
                    EventUtil.SendMessage(GameEventType.ItemEvent, new ItemEventStruct(randomId, ItemEventType.Dust, _transform.position));
                }
                // Walk audio plays only for the player and only when AudioManager allows it. Any
                // other state stops it.
                if (roleBaseType == RoleBaseType.Player && AudioManager.AllowPlay)
                {
                    _moveAudio.Play();
                }
            }
            else
            {
                _moveAudio.Stop();
            }
        }

        public virtual void UpdateSkin(int skinId)
        {
            if (_skinController)
            {
                _skinController.UpdateSkin(skinId);
            }
        }
        #endregion
        
        /// <summary>
        /// 视野墙后的随机坐标
        /// </summary>
        /// <returns></returns>
        public static Vector3 GetFieldOfViewWallBackPostion(Vector3 scanPoint)
        {
            // 避免随机到的方向取不到视野范围的墙，重试5次
            for (int i = 0; i < 5; i++)
            {
                RaycastHit wallHit = GetFieldOfViewWall(scanPoint);
                if (wallHit.point != Vector3.zero && wallHit.collider != null)
                {
                    Transform t = wallHit.collider.transform;

                    Vector3 localPos = t.InverseTransformPoint(wallHit.point);
                    // Mirrors the hit through the wall's local origin and triples its distance in
                    // X and Z, keeping the height. A local hit at (1, 0, 2) gives (-3, 0, -6).
                    Vector3 otherCorner = new Vector3(-localPos.x * 3, localPos.y, -localPos.z * 3);
                    otherCorner = t.TransformPoint(otherCorner);
                    NNConstraint constraint = NNConstraint.None;
                    constraint.constrainWalkability = true;
                    constraint.walkable = true;
                    // The corner is snapped to the nearest walkable A* node. It is kept only if a
                    // ray from it back to the scan point hits a wall, which means a wall lies
                    // between the two points.
                    otherCorner = AstarPath.active.GetNearest(otherCorner, constraint).node.position;
                    if (Physics.Raycast(otherCorner, scanPoint - otherCorner, Vector3.Distance(otherCorner, scanPoint), 1 << (int)Layer.Wall))
                    {
                        return otherCorner;
                    }
                    // 视野另外一侧的墙壁没取到，走外部择机点逻辑
                }
            }
            // Vector3.zero is the no-result value. A hit lying exactly at the world origin is also
            // treated as no hit by the check above.
            return Vector3.zero;   // 随机取
        }

        private static RaycastHit GetFieldOfViewWall(Vector3 origin)
        {
            // Picks a random horizontal direction. The Ray constructor normalizes it before
            // casting.
            Vector3 dir = new Vector3(UnityEngine.Random.Range(-1f, 1f), 0, UnityEngine.Random.Range(-1f, 1f));
            RaycastHit[] hits = Physics.RaycastAll(new Ray(origin, dir), 999, 1 << (int)Layer.Wall);
            float maxDis = 0;
            RaycastHit farthestHit = default(RaycastHit);
            foreach (RaycastHit hit in hits)
            {
                float dis = Vector3.Distance(origin, hit.point);
                // The first hit is taken while maxDis is still near zero, and after that only a
                // farther hit replaces it. With no hits, the default RaycastHit with a zero point
                // and a null collider is returned.
                if (Math.Abs(maxDis) < 0.01f || dis > maxDis)
                {
                    maxDis = dis;
                    farthestHit = hit;
                }
            }
            return farthestHit;
        }
        
        protected void ChangeLayer(Layer layer)
        {
            gameObject.layer = (int)layer;
            foreach (Transform trans in gameObject.GetComponentsInChildren<Transform>())
            {
                if (trans.GetComponent<ParticleSystem>())           // 粒子要过滤，否则视野会“秒开”
                {
                    continue;
                }
                // Children named GuideArrow or Cage also keep their own layer.
                if (trans.name == "GuideArrow")
                {
                    continue;
                }
                if (trans.gameObject.name == "Cage")
                {
                    continue;
                }
                trans.gameObject.layer = (int)layer;
            }
        }

        /// <summary>
        /// 被抓
        /// </summary>
        /// <returns>未抓过 return true</returns>
        public virtual bool GetCaught()
        {
            // A catch works only during play. A role that is already caught, or still in its
            // post-rescue cool-down, returns false and nothing changes.
            if (levelController.GameState != LevelGameState.Playing)
            {
                return false;
            }
            // 不能绑定其他情况
            if (RolePlayState == RolePlayState.Caught || caughtCoolTime > 0)
            {
                return false;
            }

            // Starts the cool-down during which this role does not call for help. It then locks
            // the role in a cage effect parented to it and announces the catch with its transform.
            RescuedCoolTime = DataManager.Instance.RescuedCoolTime;

            SetRolePlayState(RolePlayState.Caught);

            smokeParticle.Play();
            PrefabsManager.Instance.CreateEffect(EffectType.Cage, _transform.position, -1, _transform).GetComponent<ItemObj>().SetLockPeople(this);
            EventUtil.SendMessage(GameEventType.CaughtEvent, _transform);
            
            FootPrint footPrint = GetComponentInChildren<FootPrint>();
            if (footPrint)
            {
                footPrint.SetRelease(0);
            }

            return true;
        }

        private void CallHelp()
        {
            if(levelController.PlayerIsSeeker)
            {
                return;
            }
            // 隔一段时间呼叫搜寻者
            // 有求救中的角色不重复求救
            if (RescuedCoolTime > 0)
            {
                return;
            }
            // The help timer builds up only once the cool-down is over. With the 1 second
            // threshold, a call goes out at the role's current position about once per second of
            // waiting.
            helpTime += Time.deltaTime;
            if(helpTime <= 1)
            {
                return;
            }
            helpTime = 0;
            levelController.RoleCallHelp(_transform.position);
        }
        
        public virtual void Rescued()
        {
            if(RolePlayState == RolePlayState.Caught)
            {
                // Frees the role and starts the catch cool-down, so it cannot be caught again at
                // once, then sends a Save event.
                caughtCoolTime = DataManager.Instance.CaughtCoolTime;
                SetRolePlayState(RolePlayState.Normal);
                // 获取粒子特效资源
                EventUtil.SendMessage(GameEventType.ItemEvent, new ItemEventStruct(randomId, ItemEventType.Save, _transform.position));
            }
        }

        public void EnterWaterPool(bool isEnter)
        {
            // 已被抓就不管了
            if(RolePlayState == RolePlayState.Caught)
            {
                return;
            }
            
            // Whether the move audio was playing is read before the clip is swapped, so the new
            // clip is restarted below only if the role was moving.
            bool isMoving = _moveAudio.isPlaying;

            if (isEnter)
            {
                animator.SetInteger(AnimParam.SwimState, 1);
                _curDust = waterDustParticle;
                dustParticle.Stop();

                _moveAudio.clip = AudioManager.Instance.SwimClip;
                // Entering raises the scan object by 0.5 in world Y and lowers a Boos body by 1
                // locally, and leaving reverses both. Enter and leave calls must stay paired, or
                // the offsets build up.
                if (scanObj)
                {
                    Vector3 pos = scanObj.transform.position;
                    pos.y += 0.5f;
                    scanObj.transform.position = pos;
                }
                if (RolePlayType == RolePlayType.Boos)
                {
                    Vector3 pos = bodyTrans.localPosition;
                    pos.y -= 1;
                    bodyTrans.localPosition = pos;
                }
            }
            else
            {
                animator.SetInteger(AnimParam.SwimState, 0);
                _curDust = dustParticle;
                waterDustParticle.Stop();
                
                _moveAudio.clip = AudioManager.Instance.WalkClip;
                if (scanObj)
                {
                    Vector3 pos = scanObj.transform.position;
                    pos.y -= 0.5f;
                    scanObj.transform.position = pos;
                }
                if (RolePlayType == RolePlayType.Boos)
                {
                    Vector3 pos = bodyTrans.localPosition;
                    pos.y += 1;
                    bodyTrans.localPosition = pos;
                }
            }
            // Starts the newly chosen water or ground dust at once.
            _curDust.Play();
            if (isMoving && AudioManager.AllowPlay)
            {
                _moveAudio.Play();
            }
        }
    }
}
