/*
 * Builds and runs one hide-and-seek level from a LevelCfg. InitLevel turns the children of
 * "PeopleObjs" into one player and several AIs, randomly shows doors and pickups, applies wall,
 * floor and background materials and fog, and scans the A* grid one frame later. InitAllRoleType
 * must be called after a successful InitLevel, because it splits those roles into seekers and
 * hiders using the lists InitLevel built. Game events registered in OnEnable then move GameState
 * through Prepare, Playing and End and aim the camera. GetResult scores the finished round, and
 * Destroy unregisters the events and removes the level.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Pathfinding;
using UnityEngine;

namespace HideSeek
{
    public class LevelController : MonoBehaviour
    {
        /// <summary>
        /// Graphs from the child AstarPath; each is re-centred and rotated to match the level
        /// before scanning.
        /// </summary>
        private NavGraph[] _graphs;

        private LevelCfg _levelCfg;

        /// <summary>
        /// World positions of the "ScanPoints" children, taken after the level is rotated; used as
        /// a fallback when searching for a view-blocking wall.
        /// </summary>
        private List<Vector3> _scanPoints;

        // 搜寻中的角色
        private List<RoleController> seekers;

        /// <summary>
        /// On boss levels, the first AI child; it is kept out of aiControllers and always counted
        /// as a seeker.
        /// </summary>
        private AIContrller bossCtrl;
        /// <summary>
        /// Every AI except the boss, in child order; InitAllRoleType uses this order for names and
        /// seeker picks.
        /// </summary>
        private List<AIContrller> aiControllers;

        // 躲藏中的角色
        private List<RoleController> peopleCtlers;
        
        public int Id { get; private set; }

        public LevelGameState GameState { get; private set; }

        public bool PlayerIsSeeker { get; private set; }

        /// <summary>
        /// Includes the boss and the player when they seek, since both are added to seekers.
        /// </summary>
        public int SeekerNum
        {
            get { return seekers.Count; }
        }

        public PlayerContrller PlayerContrller { get; private set; }

        public bool IsBossLevel { get; private set; }

        public LevelDataResultEntity LevelDataResultEntity { get; private set; }

        private bool isInit;

        /// <summary>
        /// Empty inactive child that parents the victory effects; hiding it again in StartGame
        /// hides those effects as well.
        /// </summary>
        private GameObject winEfObj;
        
        private void Awake()
        {
            peopleCtlers = new List<RoleController>();

            winEfObj = new GameObject();
            winEfObj.transform.SetParent(transform);
            winEfObj.SetActive(false);
        }

        public void InitLevel(LevelCfg levelCfg)
        {
            LevelDataResultEntity = new LevelDataResultEntity();
            // The result entity is created and passed to DataManager before any config is read, so
            // the pickup methods below can always write to it.
            DataManager.Instance.InitLevelData(LevelDataResultEntity);

            _levelCfg = levelCfg;
            Id = _levelCfg.Id;

            // Set before InitLevel() because the role loop uses it to choose a boss.
            IsBossLevel = GameManager.Instance.LevelType == LevelType.Boss;
            // On failure the camera is not moved to the level, and any parts already built remain
            // as they are.
            if (!InitLevel())
            {
                Debug.LogError("关卡初始化失败");
                return;
            }

            // Calls CameraLookHere by name after 0.3 seconds.
            Invoke("CameraLookHere", 0.3f);
        }

        IEnumerator InitAStar(Vector3 rotateEuler)
        {
            // Waits one frame, so the scan runs after InitLevel() has finished rotating and
            // building the level in this frame.
            yield return null;
            var aStarGo = GetComponentInChildren<AstarPath>();

            _graphs = aStarGo.graphs;
            if (_graphs.Length > 0)
            {
                // Every graph is cast to GridGraph, centred on the level and given the same
                // rotation as the level transform.
                foreach (var gridGraph in _graphs)
                {
                    ((GridGraph)gridGraph).center = transform.position;
                    ((GridGraph)gridGraph).rotation = rotateEuler;

                }
            }

            // The rescan rebuilds walkable nodes for the new centre and rotation.
            aStarGo.Scan();
            // The player was assigned during InitLevel(), a frame earlier, so the pet can follow
            // it.
            GameManager.Instance.PetController.SetPlayer(PlayerContrller.transform);
        }

        void CameraLookHere()
        {
            CameraManager.Instance.SetTarget(transform, CameraViewType.Level);
        }

        /// <summary>
        /// Returns false, leaving the level half built, when PeopleObjs is missing or empty, or
        /// when no background config is found.
        /// </summary>
        private bool InitLevel()
        {
            // The first pass level and non-Normal level types keep rotation 0. Otherwise
            // Random.Range(0, 8) returns an integer from 0 to 7, so the yaw is one of eight
            // 45-degree steps, e.g. 3 gives 135.
            var rotateEuler = Vector3.zero;
            //第一关保持正方向
            if (!GameManager.Instance.IsFirstPassLevel() &&
                GameManager.Instance.LevelType == LevelType.Normal)
                rotateEuler.y = 45 * Random.Range(0, 8);
            transform.eulerAngles = rotateEuler;
            // The coroutine starts before the checks below, so the scan still runs a frame later
            // even if this method then returns false.
            StartCoroutine(InitAStar(rotateEuler));

            _scanPoints = new List<Vector3>();
            // 检查点
            var scanObjs = transform.Find("ScanPoints");
            if (scanObjs)
            {
                for (var i = 0; i < scanObjs.childCount; i++)
                {
                    _scanPoints.Add(scanObjs.GetChild(i).position);
                }
            }

            // 出逃躲藏者等等
            var peoObjs = transform.Find("PeopleObjs");
            // Returns before aiControllers and seekers are created, so later role methods need a
            // successful init.
            if (peoObjs == null || peoObjs.childCount == 0)
            {
                isInit = false;
                return isInit;
            }

            aiControllers = new List<AIContrller>();
            seekers = new List<RoleController>();
            // 找主角
            var playerTf = peoObjs.Find("Player");

            // -1 matches no index. When no child is named "Player", one random child index from 0
            // to childCount-1 becomes the player, so there is always exactly one.
            var randomPlayer = -1;
            if (playerTf == null)
            {
                // 确保一定有主角.
                randomPlayer = Random.Range(0, peoObjs.childCount);
            }

            var skinCount = PrefabsManager.Instance.PeopleSkinCfgs.Count;

            for (var i = 0; i < peoObjs.childCount; i++)
            {
                RoleController role;
                // When playerTf is null the first comparison is always false, and only
                // randomPlayer selects the player.
                if (playerTf == peoObjs.GetChild(i) || i == randomPlayer)
                {
                    PlayerContrller = peoObjs.GetChild(i).gameObject.AddComponent<PlayerContrller>();
                    GameManager.Instance.PlayerContrller = PlayerContrller;
                    PlayerContrller.gameObject.name = "Player";
                    role = PlayerContrller;
                    PlayerContrller.UpdateSkin(DataManager.Instance.PlayerData.SkinId);
                }
                else
                {
                    var ai = peoObjs.GetChild(i).gameObject.AddComponent<AIContrller>();
                    role = ai;
                    // Only the first non-player child becomes the boss; later AIs on a boss level
                    // go to aiControllers.
                    if (IsBossLevel && bossCtrl == null)
                    {
                        ai.Init(RolePlayType.Boos);
                        ai.gameObject.name = "Boss";
                        bossCtrl = ai;
                    }
                    else
                    {
                        // Children already named "Seeker" keep that name, because InitAllRoleType
                        // picks preset seekers by it.
                        if (ai.gameObject.name != "Seeker")
                        {
                            ai.gameObject.name = "AI" + i;
                        }

                        aiControllers.Add(ai);
                    }

                    // AIs and the boss get a random skin index from 0 to skinCount-1; the player
                    // uses its saved SkinId.
                    role.UpdateSkin(Random.Range(0, skinCount));
                }

                // Back-reference set on every role, player and AI alike.
                role.levelController = this;
            }

            // 门
            var doorObj = transform.Find("DoorObjs");
            if (doorObj)
            {
                // Only the door indices chosen by MarkTools.RandomCountNumber for DoorNum stay
                // active; every other door child is hidden.
                var doorRands = MarkTools.RandomCountNumber(doorObj.childCount, _levelCfg.DoorNum);
                for (var i = 0; i < doorObj.childCount; i++)
                {
                    doorObj.GetChild(i).gameObject.SetActive(doorRands.Contains(i));
                }
            }

            // 创建金币
            InitLevelItemObj(transform.Find("GoldObjs"), _levelCfg.GoldNum);
            // 创建金条
            InitLevelItemObj(transform.Find("GoldBrickObjs"), _levelCfg.GoldBrickNum);
            // 创建水珠
            if (GameManager.Instance.IsFirstPassLevel())
                InitLevelItemObj(transform.Find("WaterSpotObjs"), _levelCfg.WaterNum);
            else
                InitLevelItemObj(transform.Find("WaterSpotObjs"), Random.Range(1, 4));

            // A negative Order skips keys and special items entirely, and those item groups keep
            // their prefab state.
            if (_levelCfg.Order >= 0)
            {
                //创造钥匙
                var levelItemInfo = DataManager.Instance.GetLevelItemInfo();
                var keyNum = 0;
                var teleNum = 0;
                var accNum = 0;
                var invisibleNum = 0;
                var throughNum = 0;

                var keyOrderStr = DataManager.Instance.KeyLevelOrder;
                // The order string is read cyclically with one digit per level. For example, with
                // a 5-character string, Order 7 reads index 2, and a '1' there allows an item.
                var orderIndex = _levelCfg.Order % keyOrderStr.Length;
                var hasItem = int.Parse(keyOrderStr.Substring(orderIndex, 1));
                // A key is placed only if the level item info does not already contain Key and the
                // digit is 1.
                if (!levelItemInfo.Contains((int)ItemType.Key) && hasItem == 1)
                    keyNum = 1;

                // Debug builds ask for 10 keys, which enables every key slot when there are 10 or
                // fewer.
                if (GameManager.Instance.IsDebug)
                    keyNum = 10;
                InitLevelItemObj(transform.Find("KeyObjs"), keyNum);

                // 创造其他道具站位
                var specialItemOrderStr = DataManager.Instance.SpecialItemOrder;
                orderIndex = _levelCfg.Order % specialItemOrderStr.Length;
                hasItem = int.Parse(specialItemOrderStr.Substring(orderIndex, 1));
                if (hasItem == 1)
                {
                    // Accelerate, Invisible and Through are candidates only when absent from the
                    // level item info, while Teleport is always added, so the list is never empty.
                    // One entry is picked uniformly. For example, if Accelerate and Invisible are
                    // already present, the list is [Through, Teleport], each with a 50% chance.
                    var itemList = new List<ItemType>();
                    if (!levelItemInfo.Contains((int)ItemType.Accelerate))
                        itemList.Add(ItemType.Accelerate);
                    if (!levelItemInfo.Contains((int)ItemType.Invisible))
                        itemList.Add(ItemType.Invisible);
                    if (!levelItemInfo.Contains((int)ItemType.Through))
                        itemList.Add(ItemType.Through);
                    itemList.Add(ItemType.Teleport);


                    var randomIndex = Random.Range(0, itemList.Count);
                    switch (itemList[randomIndex])
                    {
                        case ItemType.Teleport:
                            teleNum = 1;
                            break;
                        case ItemType.Accelerate:
                            accNum = 1;
                            break;
                        case ItemType.Invisible:
                            invisibleNum = 1;
                            break;
                        case ItemType.Through:
                            throughNum = 1;
                            break;
                    }
                }

                // Debug overrides any pick and requests 10 of each special item.
                if (GameManager.Instance.IsDebug)
                {
                    teleNum = 10;
                    accNum = 10;
                    invisibleNum = 10;
                    throughNum = 10;
                }

                // A count of 0 hides every child of that group, so only the chosen special item
                // appears.
                InitLevelItemObj(transform.Find("TeleportObjs"), teleNum);
                InitLevelItemObj(transform.Find("AccObjs"), accNum);
                InitLevelItemObj(transform.Find("InvisibleObjs"), invisibleNum);
                InitLevelItemObj(transform.Find("ThroughObjs"), throughNum);
            }

            // 取场景资源
            var cfg = GameManager.Instance.GetRandomLevelBGCfg(IsBossLevel ? -1 : 0);
            // Failing here leaves roles, doors and items already set up, but no materials,
            // background or fog.
            if (cfg == null)
            {
                isInit = false;
                return isInit;
            }

            // Order 0 keeps the prefab's own wall, floor and door materials; only Order above 0
            // swaps them.
            if (_levelCfg.Order > 0)
            {
                #region 获取本关的墙和地面材质

                // 墙壁材质
                // 地面材质
                // 门材质
                Material wallM = null, floorM = null, doorM = null;
                // WallM must hold exactly three comma-separated names in wall, floor, door order.
                // An empty name, a failed load or a different count leaves that slot null, so it
                // falls back to a random material. For example, "a,,c" loads wall a and door c and
                // picks a random floor.
                if (cfg.WallM != null && cfg.WallM.Split(',').Length == 3)
                {
                    // 读取道具属性
                    var materialNames = cfg.WallM.Split(',');
                    if (materialNames[0] != "")
                    {
                        wallM = Resources.Load<Material>("HideSeek/Materials/build/wall/" + materialNames[0]);
                    }

                    if (materialNames[1] != "")
                    {
                        floorM = Resources.Load<Material>("HideSeek/Materials/build/floor/" + materialNames[1]);
                    }

                    if (materialNames[2] != "")
                    {
                        doorM = Resources.Load<Material>("HideSeek/Materials/build/door/" + materialNames[2]);
                    }
                }

                if (wallM == null)
                {
                    wallM = PrefabsManager.Instance.GetRandomMaterial(MaterialType.Wall);
                }

                if (floorM == null)
                {
                    floorM = PrefabsManager.Instance.GetRandomMaterial(MaterialType.Floor);
                }

                if (doorM == null)
                {
                    doorM = PrefabsManager.Instance.GetRandomMaterial(MaterialType.Door);
                }

                #endregion

                if (doorObj != null)
                {
                    var renders = doorObj.GetComponentsInChildren<MeshRenderer>();
                    foreach (var ren in renders)
                    {
                        ren.material = doorM;
                    }
                }

                var wallObjs = transform.Find("WallObjs");
                if (wallObjs != null)
                {
                    var renders = wallObjs.GetComponentsInChildren<MeshRenderer>();
                    // Slope walls, marked by a LevelSlope component, get a copy of the wall
                    // material with render queue 1900. This is below Unity's default geometry
                    // queue of 2000, so slopes draw before other opaque objects while plain walls
                    // keep the shared material.
                    var slopeM = Instantiate(wallM);
                    slopeM.renderQueue = 1900;
                    foreach (var ren in renders)
                    {
                        ren.material = wallM;
                        if (ren.GetComponent<LevelSlope>())
                        {
                            ren.material = slopeM;
                            // A second material on a slope renderer is also moved to queue 1900.
                            if (ren.materials.Length > 1)
                            {
                                ren.materials[1].renderQueue = 1900;
                            }
                        }
                    }
                }

                var floorObjs = transform.Find("FloorObjs");
                if (floorObjs != null)
                {
                    var renders = floorObjs.GetComponentsInChildren<MeshRenderer>();
                    foreach (var ren in renders)
                    {
                        ren.material = floorM;
                    }
                }
            }


            // One background material is shared by the foundation meshes and BgController.
            var bgMaterial = PrefabsManager.Instance.GetLevelBGMaterial(cfg.LevelM);
            // 创造背景地基
            var foundationTf = PrefabsManager.Instance.CreateLevelFoundation(_levelCfg.Foundation);
            // The foundation is optional. It is reset to local zero so it follows the level's
            // position and random rotation.
            if (foundationTf)
            {
                foundationTf.SetParent(transform);
                foundationTf.localPosition = Vector3.zero;
                foundationTf.localEulerAngles = Vector3.zero;
                var renders = foundationTf.GetComponentsInChildren<MeshRenderer>();
                foreach (var ren in renders)
                {
                    ren.material = bgMaterial;
                }
            }

            // 背景
            GameManager.Instance.BgController.Init(bgMaterial);

            // 雾
            Color fogColor;
            // The config stores only hex digits, so "#" is prepended; the parse result is not
            // checked.
            ColorUtility.TryParseHtmlString("#" + cfg.FogColor, out fogColor);
            RenderSettings.fogColor = fogColor;
            isInit = true;
            return isInit;
        }

        /// <summary>
        /// Shows a random subset of a group's children. A null group is ignored. num 0 hides all
        /// children, and a num at or above childCount enables all of them. Otherwise num random
        /// indices are enabled, e.g. 5 children with num 2 leaves 2 enabled and 3 hidden. Children
        /// with an ItemObj are set up through Init(), and the others are just activated.
        /// </summary>
        private void InitLevelItemObj(Transform itemObjs, int num)
        {
            if (itemObjs == null)
            {
                return;
            }

            var randomIndices = new int[0];
            var isInitAll = false;
            if (num != 0)
            {
                if (num < itemObjs.childCount)
                {
                    randomIndices = MarkTools.RandomCountNumber(itemObjs.childCount, num);
                }
                else
                {
                    isInitAll = true;
                }
            }

            for (var i = 0; i < itemObjs.childCount; i++)
            {
                if (isInitAll || randomIndices.Contains(i))
                {
                    var item = itemObjs.GetChild(i).GetComponent<ItemObj>();
                    if (item)
                    {
                        item.Init();
                    }
                    else
                    {
                        itemObjs.GetChild(i).gameObject.SetActive(true);
                    }
                }
                else
                {
                    itemObjs.GetChild(i).gameObject.SetActive(false);
                }
            }
        }


        /// <summary>
        /// Listeners are added on each enable and removed in OnDisable and Destroy, so a disabled
        /// level ignores game events.
        /// </summary>
        void OnEnable()
        {
            EventUtil.AddListener(GameEventType.Prepare, PrepareGame);
            EventUtil.AddListener(GameEventType.StartGame, StartGame);
            EventUtil.AddListener(GameEventType.EndGame, EndGame);
            EventUtil.AddListener(GameEventType.CaughtEvent, CaughtEvent);
            EventUtil.AddListener(GameEventType.RescuedEvent, RescuedEvent);
        }

        void OnDisable()
        {
            RemoveEvent();
        }

        /// <summary>
        /// Spends a seeker budget in this order: the boss (on boss levels), then the player if
        /// seeking, then AIs named "Seeker" in list order, then random picks among the AIs still
        /// Undefine. For example, on a boss level with seekerNum 2 and the player hiding, the boss
        /// uses 1, and the remaining 1 goes to the first "Seeker"-named AI or else to a random AI.
        /// Everyone not chosen becomes a hider.
        /// </summary>
        public void InitAllRoleType(bool isSeeker, int seekerNum = 1)
        {
            PlayerIsSeeker = isSeeker;
            seekers.Clear();
            // seekers is cleared and peopleCtlers replaced, so calling this again rebuilds both
            // lists from scratch.
            peopleCtlers = new List<RoleController>();
            if (IsBossLevel)
            {
                seekerNum--;
                seekers.Add(bossCtrl);
            }


            if (isSeeker)
            {
                PlayerContrller.Init(RolePlayType.Seeker);
                seekers.Add(PlayerContrller);
                seekerNum--;

                // 玩家扮演搜寻者时隐身道具没有什么用，隐身道具取消
                InitLevelItemObj(transform.Find("InvisibleObjs"), 0);
            }
            else
            {
                PlayerContrller.Init(RolePlayType.People);
                peopleCtlers.Add(PlayerContrller);
            }

            foreach (var ai in aiControllers)
            {
                if (seekerNum > 0 && ai.gameObject.name == "Seeker")
                {
                    seekers.Add(ai);
                    ai.Init(RolePlayType.Seeker);
                    seekerNum--;
                }
            }


            // seekerNum may already be zero here, meaning no random seekers are added. The random
            // picks are among the AIs still Undefine, so seekers picked earlier are skipped.
            var undefines = aiControllers.FindAll(ai => ai.RolePlayType == RolePlayType.Undefine);
            var rands = MarkTools.RandomCountNumber(undefines.Count, seekerNum);
            // Names are fetched for every AI and indexed by list position, so seekers are named as
            // well as hiders.
            var names = DataManager.Instance.GetNameArrayByNum(aiControllers.Count);
            for (var i = 0; i < aiControllers.Count; i++)
            {
                if (aiControllers[i].RolePlayType == RolePlayType.Undefine)
                {
                    // rands holds indices into undefines, not into aiControllers, so each AI is
                    // mapped back through IndexOf.
                    if (rands.Contains(undefines.IndexOf(aiControllers[i])))
                    {
                        seekers.Add(aiControllers[i]);
                        aiControllers[i].Init(RolePlayType.Seeker);
                    }
                    else
                    {
                        aiControllers[i].Init(RolePlayType.People);
                        peopleCtlers.Add(aiControllers[i]);
                    }
                }

                aiControllers[i].InitName(names[i]);
            }

            // Sign slots are indexed by position in seekers. Any player slot is skipped but still
            // uses up its index, so UIManager's sign arrays need at least seekers.Count entries.
            for (var i = 0; i < seekers.Count; i++)
            {
                if (seekers[i].RoleBaseType == RoleBaseType.AI)
                {
                    seekers[i].SetSignRect(UIManager.Instance.warnSigns[i], UIManager.Instance.SeekerSigns[i]);
                }
            }

            var peopleNum = peopleCtlers.Count;
            // The total counts every hider, including the player when hiding.
            LevelDataResultEntity.TotalNum = peopleNum;

            UIManager.Instance.SetPeopleTotalNum(peopleNum);
            
            // In guide stage 0, every AI hider is caught at once, leaving only the player running.
            if (GuideManager.GuideStage == 0)
            {
                // 引导关，只有玩家正常逃跑
                foreach (var people in peopleCtlers)
                {
                    if (people.RoleBaseType == RoleBaseType.AI)
                    {
                        people.GetCaught();
                    }
                }
            }
        }


        // 游戏控制相关
        private void PrepareGame(object obj)
        {
            // Prepare aims the camera at the player with a seeker or hider preparation view,
            // depending on the role.
            GameState = LevelGameState.Prepare;
            // 摄像头看角色
            CameraManager.Instance.SetTarget(PlayerContrller.transform,
                PlayerIsSeeker ? CameraViewType.Seeker : CameraViewType.PeoplePrepare);

            // UseAdItem runs in both Prepare and StartGame. Because it resets AdItem after use,
            // the second call only does something if an ad item was granted in between.
            UseAdItem();

            // The level key is "Order_Id"; this call pairs with the Start LevelEvent, while
            // GetResult sends the Win and Fail pairs.
            TDManager.TDLevel(_levelCfg.Order + "_" + _levelCfg.Id, 0, "");
            TDManager.LevelEvent(PlayerIsSeeker, SeekerNum, EnumTdLevelState.Start);
        }

        private void StartGame(object obj)
        {
            GameState = LevelGameState.Playing;
            CameraManager.Instance.SetTarget(PlayerContrller.transform, CameraViewType.People);
            winEfObj.SetActive(false);
            UseAdItem();
        }

        private void EndGame(object obj)
        {
            GameState = LevelGameState.End;
            CameraManager.Instance.SetTarget(PlayerContrller.transform, CameraViewType.Observe);
        }

        /// <summary>
        /// Accelerate, Invisible and Through are applied to the player and then cleared. None
        /// returns without change. Any other item type falls through and is cleared without any
        /// effect.
        /// </summary>
        void UseAdItem()
        {
            switch (DataManager.Instance.PlayerData.AdItem)
            {
                case ItemType.Accelerate:
                    PlayerContrller.UseAccItem();
                    break;
                case ItemType.Invisible:
                    PlayerContrller.UseInvisibleItem();
                    break;
                case ItemType.Through:
                    PlayerContrller.UseThroughItem();
                    break;
                case ItemType.None:
                    return;
            }

            DataManager.Instance.PlayerData.AdItem = ItemType.None;
        }

        /// <summary>
        /// Ends the game when every hider, the player included, is caught. An empty hider list also
        /// matches, since 0 equals 0.
        /// </summary>
        void CaughtEvent(object obj)
        {
            var caughtNum = GetCaughtNum();
            if (caughtNum == peopleCtlers.Count)
            {
                EventUtil.SendMessage(GameEventType.EndGame);
            }
        }

        /// <summary>
        /// 招募被抓的人
        /// </summary>
        /// <param name="caughtPoint"></param>
        public void RoleCallHelp(Vector3 caughtPoint)
        {
            AIContrller nearest = null;
            foreach (var aiController in aiControllers)
            {
                if (aiController.RolePlayType == RolePlayType.People && aiController.RolePlayState == RolePlayState.Normal)
                {
                    if (Vector3.Distance(aiController.transform.position, caughtPoint) <
                        DataManager.Instance.ObserveSenseDis)
                    {
                        nearest = aiController;
                        break;
                    }
                }
            }

            if (nearest != null)
            {
                nearest.MoveTargetPos(caughtPoint);
            }
        }

        /// <summary>
        /// Only rescues of AI roles add RescuedNum and Salvation gold. Any rescue while Playing
        /// refreshes the caught count shown in the UI.
        /// </summary>
        void RescuedEvent(object obj)
        {
            var roleController = obj as RoleController;
            if (roleController != null && roleController.RoleBaseType == RoleBaseType.AI)
            {
                LevelDataResultEntity.RescuedNum++;

                LevelDataResultEntity.RescuedGold += DataManager.Instance.Salvation;
                UIManager.Instance.UpdateGoldNum();
            }

            if (GameState == LevelGameState.Playing)
            {
                GetCaughtNum();
            }
        }

        /// <summary>
        /// Besides returning the count, this pushes it to the UI, so callers use it to refresh the
        /// display.
        /// </summary>
        private int GetCaughtNum()
        {
            var num = 0;
            foreach (var people in peopleCtlers)
            {
                if (people.RolePlayState == RolePlayState.Caught)
                {
                    num++;
                }
            }

            UIManager.Instance.SetCaughtPeopleNum(num, PlayerIsSeeker);

            return num;
        }


        /// <summary>
        /// The source position is the boss if any, else the first seeker. If the result is
        /// Vector3.zero and scan points exist, a random scan point is tried instead, so zero can
        /// still come back.
        /// </summary>
        public Vector3 GetFieldOfViewWall()
        {
            Vector3 pos = Vector3.zero;
            if (bossCtrl)
            {
                pos = RoleController.GetFieldOfViewWallBackPostion(bossCtrl.transform.position);
            }
            else if (seekers != null && seekers.Count > 0)
            {
                pos = RoleController.GetFieldOfViewWallBackPostion(seekers[0].transform.position);
            }

            if (pos == Vector3.zero && _scanPoints.Count > 0)
            {
                pos = GetRandomScanViewWall();
            }

            return pos;
        }

        /// <summary>
        /// 随机的视角阻挡物
        /// </summary>
        /// <returns></returns>
        private Vector3 GetRandomScanViewWall()
        {
            var i = Random.Range(0, _scanPoints.Count);
            return RoleController.GetFieldOfViewWallBackPostion(_scanPoints[i]);
        }


        /// <summary>
        /// Returns the first Normal hider, in list order, within dis (inclusive), or null if there
        /// is none.
        /// </summary>
        public Transform GetTargetRoundPeopleByDis(Vector3 targetPos, float dis)
        {
            foreach (var people in peopleCtlers)
            {
                if (people.RolePlayState == RolePlayState.Normal &&
                    Vector3.Distance(people.transform.position, targetPos) <= dis)
                {
                    return people.transform;
                }
            }

            return null;
        }

        public void GetGold(int num)
        {
            LevelDataResultEntity.CollectNum += num;
            UIManager.Instance.UpdateGoldNum();
        }

        public void GetKey(int num)
        {
            LevelDataResultEntity.Key += num;
            UIManager.Instance.UpdateKeyNum(true);
        }


        public void PlayerCaught()
        {
            // Being caught still adds the CaughtGold reward to the collected total.
            LevelDataResultEntity.CollectNum += DataManager.Instance.CaughtGold;
            UIManager.Instance.UpdateGoldNum();
        }

        public void AddItemUse(ItemType itemType)
        {
            LevelDataResultEntity.CurLevetItem.Add((int)itemType);
        }

        /// <summary>
        /// The boss is never returned, since it is not in aiControllers.
        /// </summary>
        public AIContrller GetAISeeker()
        {
            return aiControllers.FirstOrDefault(ai => ai.RolePlayType == RolePlayType.Seeker);
        }

        public Transform GetGuideObj(int stage, int stepId)
        {
            // GetComponentsInChildren skips inactive objects by default, so only active guide
            // objects can match.
            var components = transform.GetComponentsInChildren<GuideObj>();
            foreach (var comp in components)
            {
                if (comp.Stage == stage && comp.StepId == stepId)
                {
                    return comp.transform;
                }
            }

            return null;
        }

        public LevelDataResultEntity GetResult()
        {
            // SaveLevelData runs before the caught counts, name queues and win flag below are
            // filled in.
            DataManager.Instance.SaveLevelData(LevelDataResultEntity);

            var caughtNum = 0;
            foreach (var people in peopleCtlers)
            {
                if (people.RolePlayState == RolePlayState.Caught)
                {
                    caughtNum++;
                }

                // Caught and uncaught names are queued only when the player is the seeker.
                if (PlayerIsSeeker)
                {
                    if (people.RolePlayState == RolePlayState.Caught)
                    {
                        LevelDataResultEntity.CaughtNames.Enqueue(people.RoleName);
                    }
                    else
                    {
                        LevelDataResultEntity.UnCaughtNames.Enqueue(people.RoleName);
                    }
                }
            }

            LevelDataResultEntity.CaughtNum = caughtNum;
            LevelDataResultEntity.IsSeeker = PlayerIsSeeker;
            LevelDataResultEntity.IsWin = false;
            if (PlayerIsSeeker)
            {
                // A seeker wins by catching at least MinPeopleNum hiders. For example, with
                // MinPeopleNum 3 and 2 caught, the cause is NoEnough.
                if (LevelDataResultEntity.CaughtNum >= DataManager.Instance.MinPeopleNum)
                {
                    LevelDataResultEntity.IsWin = true;
                }
                else
                {
                    LevelDataResultEntity.LoseCause = EnumLoseCause.NoEnough;
                }
            }
            else
            {
                // A hider wins only if the player is still Normal at the end.
                if (PlayerContrller.RolePlayState == RolePlayState.Normal)
                {
                    LevelDataResultEntity.IsWin = true;
                }
                else
                {
                    LevelDataResultEntity.LoseCause = EnumLoseCause.GetCaught;
                }
            }

            PlayerContrller.PlayerGameAinm(LevelDataResultEntity.IsWin);
            // 胜利特效
            if (LevelDataResultEntity.IsWin)
            {
                var playerPos = PlayerContrller.transform.position;
                var cameraPos = CameraManager.Instance.transform.position;
                // The camera position is flattened to the player's height, so the one-second
                // DOLookAt turns the player horizontally.
                cameraPos.y = playerPos.y;
                PlayerContrller.transform.DOLookAt(cameraPos, 1.0f);

                winEfObj.SetActive(true);
                // Two victory effects are placed 2 units along world forward and back, under
                // winEfObj, so StartGame's deactivation hides them.
                PrefabsManager.Instance.CreateEffect(EffectType.Victory, playerPos + Vector3.forward * 2f, -1,
                    winEfObj.transform);
                PrefabsManager.Instance.CreateEffect(EffectType.Victory, playerPos + Vector3.back * 2f, -1, winEfObj.transform);
                
                TDManager.TDLevel(_levelCfg.Order + "_" + _levelCfg.Id, 1, "");
                TDManager.LevelEvent(PlayerIsSeeker, SeekerNum, EnumTdLevelState.Win);
            }else
            {
                TDManager.TDLevel(_levelCfg.Order + "_" + _levelCfg.Id, 2, LevelDataResultEntity.LoseCause.ToString());
                TDManager.LevelEvent(PlayerIsSeeker, SeekerNum, EnumTdLevelState.Fail);
            }
            return LevelDataResultEntity;
        }


        /// <summary>
        /// Inside this method, Destroy(gameObject, time) resolves to Object.Destroy. With a delay,
        /// the "A*" child is removed at once and the rest of the level later; without one,
        /// everything is destroyed immediately.
        /// </summary>
        public void Destroy(float time = 0)
        {
            RemoveEvent();
            if (time > 0)
            {
                Destroy(gameObject, time);
                var tf = transform.Find("A*");
                if (tf)
                {
                    DestroyImmediate(tf.gameObject);
                }
            }
            else
            {
                DestroyImmediate(gameObject);
            }
        }

        /// <summary>
        /// Called from both OnDisable and Destroy, so the same removals can run twice.
        /// </summary>
        private void RemoveEvent()
        {
            EventUtil.RemoveListener(GameEventType.Prepare, PrepareGame);
            EventUtil.RemoveListener(GameEventType.StartGame, StartGame);
            EventUtil.RemoveListener(GameEventType.EndGame, EndGame);
            EventUtil.RemoveListener(GameEventType.CaughtEvent, CaughtEvent);
            EventUtil.RemoveListener(GameEventType.RescuedEvent, RescuedEvent);
        }
    }
}
