/*
 * Ending screen whose continue button resets tutorial progress to 0 and reloads the campaign map.
 */
using TMPro;
using UnityEngine;

public class DemoEndingScreen : MonoBehaviour
{
    public TMP_InputField NameField;
    public TMP_InputField EmailField;

    public void OnContinueClick()
    {
        PlatformManager.Instance.TutorialProgress = 0;
        PlatformManager.Instance.LoadCampaignMap();
    }
}
