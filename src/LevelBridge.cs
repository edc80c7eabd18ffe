/*
 * Declares an empty MonoBehaviour with no fields or methods.
 */
using UnityEngine;
namespace HideSeek
{
    public class LevelBridge : MonoBehaviour
    {
    }
}
