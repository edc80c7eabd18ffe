/*
 * Marker component: LevelController gives walls carrying it their own slope material.
 */
using UnityEngine;

namespace HideSeek
{
    public class LevelSlope : MonoBehaviour
    {
        
    }
}
