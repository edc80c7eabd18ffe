// Stand-in for the Android ad SDK bridge: every video counts as watched to the end, and its reward
// reaches the panel that asked for it, by ShiPin_Id, through SendMessage as the SDK's callback does.
// Interstitials and banners only write a line.
using HideSeek;
using UnityEngine;

public class Android_Unity_Ads
{
    public static int ShiPin_Id;
    public static int ChaPing_Id;
    public static Android_Unity_Ads m_Android_Unity_Ads = new Android_Unity_Ads();

    public void ShiPinShow()
    {
        Debug.Log("Ads: video " + ShiPin_Id + " watched");
        switch (ShiPin_Id)
        {
            case 2:
                Object.FindObjectOfType<RoleListPanel>().SendMessage("AddGoleEvent");
                break;
            case 3:
                WinPanel.ins.SendMessage("DoubleGoleEvent");
                break;
            case 5:
                Object.FindObjectOfType<ResultPanel>().SendMessage("ContinueGameWithThough");
                break;
        }
    }

    public static void ChaPingShow()
    {
        Debug.Log("Ads: interstitial " + ChaPing_Id + " shown");
    }

    public static void HengFuClose(int id)
    {
        Debug.Log("Ads: banner " + id + " closed");
    }
}
