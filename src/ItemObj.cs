/*
 * Defines the alert payload raised when roles touch items, and the behaviour of each pickup and
 * map item. ItemType selects what a trigger contact does. Gold, gold bricks, teleports, water
 * spots, cages and water pools react to any collider. Acceleration, key, pass-through and
 * invisibility pickups react only to the player controller, record the use with the level
 * controller and destroy themselves. Teleport points pair with a sibling under the same parent and
 * remember whom they just received, so arrivals are not bounced straight back. A cage holds a role
 * given through SetLockPeople and frees it when a People role in Normal state touches it.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace HideSeek
{
    public struct ItemEventStruct
    {
        public int Id;
        public ItemEventType EventType;
        public Vector3 Position;
        /// <summary>
        /// The constructor leaves EndTime at 0; any other value has to be set by whoever handles
        /// the event.
        /// </summary>
        public float EndTime;

        public ItemEventStruct(int id, ItemEventType eventType, Vector3 position)
        {
            Id = id;
            EventType = eventType;
            Position = position;
            EndTime = 0;
        }
    }

    public class ItemObj : MonoBehaviour
    {
        public ItemType ItemType;

        [Tooltip("传送点")]
        private ItemObj teleportPoint;
        /// <summary>
        /// Transforms delivered to this point that have not yet left its trigger; created only for
        /// Teleport items.
        /// </summary>
        private List<Transform> teleportPlayers;
        private ParticleSystem teleportEf;

        private Material _material;
        private AudioSource _audioSource;
        /// <summary>
        /// The role held by a cage, assigned from outside through SetLockPeople; SavePeople and
        /// StartGame both read it.
        /// </summary>
        private RoleController lockPeople;
        private int randomId;
        private void Start()
        {
            _audioSource = GetComponent<AudioSource>();
            randomId = Random.Range(0, 10000);
            if (ItemType == ItemType.Teleport)
            {
                teleportPlayers = new List<Transform>();

                // The partner is the first other ItemObj found under the same parent. With more
                // than two points under one parent, each links to the first other one found, so
                // the links need not run both ways.
                foreach (ItemObj target in transform.parent.GetComponentsInChildren<ItemObj>())
                {
                    if (target != this)
                    {
                        teleportPoint = target;
                        break;
                    }
                }
                if (!teleportPoint)
                {
                    print("没有传送对象，我匿了");
                    // A teleport point with no partner logs a message and deactivates itself.
                    this.gameObject.SetActive(false);
                }

                teleportEf = transform.Find("teleportEf").GetComponent<ParticleSystem>();
            }
            else if (ItemType == ItemType.Cage)
            {
                if (AudioManager.AllowPlay)
                {
                    _audioSource.Play();
                }
            }
            else if (ItemType == ItemType.WaterSpot)
            {
                // This child material's color later tints the footprints left by roles that walk
                // through the water spot.
                _material = GetComponentInChildren<Renderer>().material;
            }
        }

        void OnEnable()
        {
            // Registering in OnEnable and removing in OnDisable keeps the static hub from calling
            // an item that is disabled or destroyed.
            EventUtil.AddListener(GameEventType.Prepare, PrepareGameEvent);
            EventUtil.AddListener(GameEventType.StartGame, StartGame);
        }

        void OnDisable()
        {
            EventUtil.RemoveListener(GameEventType.Prepare, PrepareGameEvent);
            EventUtil.RemoveListener(GameEventType.StartGame, StartGame);
        }

        void PrepareGameEvent(object obj)
        {
        }

        void StartGame(object obj)
        {
            switch (ItemType)
            {
                case ItemType.Cage:
                    // At game start, a cage whose captive is the local player is destroyed
                    // immediately, so the player begins free; cages holding other roles stay.
                    if (lockPeople.RoleBaseType == RoleBaseType.Player)
                    {
                        DestroyImmediate(gameObject);
                    }
                    break;
            }
        }


        /// <summary>
        /// Acceleration and pass-through items get their matching effect parented to the item. Gold
        /// items start an endless spin on their EntityObj child.
        /// </summary>
        public void Init()
        {
            Transform trans = transform;
            if (ItemType == ItemType.Accelerate)
            {
                PrefabsManager.Instance.CreateEffect(EffectType.Acc, trans.position, -1, trans);
            }
            else if (ItemType == ItemType.Through)
            {
                PrefabsManager.Instance.CreateEffect(EffectType.Through, trans.position, -1, trans);
            }
            else if (ItemType == ItemType.Gold || ItemType == ItemType.GoldBrick)
            {
                Transform effectTrans = transform.Find("EntityObj");
                // Integer Random.Range yields a tilt of 20 to 59 degrees.
                float x = Random.Range(20, 60);
                if (ItemType == ItemType.Key)
                {
                    x = 30;
                }
                effectTrans.localRotation = Quaternion.Euler(new Vector3(x, 0, 0));
                // Rotating 359 or -359 degrees over 5 seconds in FastBeyond360 mode, looped with
                // linear easing, gives a steady spin in a randomly chosen direction.
                effectTrans.DOLocalRotate(new Vector3(x, Random.value > 0.5f ? 359 : -359, 0), 5, RotateMode.FastBeyond360)
                    .SetLoops(-1).SetEase(Ease.Linear); 
            }
        }

        protected void OnTriggerEnter(Collider other)
        {
            // These types respond to any collider. Teleport, water spot, cage and water pool
            // return here. Gold and GoldBrick only break, so a player controller collecting them
            // also reaches the item-use record below.
            switch (ItemType)
            {
                case ItemType.Gold:
                    Gold(other);
                    break;
                case ItemType.GoldBrick:
                    GoldBrick(other);
                    break;
                case ItemType.Teleport:
                    Teleport(other.transform);
                    return;
                case ItemType.WaterSpot:
                    WaterFootPrint(other.transform);
                    return;
                case ItemType.Cage:
                    SavePeople(other);
                    return;
                case ItemType.WaterPool:
                    EnterWaterPool(other, true);
                    return;
            }

            // Every type that reaches this point is consumed only by the player controller; other
            // colliders leave it in place.
            if (!other.GetComponent<PlayerContrller>())
            {
                return;
            }

            switch (ItemType)
            {
                case ItemType.Accelerate:
                    Accelerate(other);
                    break;
                case ItemType.Key:
                    Key(other);
                    break;
                case ItemType.Through:
                    Through(other);
                    break;
                case ItemType.Invisible:
                    Invisible(other);
                    break;
            }

            // Counts the item type as used before the pickup removes itself.
            GameManager.Instance.CurLevelCtrl.AddItemUse(ItemType);
            Destroy(gameObject);
        }

        void OnTriggerExit(Collider other)
        {
            switch (ItemType)
            {
                case ItemType.Teleport:
                    ExitTeleportPoint(other.transform);
                    break;
                case ItemType.WaterPool:
                    EnterWaterPool(other, false);
                    break;
            }
        }
        
        /// <summary>
        /// 加金币
        /// </summary>
        private void Gold(Collider other)
        {
            AudioManager.Instance.PlayItemAudio(this);
            PrefabsManager.Instance.CreateEffect(EffectType.GoldStar2, transform.position, 3);

            // Gold goes to the level only for the local player, but a People role of any kind
            // raises the alert.
            RoleController roleController = other.GetComponent<RoleController>();
            if (roleController)
            {
                if (roleController.RoleBaseType == RoleBaseType.Player)
                {
                    // Only the local role's pickup adds gold, but any People pickup raises an
                    // alert for the seekers.
                    GameManager.Instance.CurLevelCtrl.GetGold(DataManager.Instance.GoldCoin);  
                }

                if (roleController.RolePlayType == RolePlayType.People)
                {
                    // Coins and bricks both report ItemEventType.Gold; the item's id tells alerts
                    // apart.
                    EventUtil.SendMessage(GameEventType.ItemEvent, new ItemEventStruct(randomId, ItemEventType.Gold, transform.position));
                }
            }

            Destroy(gameObject);
        }

        /// <summary>
        /// 加金币
        /// </summary>
        private void GoldBrick(Collider other)
        {
            AudioManager.Instance.PlayItemAudio(this);
            PrefabsManager.Instance.CreateEffect(EffectType.GoldBrickRoll, transform.position, 3);

            RoleController roleController = other.GetComponent<RoleController>();
            if (roleController)
            {
                if (roleController.RoleBaseType == RoleBaseType.Player)
                {
                    // Same flow as a coin, but grants the brick amount from DataManager.
                    GameManager.Instance.CurLevelCtrl.GetGold(DataManager.Instance.GoldBrick);
                }
                if (roleController.RolePlayType == RolePlayType.People)
                {
                    EventUtil.SendMessage(GameEventType.ItemEvent, new ItemEventStruct(randomId, ItemEventType.Gold, transform.position));
                }
            }

            Destroy(gameObject);
        }

        /// <summary>
        /// 获得钥匙
        /// </summary>
        private void Key(Collider other)
        {
            AudioManager.Instance.PlayItemAudio(this);
            PrefabsManager.Instance.CreateEffect(EffectType.GoldStar2, transform.position, 3);
            if (other.GetComponent<PlayerContrller>())
            {
                GameManager.Instance.CurLevelCtrl.GetKey(1);
            }

            Destroy(gameObject);
        }

        /// <summary>
        /// 传送
        /// </summary>
        private void Teleport(Transform teleportTarget)
        {
            // The effect plays on every entry, including a role arriving here by teleport, but
            // only roles not just received are sent on.
            teleportEf.Play();
            // Trace: A calls B.ReceiveTeleport, which adds the role to B's list and moves it onto
            // B. B's own trigger then fires, finds the role in the list and does nothing. The role
            // must leave B's trigger before B can send it back.
            if (teleportPlayers.Contains(teleportTarget))
            {
                return;
            }

            teleportPoint.ReceiveTeleport(teleportTarget);
        }

        /// <summary>
        /// 接收传送
        /// </summary>
        private void ReceiveTeleport(Transform teleportTarget)
        {
            if (AudioManager.AllowPlay)
            {
                _audioSource.Play();
            }
            teleportPlayers.Add(teleportTarget);
            // The transform is moved directly rather than through physics.
            teleportTarget.position = transform.position;

            // AI roles re-plan their route from the new spot; for any other role the camera snaps
            // to follow instead of easing over.
            if (teleportTarget.GetComponent<AIContrller>())
            {
                teleportTarget.GetComponent<AIContrller>().ResetWay(false);
            }
            else
            {
                CameraManager.Instance.ImmediateLookAt();
            }
            
        }

        private void ExitTeleportPoint(Transform teleportTarget)
        {
            if (teleportPlayers.Contains(teleportTarget))
            {
                teleportPlayers.Remove(teleportTarget);
            }
        }

        /// <summary>
        /// 脚印
        /// </summary>
        /// <param name="targetTrans"></param>
        private void WaterFootPrint(Transform targetTrans)
        {
            // An existing footprint emitter on the role is retired with SetRelease(0), so its
            // prints fade out rather than vanish, before a fresh one is attached.
            if (targetTrans.GetComponentInChildren<FootPrint>())
            {
                targetTrans.GetComponentInChildren<FootPrint>().SetRelease(0);
            }

            // The new effect is parented to the role, so the trail follows it.
            GameObject effect = PrefabsManager.Instance.GetEffect(EffectType.FootPrint, targetTrans.position, -1, targetTrans);
            var footPrint = effect.GetComponent<FootPrint>();
            bool isPeople = false;
            RoleController controller = targetTrans.GetComponent<RoleController>();
            if(controller && controller.RolePlayType == RolePlayType.People)
            {
                isPeople = true;
            }
            // Prints take the water spot's color and last DataManager.FootPrintTime plus one
            // particle duration; isPeople decides whether they raise alerts.
            footPrint.SetRelease(_material.color, DataManager.Instance.FootPrintTime, isPeople);
        }
        /// <summary>
        /// 加速道具
        /// </summary>
        private void Accelerate(Collider other)
        {
            other.GetComponent<PlayerContrller>().UseAccItem();
            PrefabsManager.Instance.CreateEffect(EffectType.AccUseStar, transform.position, 2);
        }

        /// <summary>
        /// 穿越
        /// </summary>
        private void Through(Collider other)
        {
            other.GetComponent<PlayerContrller>().UseThroughItem();
            PrefabsManager.Instance.CreateEffect(EffectType.ThroughUseStar, transform.position, 2);
        }

        /// <summary>
        /// 隐匿
        /// </summary>
        private void Invisible(Collider other)
        {
            other.GetComponent<PlayerContrller>().UseInvisibleItem();
            PrefabsManager.Instance.CreateEffect(EffectType.InUseStar, transform.position, 2);
        }

        public void SetLockPeople(RoleController roleController)
        {
            lockPeople = roleController;
        }
        private void SavePeople(Collider other)
        {
            // While the player is the seeker, cages never open.
            if (GameManager.Instance.CurLevelCtrl.PlayerIsSeeker)
            { 
                return;
            }

            var roleController = other.GetComponent<RoleController>();
            // Only a People role in Normal state can free a captive.
            if(!roleController || roleController.RolePlayType != RolePlayType.People || roleController.RolePlayState != RolePlayState.Normal)
            {
                return;
            }
            // A cage with no captive disappears on the first valid touch.
            if (!lockPeople)
            {
                Destroy(gameObject);
                return;
            }
            // During the captive's rescue cooldown the touch is ignored and the cage stays. Since
            // this runs only on trigger entry, the rescuer has to leave and enter again to retry.
            if (lockPeople.RescuedCoolTime > 0)
            {
                return;
            }
            if (roleController.RoleBaseType == RoleBaseType.Player)
            {
                    PrefabsManager.Instance.CreateEffect(EffectType.GoldBrickRoll, transform.position, 3);
            }

            // The freed role is sent as the payload of RescuedEvent once Rescued has run.
            lockPeople.Rescued();
            EventUtil.SendMessage(GameEventType.RescuedEvent, lockPeople);
            AudioManager.Instance.PlayItemAudio(this);
            Destroy(gameObject);
        }

        private void EnterWaterPool(Collider other, bool isEnter)
        {
            RoleController controller = other.GetComponent<RoleController>();
            if (controller)
            {
                // Called with true on trigger entry and false on exit, so the role tracks whether
                // it is inside the pool.
                controller.EnterWaterPool(isEnter);
            }
        }
    }
}
