/*
 * Toggles the chat menu and mirrors the mailbox unread count on a badge. The button starts
 * inactive at zero scale and is activated only by InitializeButton outside sequence mode.
 */
using TMPro;
using UnityEngine;


public class ChatButton : MonoBehaviour
{
	public PlaySpaceChat ChatMenu;
	public GameObject UnreadBadge;
	public TextMeshProUGUI UnreadCount;

	private bool _enabled = false;

	private void Awake()
	{
		transform.localScale = new Vector3(0f, 0f, 1f);
		gameObject.SetActive(false);
	}

	public void InitializeButton()
	{
		_enabled = !Evo.EvoManager.Instance.PlaySpaceController.IsSequenceMode;
		gameObject.SetActive(_enabled);
	}


	private void Update()
	{
		// The badge hides at zero unread, while the count text is still rewritten every frame.
		UnreadBadge.SetActive(PlatformManager.Instance.Mailbox.Unread > 0);
		UnreadCount.text = PlatformManager.Instance.Mailbox.Unread.ToString();
	}

	public void OnChatClick()
	{
        if (ChatMenu.IsChatOpen)
            ChatMenu.CloseWindow();
        else
            ChatMenu.OpenWindow();
	}
}
