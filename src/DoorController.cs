/*
 * Turns the door's collider off once its hinge swings 90 degrees or more either way, and back on
 * only after the door settles within 10 degrees of rest. Any contact from a People role sends a
 * door item event through the shared event hub.
 */
using UnityEngine;

namespace HideSeek
{
    public class DoorController : MonoBehaviour
    {
        private HingeJoint hingeJoint;
        private int randomId;
        /// <summary>
        /// Set when a wide swing switched the collider off, so the re-enable branch runs once per
        /// swing instead of every frame the door rests near zero.
        /// </summary>
        bool isBack;
        int collideRoleId;

        void Awake()
        {
            // The int overload of Random.Range excludes its upper bound, so ids run from 0 to
            // 9999.
            randomId = Random.Range(0, 10000);
            hingeJoint = GetComponent<HingeJoint>();
        }

        void Update()
        {
            // Example: at -95 degrees the absolute value 95 reaches 90, so the collider goes off;
            // it stays off through 50 and comes back only at, say, 8 degrees.
            if (Mathf.Abs(hingeJoint.angle) >= 90)
            {
                GetComponent<Collider>().enabled = false;
                isBack = true;
            }
            else if (isBack && Mathf.Abs(hingeJoint.angle) < 10)
            {
                GetComponent<Collider>().enabled = true;
                isBack = false;
            }
        }

        void OnCollisionEnter(Collision collision)
        {
            // Only a hider's contact raises a door alert, tagged with this door's id and position.
            if (collision.gameObject.GetComponent<RoleController>() &&
                collision.gameObject.GetComponent<RoleController>().RolePlayType == RolePlayType.People)
            {
                EventUtil.SendMessage(GameEventType.ItemEvent, new ItemEventStruct(randomId, ItemEventType.Door, transform.position));
            }
        }
    }
}
