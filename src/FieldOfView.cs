using System.Collections.Generic;
using UnityEngine;

namespace HideSeek
{
    /// <summary>
    /// A seeker's field of view, on the scan object. While the round is playing it catches every
    /// free hider of the level inside its radius and angle with no wall between. The player's own
    /// view also shows the Hideable objects inside it.
    /// </summary>
    public class FieldOfView : MonoBehaviour
    {
        public float viewRadius = 6f;
        public float viewAngle = 90f;

        private RoleController _owner;
        private readonly List<IHideable> _hideablesInView = new List<IHideable>();

        public void Init(RoleController owner)
        {
            _owner = owner;
        }

        private void Update()
        {
            var level = _owner.levelController;
            if (level.GameState != LevelGameState.Playing)
            {
                return;
            }

            var isPlayer = _owner.RoleBaseType == RoleBaseType.Player;
            foreach (var role in level.GetComponentsInChildren<RoleController>())
            {
                if (role.RolePlayType != RolePlayType.People || role.RolePlayState == RolePlayState.Caught ||
                    !IsInView(role.transform.position))
                {
                    continue;
                }

                // Nobody is freed in a seeker round, so a free hider in the player's view is always
                // caught; its gold comes first, as the last catch ends the round and saves the result.
                if (isPlayer)
                {
                    level.PlayerCaught();
                }

                role.GetCaught();
            }

            if (isPlayer)
            {
                UpdateHideables(level);
            }
        }

        private void UpdateHideables(LevelController level)
        {
            foreach (var hideable in level.GetComponentsInChildren<IHideable>())
            {
                var inView = IsInView(((Component)hideable).transform.position);
                if (inView && !_hideablesInView.Contains(hideable))
                {
                    _hideablesInView.Add(hideable);
                    hideable.OnFOVEnter();
                }
                else if (!inView && _hideablesInView.Remove(hideable))
                {
                    hideable.OnFOVLeave();
                }
            }
        }

        private bool IsInView(Vector3 target)
        {
            var origin = transform.position;
            target.y = origin.y;
            var toTarget = target - origin;
            var distance = toTarget.magnitude;
            return distance <= viewRadius && Vector3.Angle(transform.forward, toTarget) <= viewAngle / 2 &&
                   !Physics.Raycast(origin, toTarget, distance, 1 << (int)Layer.Wall);
        }
    }
}
