/*
 * Both handlers mark the campaign as completed, hard or normal depending on SequenceHardMode.
 * Closing destroys this screen, while play-now loads the main menu instead.
 */
using UnityEngine;

public class CampaignEndingScreen : MonoBehaviour  {

    public void OnClose()
    {
        if (PlatformManager.Instance.SequenceHardMode)
        {
            PlatformManager.Instance.HardCampaignCompleted = true;
        }
        else
        {
            PlatformManager.Instance.CampaignCompleted = true;
        }
        Destroy(gameObject);
    }

    public void OnPlayNow()
    {
        if (PlatformManager.Instance.SequenceHardMode)
        {
            PlatformManager.Instance.HardCampaignCompleted = true;
        }
        else
        {
            PlatformManager.Instance.CampaignCompleted = true;
        }
        PlatformManager.Instance.LoadMainMenu(true);
    }

}
