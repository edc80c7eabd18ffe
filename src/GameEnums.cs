/*
 * Holds the shared enums, animator parameter hashes and the hideable interface used across the
 * game. Several enum names and values double as data: effect names become prefab paths, material
 * types become folder names, and layer values become physics layer indices.
 */
using UnityEngine;

namespace HideSeek
{
    /// <summary>
    /// Message keys passed to EventUtil.SendMessage and AddListener.
    /// </summary>
    public enum GameEventType
    {
        ItemEvent,
        Prepare,
        StartGame,
        EndGame,
        CaughtEvent,
        RescuedEvent,
        ChangePet,
        ChangeSkin,
        InitLevel,
        UpdateSkinCfg
    }

    public enum ItemEventType
    {
        None,
        FootPrint,
        Warn,
        Door,
        Gold,
        Dust,
        Save
    }

    public enum ItemType
    {
        None,
        Gold,
        GoldBrick,
        Key,
        Teleport,
        WaterSpot,
        Cage,
        WaterPool,
        Accelerate,
        Through,
        Invisible
    }

    /// <summary>
    /// 特效，预制体在 HideSeek/Effects/&lt;名字&gt;
    /// </summary>
    public enum EffectType
    {
        /// <summary>
        /// PrefabsManager loads these by member name, so renaming one breaks loading its prefab.
        /// </summary>
        Victory,
        Cage,
        AccTrailing,
        Acc,
        Through,
        GoldStar2,
        GoldBrickRoll,
        FootPrint,
        AccUseStar,
        ThroughUseStar,
        InUseStar
    }

    public enum MaterialType
    {
        /// <summary>
        /// PrefabsManager lowercases these names into material folder names.
        /// </summary>
        Wall,
        Floor,
        Door
    }

    public enum CameraViewType
    {
        Level,
        Seeker,
        PeoplePrepare,
        People,
        Observe
    }

    public enum RolePlayType
    {
        Undefine,
        People,
        Seeker,
        Boos
    }

    public enum RolePlayState
    {
        Normal,
        Caught,
        Warning,
        Search
    }

    public enum RoleBaseType
    {
        AI,
        Player
    }

    public enum LevelGameState
    {
        None,
        Prepare,
        Playing,
        End
    }

    public enum LevelType
    {
        Normal,
        Boss,
        Award
    }

    public enum AnimState
    {
        Idle,
        Walk,
        Facepalm,
        Dispirited,
        Dance
    }

    /// <summary>
    /// Unity 层
    /// </summary>
    public enum Layer
    {
        /// <summary>
        /// Must equal the Unity layer indices; they are shifted into raycast masks such as 1
        /// &lt;&lt; (int)Layer.Wall.
        /// </summary>
        Player = 8,
        AI = 9,
        Wall = 10,
        WallBoard = 11,
        Floor = 12,
        Hide = 13
    }

    public enum EnumLoseCause
    {
        NoEnough,
        GetCaught
    }

    public enum EnumTdLevelState
    {
        Start,
        Win,
        Fail,
        Res
    }

    public enum EnumBody
    {
        Head,
        Neck,
        Trunk
    }

    public static class AnimParam
    {
        /// <summary>
        /// Hashed once so animator calls avoid string lookups.
        /// </summary>
        public static readonly int State = Animator.StringToHash("State");
        public static readonly int SwimState = Animator.StringToHash("SwimState");
    }

    public interface IHideable
    {
        /// <summary>
        /// Called once when the object enters the player's field of view, and once more on leaving
        /// it.
        /// </summary>
        void OnFOVEnter();
        void OnFOVLeave();
    }
}
