/*
 * Steers a computer-controlled role over an A* graph with a Seeker, either wandering as a hider or
 * chasing sensed events as a seeker. People roles idle for a random time, then ResetWay asks the
 * level controller for a spot and paths there. Other roles listen for item events from Init onward
 * and queue them in _itemEvents, with the head as the target. Every 5 seconds, SearchAround turns
 * a nearby person into a Warn event. Move counts down any wait, follows _path point by point, and
 * advances only when nearly facing the next point. The name label, warning icon and layer are kept
 * in step with state.
 */
using System.Collections.Generic;
using DG.Tweening;
using Pathfinding;
using UnityEngine;

namespace HideSeek
{
    /// <summary>
    /// Drives computer roles. People roles hide and wander. Any other RolePlayType hunts by queued
    /// item events and periodic scans.
    /// </summary>
    public class AIContrller : RoleController
    {
        /// <summary>
        /// A* Seeker that computes paths. Awake fetches it, or adds one if absent.
        /// </summary>
        private Seeker _seeker;

        /// <summary>
        /// Latest completed path, set only in OnPathComplete. MoveTargetPos clears it before a
        /// request, so Move sees no path until the new one arrives.
        /// </summary>
        private Path _path;

        /// <summary>
        /// Index of the next vectorPath point to load. It is -1 until the first path completes, and
        /// 0 after each one. Move lets it reach vectorPath.Count, one past the last point, so the
        /// final point is still steered to before following stops.
        /// </summary>
        private int curPathPointIndex = -1;
        
        /// <summary>
        /// Waypoint currently steered toward. Vector3.zero doubles as "none chosen yet".
        /// </summary>
        private Vector3 _nextPoint;

        /// <summary>
        /// Queue of sensed events, whose head [0] is the current target. Same-Id footprints extend
        /// it; other events enter only when it is empty or being replaced.
        /// </summary>
        private List<ItemEventStruct> _itemEvents;
        
        /// <summary>
        /// Seconds spent idle without a usable path. Move compares it with resetHideTime to trigger
        /// ResetWay.
        /// </summary>
        public float hideTime;

        /// <summary>
        /// Idle limit chosen by ResetWay. Random.Range(2, 3) on ints excludes 3, so People always
        /// get 2 seconds; other roles get 0 to 2 seconds.
        /// </summary>
        public float resetHideTime;

        /// <summary>
        /// Countdown in seconds. While it is positive, Move idles and skips steering and movement.
        /// </summary>
        private float _waitCool;

        /// <summary>
        /// Countdown to the next SearchAround, reloaded to 5 after each scan.
        /// </summary>
        private float _searchTime;

        private Transform namePoint;
        
        private RectTransform nameText;

        /// <summary>
        /// Warning icon supplied through SetSignRect. It is shown only in the Warning state of
        /// non-People roles.
        /// </summary>
        private RectTransform _warnSignRect;
        
        protected override void Awake()
        {
            base.Awake();
            ChangeLayer(Layer.AI);
            _itemEvents = new List<ItemEventStruct>();
            _seeker = GetComponent<Seeker>();
            if (_seeker == null)
            {
                _seeker = gameObject.AddComponent<Seeker>();
            }

            // Post-processes Seeker paths by splitting segments to at most 1 unit, the same
            // distance Move uses to count a waypoint as reached, then smoothing in 3 passes at
            // strength 0.25.
            SimpleSmoothModifier simpleSmoothModifier = gameObject.AddComponent<SimpleSmoothModifier>();
            simpleSmoothModifier.maxSegmentLength = 1f;
            simpleSmoothModifier.iterations = 3;
            simpleSmoothModifier.strength = 0.25f;

            namePoint = _transform.Find("NamePoint");

        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Matches Init, which subscribes only non-People roles, so adds and removes stay
            // paired.
            if (RolePlayType != RolePlayType.People)
            {
                EventUtil.RemoveListener(GameEventType.ItemEvent, ItemEvent);
            }
            // Hides the icon so it does not stay on screen after the role is disabled.
            if (_warnSignRect)
            {
                _warnSignRect.gameObject.SetActive(false);
            }

        }

        private void OnDestroy()
        {
            // Returns the pooled label. Unity's null check on UIManager.Instance skips this when
            // the manager is already destroyed.
            if (UIManager.Instance && nameText)
            {
                UIManager.Instance.ReleaseNameText(nameText);
            }
        }

        public override void Init(RolePlayType rolePlayType)
        {
            base.Init(rolePlayType);
            if (rolePlayType != RolePlayType.People)
            {
                EventUtil.AddListener(GameEventType.ItemEvent, ItemEvent);
                // Non-People roles run 0.5 slower than the base speed.
                speed -= 0.5f;
            }
        }

        public override void InitName(string name)
        {
            base.InitName(name);
            nameText = UIManager.Instance.GetNameText(name);
            if (nameText)
            {
                // The label stays hidden until Prepare shows it.
                nameText.gameObject.SetActive(false);            
            }
            
        }

        protected override void Prepare(object obj)
        {
            base.Prepare(obj);
            if (nameText)
            {
                nameText.gameObject.SetActive(true);
            }
        }

        protected override void StartGame(object obj)
        {
            base.StartGame(obj);
            // When the player seeks, uncaught People roles go to the Hide layer and lose their
            // label.
            if (levelController.PlayerIsSeeker && RolePlayType == RolePlayType.People && RolePlayState != RolePlayState.Caught)
            {
                HideInPlayerCamera();
            }

            // Seekers start with WaitTime as a pause, unless a wait of at least 0.1 s is already
            // pending, such as one from GuideMove.
            if (RolePlayType != RolePlayType.People && _waitCool < 0.1f)
            {
                _waitCool = DataManager.Instance.WaitTime;
            }
        }
        
        protected override void EndGame(object obj)
        {
            base.EndGame(obj);
            if (_warnSignRect)
            {
                _warnSignRect.gameObject.SetActive(false);        
            }
        }

        public override void UpdateSkin(int skinId)
        {
            base.UpdateSkin(skinId);
            // Boos grows to double scale over 2 seconds through DOTween. It takes BossSpeed
            // outright, so an earlier change to speed, such as Init's, is lost if this runs later.
            if (RolePlayType == RolePlayType.Boos)
            {
                bodyTrans.DOScale(new Vector3(2f, 2f, 2f), 2f);
                speed = DataManager.Instance.BossSpeed;
            }
        }

        private void ItemEvent(object obj)
        {
            if (levelController.GameState != LevelGameState.Playing)
            {
                return;
            }
            ItemEventStruct itemEventStruct = (ItemEventStruct) obj;
            if (itemEventStruct.EventType == ItemEventType.None)
            {
                return;
            }
            // Footprints use their own sense range; every other event type uses AISeekerSenseDis.
            float dis = DataManager.Instance.AISeekerSenseDis;
            if (itemEventStruct.EventType == ItemEventType.FootPrint)
            {
                dis = DataManager.Instance.FootPrintDis;
            }
            if (Vector3.Distance(itemEventStruct.Position, _transform.position) > dis)
            {
                return;
            }

            bool isWarn = false;
            if (itemEventStruct.EventType == ItemEventType.FootPrint)
            {
                // Footprint rules: a non-footprint head is dropped and the footprint becomes the
                // new head. A same-Id footprint extends the trail. A footprint with a different Id
                // is ignored while another trail is followed.
                if (_itemEvents.Count > 0)
                {
                    if (_itemEvents[0].EventType != ItemEventType.FootPrint)
                    {
                        _itemEvents.Clear();
                    }else if (_itemEvents[0].Id == itemEventStruct.Id)
                    {
                        // Trims the trail to its newest 6 before appending, so it holds at most 7.
                        // For example, Count 8 gives removeNum 2, leaving 6, then 7 after the add.
                        // The queue is non-empty, so the method returns below without re-pathing.
                        if (_itemEvents.Count > 6)
                        {
                            int removeNum = _itemEvents.Count - 6;
                            for (int i = 0; i < removeNum; i++)
                            {
                                _itemEvents.RemoveAt(0);
                            }
                        }
                        _itemEvents.Add(itemEventStruct);
                    }
                }
                else
                {
                    // A first footprint sensed with an empty queue counts as a warning, which
                    // brings a pause and the Warning state.
                    isWarn = true;
                }

            }
            else
            {
                // A footprint trail at the head blocks every non-footprint event. A Warn replaces
                // any other queue. Remaining types are only taken when the queue is empty.
                if (_itemEvents.Count == 0 || _itemEvents[0].EventType != ItemEventType.FootPrint)
                {
                    if (itemEventStruct.EventType == ItemEventType.Warn)
                    {
                        _itemEvents.Clear();
                        isWarn = true;
                    }
                    
                }

            }
            // Anything still queued keeps the current target unchanged.
            if (_itemEvents.Count>0)
            {
                return;
            }
            
            _itemEvents.Add(itemEventStruct);
            FindNextEventPosition(isWarn);
        }

        public void ResetWay(bool isWait = true)
        {
            Vector3 targetPos;
            if (RolePlayType == RolePlayType.People)
            {
                // People wander toward the spot the level controller returns.
                targetPos = levelController.GetFieldOfViewWall();
            }
            else
            {
                targetPos = levelController.transform.position;
                // Random.Range on ints gives -20 to 19. Pushing the value 5 further from zero
                // yields -25 to -5 or 5 to 24, so the point is never within 5 units of the level
                // centre on either axis. For example, 0 becomes 5 and -1 becomes -6.
                int offsetX = Random.Range(-20, 20);
                if (offsetX<0)
                {
                    offsetX -= 5;
                }
                else
                {
                    offsetX += 5;
                }
                int offsetZ = Random.Range(-20, 20);
                if (offsetZ<0)
                {
                    offsetZ -= 5;
                }
                else
                {
                    offsetZ += 5;
                }

                targetPos.y = _transform.position.y;
                targetPos += new Vector3(offsetX, 0,offsetZ);
                // Snaps the random point to the nearest A* node so the target is reachable on the
                // graph.
                targetPos = AstarPath.active.GetNearest(targetPos, NNConstraint.Default).node.position;
            }

            if (targetPos != Vector3.zero)
            {
                // Restarts the idle timer with a new limit. Rescued passes false to keep the
                // current timer.
                if (isWait)
                {
                    hideTime = 0;
                    if (RolePlayType == RolePlayType.People)
                    {
                        resetHideTime = Random.Range(2, 3);
                    }
                    else
                    {
                        resetHideTime = Random.Range(0f, 2f);
                    }
                }

                // Unlike MoveTargetPos, _path is left in place, so the old path is followed until
                // OnPathComplete swaps in the new one.
                _seeker.StartPath(transform.position, targetPos, OnPathComplete);
            }
        }

        private void OnPathComplete(Path p)
        {
            _path = null;
            // Resetting the index and _nextPoint makes Move load the first waypoint of the new
            // path.
            curPathPointIndex = 0;
            _nextPoint = Vector3.zero;
            _path = p;
        }

        private void FindNextEventPosition(bool isWarn = false)
        {
            if (_itemEvents.Count == 0)
            {
                // No target is left, so the role returns to Normal, which also hides the warning
                // icon.
                SetRolePlayState(RolePlayState.Normal);
                return;
            }

            if (isWarn)
            {
                // A warning pauses the seeker for WaitTime and shows the icon. Other events only
                // switch to Search.
                _waitCool = DataManager.Instance.WaitTime;
                SetRolePlayState(RolePlayState.Warning);
            }
            else
            {
                SetRolePlayState(RolePlayState.Search);
            }
            MoveTargetPos(_itemEvents[0].Position);
        }

        public void MoveTargetPos(Vector3 targetPos)
        {
            targetPos = AstarPath.active.GetNearest(targetPos).node.position;
            if (targetPos != Vector3.zero)
            {
                // Clears the old path so Move does not follow it while the new request is pending.
                _path = null;
                _seeker.StartPath(transform.position, targetPos, OnPathComplete);
            }
        }
        
        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            // The label tracks NamePoint on screen once the level has left the None state.
            if (levelController.GameState != LevelGameState.None && nameText)
            {
                CameraManager.Instance.UIFollowTransform(namePoint, nameText ,Vector2.zero);
            }
        }

        protected override void Move()
        {
            base.Move();
            if (_waitCool>0)
            {
                // Returning here skips steering and the MovePosition call, so the role stands
                // still for the whole wait.
                _waitCool -= Time.deltaTime;
                SetAnimState(AnimState.Idle);
                return;
            }
            if (RolePlayType != RolePlayType.People)
            {
                if (RolePlayState == RolePlayState.Warning && _warnSignRect.gameObject.activeSelf)
                {
                    // Keeps the warning icon 10 px right and 40 px above the role's screen
                    // position while warning.
                    Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(Camera.main, transform.position);
                    screenPos.x += 10;
                    screenPos.y += 40;
                    _warnSignRect.position = screenPos;
                    
                }
                // _searchTime starts at 0, so the first call only counts down and the next one
                // scans; after that, scans run about every 5 seconds.
                if (_searchTime >= 0)
                {
                    _searchTime -= Time.deltaTime;
                }
                else
                {
                    _searchTime = 5;
                    SearchAround();

                }

            }

            if (_path != null && curPathPointIndex != -1 && curPathPointIndex <= _path.vectorPath.Count)
            {
                //直接到达目标点
                if (_nextPoint == Vector3.zero || Vector3.Distance(_nextPoint, transform.position) < 1f)
                {
                    // Once within 1 unit of the waypoint, or when none is set, the next point is
                    // loaded. With 3 points, indices 0 to 2 are loaded and the index becomes 3.
                    // The last point is then still steered to, and reaching it makes the index 4,
                    // which ends following.
                    if (curPathPointIndex < _path.vectorPath.Count)
                    {
                        _nextPoint = _path.vectorPath[curPathPointIndex];
                    }

                    curPathPointIndex++;
                }else if (_nextPoint != Vector3.zero && Vector3.Distance(_nextPoint, transform.position) > 3f)
                {
                    // Straying more than 3 units from the waypoint forces a new plan. People call
                    // ResetWay, which also restarts the idle timer; seekers re-path to the current
                    // queue head. Between 1 and 3 units, steering simply continues.
                    if (RolePlayType == RolePlayType.People)
                    {
                        ResetWay();
                    }
                    else
                    {
                        FindNextEventPosition();
                    }
                   
                }

                // Turns on the flat plane toward the waypoint with a Lerp factor of deltaTime ×
                // 10. The angle is measured before the turn.
                float angle = 0f;
                Vector3 diff = _nextPoint - _transform.position;
                diff.y = 0;
                if (diff != Vector3.zero)
                {
                    Quaternion desireRot = Quaternion.LookRotation(diff);
                    Quaternion curRot = _transform.rotation;
                    angle = Quaternion.Angle(curRot, desireRot);
                    curRot = Quaternion.Lerp(curRot, desireRot, Time.deltaTime * 10f);
                    _transform.rotation = curRot;
                }

                // Forward motion is only set once the heading is within 20 degrees of the
                // waypoint.
                if (Mathf.Abs(angle) < 20f)
                {
                    moveDirection = _transform.forward * speed;
                }
                
                SetAnimState(AnimState.Walk);
            }
            else
            {
                // A seeker that finished its path drops the reached event and heads for the next
                // one. With an empty queue, FindNextEventPosition returns it to Normal.
                if (RolePlayType != RolePlayType.People && (RolePlayState == RolePlayState.Search || RolePlayState == RolePlayState.Warning))
                {
                    // No path while the next one is pending.
                    if (_path != null)
                    {
                        if (_itemEvents.Count>0)
                        {
                            _itemEvents.RemoveAt(0);
                        }
                        FindNextEventPosition();
                    }
                }
                else
                {
                    SetAnimState(AnimState.Idle);
                    // Idle roles, including seekers in Normal, wander again after resetHideTime.
                    hideTime += Time.deltaTime;
                    if (hideTime>resetHideTime)
                    {
                        ResetWay();
                    }
                }
            }
            
            // Applies moveDirection through the rigidbody so physics handles collisions.
            _rigidbody.MovePosition(_transform.position + moveDirection * Time.deltaTime);
        }
        
        public void GuideMove(Vector3 targetPos)
        {
            // Command to go to a point: a 1.5 s pause, the Warning state, then a path request.
            _waitCool = 1.5f;
            SetRolePlayState(RolePlayState.Warning);
            MoveTargetPos(targetPos);
        }

        protected override void SetRolePlayState(RolePlayState state)
        {
            // A caught role set back to Normal is hidden again when the player seeks, undoing the
            // reveal from GetCaught.
            if (RolePlayState == RolePlayState.Caught && state == RolePlayState.Normal)
            {
                if (levelController.PlayerIsSeeker)
                {
                    HideInPlayerCamera();
                }
            }
            base.SetRolePlayState(state);
            if (RolePlayType != RolePlayType.People)
            {
                if (state == RolePlayState.Warning)
                {
                    // Places the icon 40 px above the role's screen point; Move then adds a 10 px
                    // horizontal offset.
                    _warnSignRect.gameObject.SetActive(true);
                    Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(Camera.main, _transform.position);
                    screenPos.y += 40;
                    _warnSignRect.position = screenPos;
                }
                else
                {
                    _warnSignRect.gameObject.SetActive(false);                    
                }
            }
        }

        public override void SetSignRect(RectTransform warnRect, RectTransform seekerRect)
        {
            _warnSignRect = warnRect;
            // Only AI-driven non-People roles hand their transform to the SeekerSign on
            // seekerRect.
            if (seekerRect && roleBaseType == RoleBaseType.AI && RolePlayType != RolePlayType.People)
            {
                seekerRect.GetComponent<SeekerSign>().Init(_transform);
            }
        }
        
        public override bool GetCaught()
        {
            // When the base reports a catch, the role returns to the AI layer with its label
            // shown. The method itself always returns false.
            if (base.GetCaught())
            {
                HideInPlayerCamera(false);
            }
            return false;
        }

        private void HideInPlayerCamera(bool hide = true)
        {
            if (hide)
            {
                // Hide and show also toggle the name label, so it matches the layer.
                ChangeLayer(Layer.Hide);
                if (nameText)
                {
                    nameText.gameObject.SetActive(false);
                }
            }
            else
            {
                ChangeLayer(Layer.AI);
                if (nameText)
                {
                    nameText.gameObject.SetActive(true);
                }
            } 
        }
        
        private void SearchAround()
        {
            Transform target = levelController.GetTargetRoundPeopleByDis(_transform.position,DataManager.Instance.ObserveSenseDis);
            if (target)
            {
                // The target goes through ItemEvent as a Warn, so the sense range and queue rules
                // still apply.
                ItemEvent(new ItemEventStruct(randomId, ItemEventType.Warn, target.position));
            }
        }

        public override void Rescued()
        {
            base.Rescued();
            // Requests a new wander path right away without resetting the idle timer.
            ResetWay(false);
        }
    }
}
