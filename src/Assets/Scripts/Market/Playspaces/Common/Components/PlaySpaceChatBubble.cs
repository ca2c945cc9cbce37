/*
 * Shows a remote player's avatar beside a speech bubble whose background grows with the message
 * text, replaying its appear animation for each message.
 */
using TMPro;
using UnityEngine;

public class PlaySpaceChatBubble : MonoBehaviour
{
    public PlayerAvatarManager AvatarManager;
    public ColorAvatar Avatar;
	public TextMeshProUGUI Message;
	public RectTransform Background;

    //Anim
    private Animator _animator;

    private const float DEFAULT_SIZE = 100f;
    private const float BORDER = 20f;
    private const string APPEAR = "Appear";

    private void Awake()
	{
        _animator = GetComponent<Animator>();
	}

	/// <summary>
	/// The bubble is activated and its avatar tinted from the avatar manager's sprite and color
	/// tables, by index.
	/// </summary>
	public void InitializeBubble(int avatarIndex, int colorIndex)
	{
		gameObject.SetActive(true);
        Avatar.SetAvatar(AvatarManager.GetAvatarSprite(avatarIndex),
                         AvatarManager.GetPrimaryColor(colorIndex),
		                 AvatarManager.GetSecondaryColor(colorIndex));
	}

	public void ShowBubble(string message)
	{
		Message.text = message;
        // The background height is the text's preferred height plus 20, with a floor of 100. For
        // example, a text height of 60 gives 100, and 95 gives 115.
        float height = Message.GetPreferredValues().y;
        Background.sizeDelta = new Vector2(Background.sizeDelta.x, 
                                       height + BORDER > DEFAULT_SIZE ? height + BORDER : DEFAULT_SIZE);
        _animator.SetTrigger(APPEAR);
	}
}
