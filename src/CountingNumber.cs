/*
 * Shows an integer as the text of the Text component on this object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace HideSeek
{
    public class CountingNumber : MonoBehaviour
    {
        public void ChangeTo(int num)
        {
            GetComponent<Text>().text = num.ToString();
        }
    }
}
