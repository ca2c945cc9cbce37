using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Dialog that shows the game invitation currently waiting (PlatformManager.CurrentInvitation).
/// </summary>
public class GameInvitationDialog : MonoBehaviour
{
    public TextMeshProUGUI HostNameText;
    public Button AcceptButton;
    public Button DeclineButton;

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

    /// <summary>Joins the inviting host's private lobby.</summary>
    public void OnAcceptClick()
    {
        gameObject.SetActive(false);
        PlatformManager.Instance.AcceptInvitation();
    }

    /// <summary>Tells the host the invitation was declined.</summary>
    public void OnDeclineClick()
    {
        gameObject.SetActive(false);
        PlatformManager.Instance.DeclineInvitation();
    }
}
