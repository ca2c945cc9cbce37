using TMPro;
using UnityEngine;

/// <summary>
/// Dialog that shows the game invitation currently waiting (PlatformManager.CurrentInvitation).
/// </summary>
public class GameInvitationDialog : MonoBehaviour
{
    public TextMeshProUGUI HostNameText;

    public void InitializeDialog()
    {
        PlayFabInvitation invitation = PlatformManager.Instance.CurrentInvitation;
        if (invitation == null)
        {
            return;
        }

        HostNameText.text = invitation.HostName;
        gameObject.SetActive(true);
    }
}
