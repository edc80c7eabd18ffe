/*
 * Assembles in code the scene and the assets the game would otherwise load. Build first registers
 * blank materials, effect and part prefabs and one level layout with EngineHost under
 * Resources-style paths. It then creates each manager root inactive and wires its references by
 * hand. Any serialized reference of a game component that is still empty then gets a placeholder
 * through reflection: a blank sprite, material or clip, or a child object carrying the needed
 * component, which is filled the same way. Registration comes first so those paths resolve when
 * anything loads them, and the roots are activated only after every one is filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Pathfinding;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace HideSeek.Example
{
    /// <summary>
    /// Does the engine host's part of loading the game scene: the managers' objects, blank
    /// placeholder assets, the prefabs and the level layout, as the Unity scene and its Resources
    /// folder would provide them. Roots are built inactive and activated at the end, so every
    /// reference is set before Awake, as when Unity loads a scene.
    /// </summary>
    public static class SceneBuilder
    {
        public static void Build()
        {
            EventUtil.Clear();
            // The skin configs are read once and used twice: for a material per skin here and for
            // a sprite per skin in the people atlas.
            var skinCfgs = DataManager.LoadCfgs<PeopleSkinCfg>("PeopleSkinCfg");
            RegisterMaterials(skinCfgs);
            RegisterPrefabs();
            RegisterLevel();

            var roots = new List<GameObject>();

            // Root leaves each object inactive, so components added from here on do not wake
            // before the final loop.
            var dataManager = Root("DataManager", roots).AddComponent<DataManager>();
            dataManager.PetCfgData = CreatePetCfgData();

            var prefabsManager = Root("PrefabsManager", roots).AddComponent<PrefabsManager>();
            prefabsManager.throughHaloPfb = Prefab("ThroughHalo");
            prefabsManager.scanPfb = CreateScanPrefab();
            prefabsManager.caughtItemUIPfb = CreateLabelPrefab("CaughtItem", typeof(Image));
            // The callback lets one builder wire the price fields, which RoleBuyItem and
            // PetBuyItem name differently.
            prefabsManager.roleItemUIPfb = CreateShopItemPrefab<RoleBuyItem>("RoleItem", (item, priceObj, priceLab) =>
            {
                item.priceObj = priceObj;
                item.priceLab = priceLab;
            });
            prefabsManager.peopleHideMaterial = NewMaterial("PeopleHide");
            prefabsManager.peopleAtlas = new SpriteAtlas();
            // One blank sprite per skin config, each named after that config's Name, goes into the
            // atlas.
            EngineHost.PackAtlas(prefabsManager.peopleAtlas, skinCfgs.Select(cfg => NewSprite(cfg.Name)).ToArray());

            Root("AudioManager", roots).AddComponent<AudioManager>();
            Root("AdManager", roots).AddComponent<AdManager>();
            var gameManager = Root("GameManager", roots).AddComponent<GameManager>();
            BuildUI(Root("UIManager", roots, true));

            var cameraObj = Root("Main Camera", roots);
            cameraObj.AddComponent<Camera>();
            cameraObj.AddComponent<CameraManager>();
            cameraObj.transform.position = new Vector3(30, 45, 0);

            Root("GuideManager", roots).AddComponent<GuideManager>();

            var petObj = Root("Pet", roots);
            petObj.AddComponent<AIPath>().maxSpeed = 10;
            gameManager.PetController = petObj.AddComponent<PetController>();

            var bgObj = Root("LevelBG", roots);
            var bgController = bgObj.AddComponent<LevelBGController>();
            bgController.InitPoint = new List<Transform>();
            // Three start points 80 units apart on x, at 0, 80 and 160, each with a ground object
            // one unit below it.
            for (var i = 0; i < 3; i++)
            {
                bgController.InitPoint.Add(Child(bgObj.transform, "InitPoint" + i, new Vector3(80 * i, 0, 0)).transform);
                Child(bgObj.transform, "Ground" + i, new Vector3(80 * i, -1, 0)).AddComponent<MeshRenderer>();
            }
            gameManager.BgController = bgController;

            // Filling runs after all the hand wiring, and a field that already holds a live Unity
            // object is left as it is, so only what was not set above gets a placeholder.
            foreach (var root in roots)
            {
                FillEmptyReferences(root);
            }

            // Activation is a separate pass after every fill, so no component wakes while a
            // reference in another root is still empty.
            foreach (var root in roots)
            {
                root.SetActive(true);
            }
        }

        #region UI

        private static void BuildUI(GameObject canvas)
        {
            var ui = canvas.AddComponent<UIManager>();
            var tf = canvas.transform;
            ui.nameTextPfb = CreateLabelPrefab("NameText");

            ui.startPanel = Ui(tf, "StartPanel");
            Label(ui.startPanel.transform, "Title", "躲猫猫: HideBtn / SeekBtn");
            ui.topPanel = Ui(tf, "TopPanel");
            ui.goldLab = Label(ui.topPanel.transform, "GoldLab", "0");
            ui.timeLab = Label(ui.topPanel.transform, "TimeLab", "");
            ui.caughtNumLab = Label(ui.topPanel.transform, "CaughtNumLab", "");
            ui.countDownLab = Label(tf, "CountDownLab", "");
            // The countdown label and the disable mask start hidden; the top panel, the joystick
            // and the seeker signs stay active.
            ui.countDownLab.gameObject.SetActive(false);
            ui.disableMask = Ui(tf, "DisableMask");
            ui.disableMask.SetActive(false);

            ui.variableJoystick = Ui(tf, "Joystick").AddComponent<FloatingJoystick>();

            ui.warnSigns = new List<RectTransform>();
            ui.SeekerSigns = new List<RectTransform>();
            // Index i of warnSigns and of SeekerSigns both refer to sign i, three of each; a warn
            // sign carries its Image itself, while a seeker sign carries one on an Arrow child.
            for (var i = 0; i < 3; i++)
            {
                var warnSign = Ui(tf, "WarnSign" + i);
                warnSign.AddComponent<Image>();
                warnSign.SetActive(false);
                ui.warnSigns.Add(warnSign.GetComponent<RectTransform>());

                var seekerSign = Ui(tf, "SeekerSign" + i);
                Ui(seekerSign.transform, "Arrow").AddComponent<Image>();
                seekerSign.AddComponent<SeekerSign>();
                seekerSign.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 100);
                ui.SeekerSigns.Add(seekerSign.GetComponent<RectTransform>());
            }

            ui.resultPanel = BuildResultPanel(tf);

            ui.tipsPanel = Panel<TipsPanel>(tf, "TipsPanel");
            ui.tipsPanel.MsgText = Label(ui.tipsPanel.transform, "MsgText", "");

            ui.topKeyPanel = Panel<TopKeyPanel>(tf, "TopKeyPanel");
            ui.topKeyPanel.keyImages = new List<Image>();
            for (var i = 0; i < 3; i++)
            {
                ui.topKeyPanel.keyImages.Add(Ui(ui.topKeyPanel.transform, "Key" + i).AddComponent<Image>());
            }

            ui.skinAwardPanel = Panel<SkinAwardPanel>(tf, "SkinAwardPanel");

            var roleListPanel = Panel<RoleListPanel>(tf, "RoleListPanel");
            roleListPanel.gameObject.AddComponent<CanvasGroup>();
            roleListPanel.itemGroup = Ui(roleListPanel.transform, "ItemGroup").GetComponent<RectTransform>();
            roleListPanel.itemGroup.gameObject.AddComponent<GridLayoutGroup>().cellSize = new Vector2(300, 300);

            var petListPanel = Panel<PetListPanel>(tf, "PetListPanel");
            petListPanel.itemGroup = Ui(petListPanel.transform, "ItemGroup").GetComponent<RectTransform>();
            petListPanel.petItemUIPfb = CreateShopItemPrefab<PetBuyItem>("PetItem", (item, priceObj, priceLab) =>
            {
                item.PriceObj = priceObj;
                item.PriceLab = priceLab;
            });

            var settingPanel = Panel<SettingPanel>(tf, "SettingPanel");
            // The settings panel gets the joystick created above rather than a placeholder.
            settingPanel.JoystickTrans = ui.variableJoystick.transform;
        }

        private static ResultPanel BuildResultPanel(Transform parent)
        {
            var resultPanel = Panel<ResultPanel>(parent, "ResultPanel");
            resultPanel.gameObject.AddComponent<Set1000>();
            var tf = resultPanel.transform;
            resultPanel.winColor = Color.yellow;
            resultPanel.loseColor = Color.gray;
            resultPanel.caughtGroup = Ui(tf, "CaughtGroup").AddComponent<GridLayoutGroup>();

            resultPanel.losePanel = Panel<LosePanel>(tf, "LosePanel");
            resultPanel.losePanel.loseLab = Label(resultPanel.losePanel.transform, "LoseLab", "");

            var winPanel = resultPanel.winPanel = Panel<WinPanel>(tf, "WinPanel");
            winPanel.peoplePanel = Ui(winPanel.transform, "PeoplePanel");
            winPanel.rescuedNumLab = Label(winPanel.peoplePanel.transform, "RescuedNumLab", "");
            winPanel.rescuedGoldLab = Label(winPanel.peoplePanel.transform, "RescuedGoldLab", "");
            winPanel.collectNumLab = Label(winPanel.peoplePanel.transform, "CollectNumLab", "");
            winPanel.doubleLab = Label(winPanel.peoplePanel.transform, "DoubleLab", "");

            var turntabelPanel = resultPanel.TurntabelPanel = Panel<TurntabelPanel>(tf, "TurntabelPanel");
            // The gold counter is a CountingNumber on the GoldNum label's own object, so it sits
            // beside that Text.
            turntabelPanel.GoldNumNumber = Label(turntabelPanel.transform, "GoldNum", "").gameObject.AddComponent<CountingNumber>();
            turntabelPanel.TurnAwardItemPfb = CreateLabelPrefab("TurnAwardItem");
            // TurnAwardItem is added after CreateLabelPrefab has made the "Text" child, so
            // awardLab can be pointed at it; the true flag finds that child even if it is
            // inactive.
            var turnAwardItem = turntabelPanel.TurnAwardItemPfb.AddComponent<TurnAwardItem>();
            turnAwardItem.awardLab = turntabelPanel.TurnAwardItemPfb.GetComponentInChildren<Text>(true);
            return resultPanel;
        }

        /// <summary>
        /// A hidden panel of type T under parent.
        /// </summary>
        private static T Panel<T>(Transform parent, string name) where T : Component
        {
            // The object is deactivated before T is added, so T's Awake waits until this panel is
            // first shown, not just until its root is activated.
            var panel = Ui(parent, name);
            panel.SetActive(false);
            return panel.AddComponent<T>();
        }

        private static GameObject Ui(Transform parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            // Passing false keeps the local position, rotation and scale instead of preserving the
            // world ones.
            go.transform.SetParent(parent, false);
            return go;
        }

        private static Text Label(Transform parent, string name, string text)
        {
            var label = Ui(parent, name).AddComponent<Text>();
            label.text = text;
            return label;
        }

        private static GameObject CreateLabelPrefab(string name, params Type[] components)
        {
            // Any extra components go on the prefab object itself, before its single "Text" child
            // is made.
            var prefab = Prefab(name, true);
            foreach (var component in components)
            {
                prefab.AddComponent(component);
            }

            Label(prefab.transform, "Text", "");
            return prefab;
        }

        /// <summary>
        /// A shop entry whose price label lies under its price object, so hiding the one hides the
        /// other.
        /// </summary>
        private static GameObject CreateShopItemPrefab<T>(string name, Action<T, GameObject, Text> setPrice) where T : Component
        {
            // Build's fill pass visits only the roots, so this prefab's own empty references are
            // filled here, after the price fields have been set.
            var prefab = Prefab(name, true);
            var priceObj = Ui(prefab.transform, "PriceObj");
            setPrice(prefab.AddComponent<T>(), priceObj, Label(priceObj.transform, "PriceLab", ""));
            FillEmptyReferences(prefab);
            return prefab;
        }

        #endregion

        #region Assets and prefabs

        private static void RegisterMaterials(List<PeopleSkinCfg> skinCfgs)
        {
            foreach (var bgCfg in DataManager.LoadCfgs<LevelBGCfg>("LevelBGCfg"))
            {
                // WallM must list at least three comma-separated names, in the order wall, floor,
                // door; LevelM names the background material.
                var names = bgCfg.WallM.Split(',');
                RegisterMaterial("HideSeek/Materials/build/wall/", names[0]);
                RegisterMaterial("HideSeek/Materials/build/floor/", names[1]);
                RegisterMaterial("HideSeek/Materials/build/door/", names[2]);
                RegisterMaterial("HideSeek/Materials/bg/", bgCfg.LevelM);
            }

            foreach (var skinCfg in skinCfgs)
            {
                RegisterMaterial("HideSeek/Materials/people/", skinCfg.Name);
            }
        }

        private static void RegisterMaterial(string folder, string name)
        {
            // A config cell left blank registers no material for that folder.
            if (name != "")
            {
                EngineHost.RegisterAsset(folder + name, NewMaterial(name));
            }
        }

        private static void RegisterPrefabs()
        {
            // Each EffectType value gets its own prefab with a ParticleSystem, registered under
            // "HideSeek/Effects/" followed by the value's name.
            foreach (EffectType effectType in Enum.GetValues(typeof(EffectType)))
            {
                var effect = Prefab(effectType.ToString());
                effect.AddComponent<ParticleSystem>();
                EngineHost.RegisterAsset("HideSeek/Effects/" + effectType, effect);
            }

            // Loaded by the same path form the loop above used, so this expects an effect named
            // Cage among the EffectType values and adds its parts to that registered prefab.
            var cage = Resources.Load<GameObject>("HideSeek/Effects/Cage");
            cage.AddComponent<AudioSource>();
            cage.AddComponent<ItemObj>().ItemType = ItemType.Cage;
            // A 3 by 3 by 3 trigger whose bottom face sits at the cage's origin.
            Trigger(cage, new Vector3(3, 3, 3));

            var footPrint = Resources.Load<GameObject>("HideSeek/Effects/FootPrint");
            footPrint.AddComponent<MeshRenderer>().sharedMaterial = NewMaterial("FootPrint");
            footPrint.AddComponent<AudioSource>();
            footPrint.AddComponent<FootPrint>();
            // Filled here because registered prefabs are not under any root, so Build's fill pass
            // never reaches them.
            FillEmptyReferences(footPrint);

            var hat = Prefab("Hat");
            hat.AddComponent<MeshRenderer>();
            EngineHost.RegisterAsset("HideSeek/Parts/Hat", hat);

            var foundation = Prefab("Foundation1");
            // The base sits two units below the foundation's origin.
            Child(foundation.transform, "Base", new Vector3(0, -2, 0)).AddComponent<MeshRenderer>();
            EngineHost.RegisterAsset("HideSeek/Foundations/Foundation1", foundation);
        }

        private static GameObject CreateScanPrefab()
        {
            var scan = Prefab("Scan");
            scan.AddComponent<MeshRenderer>();
            scan.AddComponent<FieldOfView>();
            scan.AddComponent<Scan>().angle = 45;
            FillEmptyReferences(scan);
            return scan;
        }

        private static PetCfgData CreatePetCfgData()
        {
            // Both pet configs share one model prefab with an Animator and a Mesh child, and they
            // differ only in id, material, sprite and price.
            var petCfgData = ScriptableObject.CreateInstance<PetCfgData>();
            var petPfb = Prefab("PetModel");
            petPfb.AddComponent<Animator>();
            Child(petPfb.transform, "Mesh", Vector3.zero).AddComponent<MeshRenderer>();
            petCfgData.PetCfgs.Add(new PetCfg { Id = 1, PetPfb = petPfb, Material = NewMaterial("Dog"), Sprite = NewSprite("Dog"), Price = 200 });
            petCfgData.PetCfgs.Add(new PetCfg { Id = 2, PetPfb = petPfb, Material = NewMaterial("Cat"), Sprite = NewSprite("Cat"), Price = -1 });
            return petCfgData;
        }

        private static Material NewMaterial(string name)
        {
            // The name is what tells one blank material from another, since
            // Shader.Find("Standard") gives them all the same shader.
            return new Material(Shader.Find("Standard")) { name = name };
        }

        private static Sprite NewSprite(string name)
        {
            // The sprite covers the whole 1 by 1 texture, with its pivot at the bottom-left
            // corner.
            var sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            sprite.name = name;
            return sprite;
        }

        #endregion

        #region Level layout

        /// <summary>
        /// One 60 x 60 level, registered under every LevelCfg.Name. The README lists its positions.
        /// </summary>
        private static void RegisterLevel()
        {
            var level = Prefab("Level");
            var tf = level.transform;
            level.AddComponent<LevelController>();

            var floor = Child(tf, "FloorObjs", Vector3.zero);
            // The floor box is 60 by 1 by 60 and centred half a unit down, so its top face lies at
            // y 0 and it spans x and z from -30 to 30.
            Box(Child(floor.transform, "Floor", new Vector3(0, -0.5f, 0)), new Vector3(60, 1, 60), Layer.Floor);

            var walls = Child(tf, "WallObjs", Vector3.zero).transform;
            // The outer walls stand on the floor's edges at ±30 and are 61 long so they overlap at
            // the corners; e.g. the north wall spans x -30.5 to 30.5.
            Wall(walls, "NorthWall", new Vector3(0, 0, 30), new Vector3(61, 3, 1));
            Wall(walls, "SouthWall", new Vector3(0, 0, -30), new Vector3(61, 3, 1));
            Wall(walls, "EastWall", new Vector3(30, 0, 0), new Vector3(1, 3, 61));
            Wall(walls, "WestWall", new Vector3(-30, 0, 0), new Vector3(1, 3, 61));
            Wall(walls, "Wall1", new Vector3(-10, 0, 5), new Vector3(12, 3, 1));
            Wall(walls, "Wall2", new Vector3(10, 0, -5), new Vector3(12, 3, 1));
            Wall(walls, "Wall3", new Vector3(0, 0, 18), new Vector3(1, 3, 10));
            // Slope and Board are built like any wall and then changed: the slope gains a
            // LevelSlope and two named materials, and the board's layer is switched from Wall to
            // WallBoard after Box has set it.
            var slope = Wall(walls, "Slope", new Vector3(18, 0, 18), new Vector3(6, 3, 1));
            slope.AddComponent<LevelSlope>();
            slope.GetComponent<MeshRenderer>().sharedMaterials = new[] { NewMaterial("Slope"), NewMaterial("SlopeSide") };
            Wall(walls, "Board", new Vector3(-18, 0, -18), new Vector3(1, 3, 8)).layer = (int)Layer.WallBoard;

            var doors = Child(tf, "DoorObjs", Vector3.zero).transform;
            foreach (var doorPos in new[] { new Vector3(-20, 0, 5), new Vector3(20, 0, -5) })
            {
                // Each door is a 4 by 3 by 0.5 wall on the Wall layer, with a HingeJoint beside
                // its DoorController.
                var door = Wall(doors, "Door", doorPos, new Vector3(4, 3, 0.5f));
                door.AddComponent<HingeJoint>();
                door.AddComponent<DoorController>();
            }

            var scanPoints = Child(tf, "ScanPoints", Vector3.zero).transform;
            // Four empty scan points: the centre, and three of the four corners of a 30 by 30
            // square around it.
            foreach (var point in new[] { Vector3.zero, new Vector3(-15, 0, 15), new Vector3(15, 0, -15), new Vector3(15, 0, 15) })
            {
                Child(scanPoints, "ScanPoint", point);
            }

            var people = Child(tf, "PeopleObjs", Vector3.zero).transform;
            // The player starts 12 units toward the south wall, and each AI starts elsewhere; Role
            // gives every one of them the same set of children.
            Role(people, "Player", new Vector3(0, 0, -12));
            Role(people, "AI1", new Vector3(12, 0, 12));
            Role(people, "AI2", new Vector3(-12, 0, 12));
            Role(people, "AI3", new Vector3(-12, 0, -24));

            // Each group object holds one item per position, all of the same type; a group name
            // and its item type can differ, e.g. AccObjs holds Accelerate items.
            Items(tf, "GoldObjs", ItemType.Gold, new Vector3(0, 0, -8), new Vector3(0, 0, -4), new Vector3(-6, 0, -12),
                new Vector3(6, 0, -12), new Vector3(-20, 0, 20), new Vector3(20, 0, 20));
            Items(tf, "GoldBrickObjs", ItemType.GoldBrick, new Vector3(-24, 0, -24), new Vector3(24, 0, 24));
            Items(tf, "WaterSpotObjs", ItemType.WaterSpot, new Vector3(8, 0, 0), new Vector3(-8, 0, -20), new Vector3(20, 0, 0));
            Items(tf, "KeyObjs", ItemType.Key, new Vector3(0, 0, -20), new Vector3(-24, 0, 0));
            Items(tf, "AccObjs", ItemType.Accelerate, new Vector3(-4, 0, -12));
            Items(tf, "InvisibleObjs", ItemType.Invisible, new Vector3(4, 0, -12));
            Items(tf, "ThroughObjs", ItemType.Through, new Vector3(0, 0, -16));
            // Items is given the TeleportObjs child as its parent, so both teleports sit under
            // TeleportObjs/TeleportPair, at x -24 and x 24.
            Items(Child(tf, "TeleportObjs", Vector3.zero).transform, "TeleportPair", ItemType.Teleport, new Vector3(-24, 0, -10),
                new Vector3(24, 0, 10));
            var waterPool = Child(tf, "WaterPool", new Vector3(-20, 0, -8));
            waterPool.AddComponent<ItemObj>().ItemType = ItemType.WaterPool;
            // The pool's trigger is 6 by 1 by 6, wider and flatter than an item's 1.5 by 2 by 1.5.
            Trigger(waterPool, new Vector3(6, 1, 6));

            var guideObjs = Child(tf, "GuideObjs", Vector3.zero).transform;
            for (var stepId = 0; stepId < 2; stepId++)
            {
                // Guide step 0 stands at (20, 0, 24) and step 1 stands at (4, 0, 24).
                Child(guideObjs, "Guide" + stepId, new Vector3(stepId == 0 ? 20 : 4, 0, 24)).AddComponent<GuideObj>().StepId = stepId;
            }

            foreach (var bushPos in new[] { new Vector3(-10, 1, 8), new Vector3(10, 1, -8) })
            {
                // Bushes stand one unit up, and each has a renderer that Show reports as shown or
                // hidden.
                var bush = Child(tf, "Bush", bushPos);
                bush.AddComponent<MeshRenderer>();
                bush.AddComponent<Hideable>();
            }

            var aStar = Child(tf, "A*", Vector3.zero).AddComponent<AstarPath>();
            // A grid of 60 by 60 nodes of 1 unit each, matching the floor's 60 by 60 size.
            aStar.graphs = new NavGraph[] { new GridGraph { width = 60, depth = 60, nodeSize = 1 } };

            // The layout is filled before it is registered, so every level name gets the filled
            // layout; the loop registers this one object under each name rather than copies of it.
            FillEmptyReferences(level);
            foreach (var levelCfg in DataManager.LoadCfgs<LevelCfg>("LevelCfg"))
            {
                EngineHost.RegisterAsset("HideSeek/Levels/" + levelCfg.Name, level);
            }
        }

        private static void Role(Transform parent, string name, Vector3 position)
        {
            var role = Child(parent, name, position);
            role.AddComponent<Animator>();
            role.AddComponent<AudioSource>();
            var body = Child(role.transform, "Body", Vector3.zero);
            body.AddComponent<SkinnedMeshRenderer>().sharedMaterial = NewMaterial("Body");
            foreach (var particle in new[] { "Dust", "WaterDust", "Smoke" })
            {
                Child(role.transform, particle, Vector3.zero).AddComponent<ParticleSystem>();
            }

            Child(role.transform, "NamePoint", new Vector3(0, 3.5f, 0));
            // SkinController is added after Head exists, so HeadTrans is set by hand and is not
            // replaced by a placeholder when the level is filled.
            var skin = role.AddComponent<SkinController>();
            skin.HeadTrans = Child(body.transform, "Head", new Vector3(0, 2.6f, 0)).transform;
        }

        /// <summary>
        /// A group of items, each with a trigger, a renderer, the children its type looks up and an
        /// audio source.
        /// </summary>
        private static void Items(Transform parent, string groupName, ItemType itemType, params Vector3[] positions)
        {
            var group = Child(parent, groupName, Vector3.zero).transform;
            foreach (var position in positions)
            {
                // Each item is named after its type, e.g. Gold; its trigger is on the item itself,
                // and its mesh is on EntityObj one unit up, with a material of the same name.
                var item = Child(group, itemType.ToString(), position);
                item.AddComponent<AudioSource>();
                item.AddComponent<ItemObj>().ItemType = itemType;
                Trigger(item, new Vector3(1.5f, 2, 1.5f));
                Child(item.transform, "EntityObj", new Vector3(0, 1, 0)).AddComponent<MeshRenderer>().sharedMaterial = NewMaterial(itemType.ToString());
                if (itemType == ItemType.Teleport)
                {
                    Child(item.transform, "teleportEf", Vector3.zero).AddComponent<ParticleSystem>();
                }
            }
        }

        private static GameObject Wall(Transform parent, string name, Vector3 position, Vector3 size)
        {
            // Raising the centre by half the height puts the wall's base on the given position,
            // e.g. a height-3 wall at y 0 gets its centre at y 1.5.
            var wall = Child(parent, name, position + new Vector3(0, size.y / 2, 0));
            Box(wall, size, Layer.Wall);
            return wall;
        }

        private static void Box(GameObject go, Vector3 size, Layer layer)
        {
            // The layer is set here, so a caller that wants another layer, as the Board does, must
            // change it afterwards.
            go.layer = (int)layer;
            go.AddComponent<BoxCollider>().size = size;
            go.AddComponent<MeshRenderer>();
        }

        private static void Trigger(GameObject go, Vector3 size)
        {
            var trigger = go.AddComponent<BoxCollider>();
            trigger.isTrigger = true;
            trigger.size = size;
            // The collider's centre is raised by half its height so it spans from the origin
            // upward, e.g. a height of 2 spans y 0 to 2.
            trigger.center = new Vector3(0, size.y / 2, 0);
        }

        #endregion

        #region Helpers

        private static GameObject Root(string name, List<GameObject> roots, bool isUI = false)
        {
            var root = isUI ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            // The root is deactivated at once and recorded, so Build's fill and activation passes
            // both reach it.
            root.SetActive(false);
            roots.Add(root);
            return root;
        }

        private static GameObject Prefab(string name, bool isUI = false)
        {
            var prefab = isUI ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            EngineHost.MakePrefab(prefab);
            return prefab;
        }

        private static GameObject Child(Transform parent, string name, Vector3 localPosition)
        {
            var child = new GameObject(name);
            // The local position is set after parenting, so it is taken relative to the parent.
            child.transform.SetParent(parent, false);
            child.transform.localPosition = localPosition;
            return child;
        }

        /// <summary>
        /// Gives every serialized reference of the game's components that is still empty a blank
        /// placeholder: a child object carrying the component, or a blank asset.
        /// </summary>
        private static void FillEmptyReferences(GameObject root)
        {
            // The true flag includes inactive objects, which is needed because the roots and
            // hidden panels are inactive when Build fills them.
            foreach (var component in root.GetComponentsInChildren<MonoBehaviour>(true))
            {
                FillEmptyReferences(component);
            }
        }

        private static void FillEmptyReferences(Component component)
        {
            // Components from other assemblies, such as Unity's Text, are left untouched.
            if (component.GetType().Assembly != typeof(GameManager).Assembly)
            {
                return;
            }

            // Walking each class up to MonoBehaviour with DeclaredOnly reaches private fields
            // declared in base classes, which GetFields on the derived type alone would not
            // return.
            for (var type = component.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Follows Unity's serialization rule of public or marked SerializeField. The
                    // as-cast to UnityEngine.Object treats null, a destroyed object or a value
                    // that is not a Unity object as empty, and Placeholder then returns nothing
                    // for non-Unity types.
                    if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && !(field.GetValue(component) as Object))
                    {
                        var placeholder = Placeholder(field.FieldType, field.Name, component.transform);
                        if (placeholder != null)
                        {
                            field.SetValue(component, placeholder);
                        }
                    }
                }
            }
        }

        private static object Placeholder(Type type, string name, Transform owner)
        {
            if (type == typeof(Sprite))
            {
                return NewSprite(name);
            }

            if (type == typeof(Material))
            {
                return NewMaterial(name);
            }

            if (type == typeof(AudioClip))
            {
                return new AudioClip { name = name };
            }

            // Any other type that is neither a GameObject nor a Component, such as a list or a
            // number, gets no placeholder, and the field stays as it was.
            if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type))
            {
                return null;
            }

            // Placeholder children are named after the field and get a RectTransform under a UI
            // owner, e.g. an empty Text field named tipLab on a panel gets a child tipLab carrying
            // a Text.
            var child = owner is RectTransform ? Ui(owner, name) : Child(owner, name, Vector3.zero);
            if (type == typeof(GameObject))
            {
                return child;
            }

            if (type == typeof(Transform) || type == typeof(RectTransform))
            {
                return child.transform;
            }

            // The new component is filled in turn, so a placeholder's own empty references also
            // get placeholders, down as many levels as needed.
            var placeholder = child.AddComponent(type);
            FillEmptyReferences(placeholder);
            return placeholder;
        }

        #endregion
    }
}
