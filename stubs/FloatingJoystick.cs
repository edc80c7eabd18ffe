// Stand-in for the joystick asset's FloatingJoystick: the host sets Horizontal and Vertical as a
// touch on the screen would.
using UnityEngine;

public class FloatingJoystick : MonoBehaviour
{
    public float Horizontal { get; set; }

    public float Vertical { get; set; }

    public void Reset()
    {
        Horizontal = 0;
        Vertical = 0;
    }
}
