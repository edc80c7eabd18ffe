// Stand-in for the analytics SDK: each event writes one line with its values.
using HideSeek;
using UnityEngine;

public static class TDManager
{
    public static void TDLevel(string levelId, int state, string cause)
    {
        Debug.Log("TD: level " + levelId + " state " + state + " " + cause);
    }

    public static void LevelEvent(bool isSeeker, int seekerNum, EnumTdLevelState state)
    {
        Debug.Log("TD: level event " + state + " seeker " + isSeeker + " seekers " + seekerNum);
    }

    public static void AdVideoEvent(string adName, bool inLevel)
    {
        Debug.Log("TD: ad video " + adName + " " + inLevel);
    }
}
