/*
 * Runs the match chat panel with three tabs: private messages, game chat and a log.
 * InitialzeWindow assigns speech bubbles to remote human players and loads earlier game messages.
 * Update then polls PlatformManager every frame. It rebuilds or refreshes the private conversation
 * list, appends new inbox lines for the open conversation, and drains incoming game messages into
 * the game chat and per-player bubble queues. Open and close requests are blocked until the
 * matching OnMenu...Finished callback clears the transition flag. The lists _activeBubbles,
 * _chatIDs, _messagesToAppear and _lastTimeShown are index-aligned, one entry per remote human
 * player.
 */
using DarkTonic.MasterAudio;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using EvoChat;
using EvoHistory;
using Core.API;

public class PlaySpaceChat : MonoBehaviour
{
	/// <summary>
	/// The bubble list is trimmed in InitialzeWindow for two- and three-player matches before slots
	/// are assigned.
	/// </summary>
	public List<PlaySpaceChatBubble> ChatBubbles = new List<PlaySpaceChatBubble>();

    /// <summary>
    /// The enum values double as indexes into ChatWindows in SetActiveWindow.
    /// </summary>
    public enum ChatStates { Messages, Chat, Log }

    public ChatStates ChatState;
	public ChatWindow[] ChatWindows;
    public PlayerAvatarManager AvatarManager;
    public RectTransform MenuTransform;
    public Toggle ChatBubbleToggle;


    [Header("Private")]
    public GameObject PrivateSelectPanel;
    public EvoChatSelectView PrivateSelectView;
    public GameObject PrivateChatPanel;
    public TextMeshProUGUI PrivateChatName;
    public TMP_InputField PrivateMessage;
    public EvoChatView PrivateChatView;
    public Button PrivateBack;
    public Button PrivateMute;
    public Button PrivateSend;


    [Header("Game")]
    public TMP_InputField GameMessage;
    public EvoChatView GameChatView;


    [Header("Log")]
    public EvoHistoryView HistoryView;


	/// <summary>
	/// This flag stays true from Awake until InitialzeWindow ends. OnChatBubbles ignores toggle
	/// changes meanwhile, including the one caused by setting ChatBubbleToggle.isOn in Awake.
	/// </summary>
	private bool _initializing = false;
	/// <summary>
	/// This is false until Update's first game-message pass. That pass de-duplicates against the
	/// history loaded at startup and sends nothing to bubbles.
	/// </summary>
	private bool _isChatInitialized = false;

	private List<string> _chatIDs = new List<string>();
	private List<PlaySpaceChatBubble> _activeBubbles = new List<PlaySpaceChatBubble>();
	private List<float> _lastTimeShown = new List<float>();
	private List<Queue<string>> _messagesToAppear = new List<Queue<string>>();

	private bool _isChatOpen = false;
	/// <summary>
	/// While true, OpenWindow and CloseWindow do nothing.
	/// </summary>
	private bool _isTransistioning = false;


	private List<PlayFabMessage> _currentInbox = new List<PlayFabMessage>();
    /// <summary>
    /// Holds the mailbox receiver count at the last rebuild of the private list. A different count
    /// triggers a full rebuild, and OnPrivateMute zeroes it to force one.
    /// </summary>
    private int _actualPrivateCount = 0;
    private string _selectedFriend = null;
    private int _selectedAvatar;
    private int _selectedColor;
    private bool _isFriend = false;

    //ANIMATIONS
    private Animator _animator;

	private const string CHAT_OPEN = "ChatWindowIn";
	private const string CHAT_CLOSE = "ChatWindowOut";
	private const string CHAT_OPEN_SFX = "Chat Open";
	private const string CHAT_MESSAGE_SFX = "Chat Message";
    private const float CHAT_OPEN_TIME = .5f;
    private const float CHAT_BUBBLE_TIME = 5.5f;



	#region MonoBehaviour

	private void Awake()
	{
		_animator = GetComponent<Animator>();
		_initializing = true;
        ChatBubbleToggle.isOn = PlatformManager.Instance.ChatBubbles;
	}

	public void InitialzeWindow(List<PlayerState> players)
	{
        // In sequence mode the whole chat is hidden and no bubbles or history are set up.
        if (Evo.EvoManager.Instance.PlaySpaceController.IsSequenceMode)
        {
            gameObject.SetActive(false);
            _initializing = false;
            return;
        }

        if (PlatformManager.Instance.IsInGame)
		{
			// With two players, RemoveAt(0) then RemoveAt(1) drops the original first and third
			// bubbles, because the second removal sees the shifted list. For example, [A,B,C]
			// becomes [B,C] and then [B]. With three players only the second bubble goes.
			switch (players.Count)
			{
				case 2:
					ChatBubbles.RemoveAt(0);
					ChatBubbles.RemoveAt(1);
					break;
				case 3:
					ChatBubbles.RemoveAt(1);
					break;
			}

			for (int i = 0; i < players.Count; i++)
			{
				// The local player and AI players get no bubble. Each remote human gets a slot at
				// PlayerToUIIndex - 1 plus matching entries in the parallel lists. The -1 start
				// time lets their first bubble show at once.
				if (i != Evo.EvoManager.Instance.LocalPlayerIndex && !players[i].Type.Equals("AI"))
				{
					ChatBubbles[Evo.EvoManager.Instance.PlayerToUIIndex(i) - 1].InitializeBubble(players[i].PlayerAvatar, players[i].PlayerColor);
					_activeBubbles.Add(ChatBubbles[Evo.EvoManager.Instance.PlayerToUIIndex(i) - 1]);
					_chatIDs.Add(players[i].PID);
					_messagesToAppear.Add(new Queue<string>());
					_lastTimeShown.Add(-1);
				}
			}

			List<string> messages;
			List<string> sender;
			PlatformManager.Instance.GetPreviousGameMessages(out sender, out messages);


			// Each earlier message is matched to a match participant, and messages from muted or
			// unmatched senders are dropped. Index 0 of MatchIDs is the only one shown as
			// outgoing.
			for (int i = 0; i < sender.Count; i++)
			{
				for (int j = 0; j < PlatformManager.Instance.MatchIDs.Count; j++)
				{
					if (sender[i].Equals(PlatformManager.Instance.MatchIDs[j]) &&
					    !PlatformManager.Instance.MuteList.Contains(PlatformManager.Instance.MatchIDs[j]))
					{
						GameChatView.DataSource.Add(new EvoChatLine
						{
							Incoming = (j != 0),
							Message = messages[i],
							Time = System.DateTime.Now,
							PlayerID = PlatformManager.Instance.MatchIDs[j],
							PlayerAvatar = PlatformManager.Instance.MatchAvatars[j],
							PlayerColor = PlatformManager.Instance.MatchColors[j]
						});
						break;
					}
				}
			}
			// A normalized position of 0 scrolls the view to the newest line at the bottom.
			GameChatView.ScrollRect.verticalNormalizedPosition = 0f;
            SetActiveWindow((int)ChatStates.Chat);
        }
        else
        {
        	SetActiveWindow((int)ChatStates.Log);
        }

		_initializing = false;
	}
	#endregion

	/// <summary>
	/// This relies on ChatWindows being ordered like ChatStates. The active window is brought to
	/// the front with its tab button hidden, and every other window shows only its tab.
	/// </summary>
	public void SetActiveWindow(int activeWindow)
	{
		for (int i = 0; i < System.Enum.GetValues(typeof(ChatStates)).Length; i++)
		{

			if (i == activeWindow)
			{
				ChatWindows[i].ParentTransform.SetAsLastSibling();
				ChatWindows[i].Content.gameObject.SetActive(true);
				ChatWindows[i].TabButton.gameObject.SetActive(false);
			}
			else
			{
				ChatWindows[i].Content.gameObject.SetActive(false);
				ChatWindows[i].TabButton.gameObject.SetActive(true);
			}
		}
	}
	#region Update
	private void Update()
	{
        // When the receiver count changes, the list is rebuilt from scratch. Muted receivers are
        // skipped, so the list can be shorter than the stored count.
        if (_actualPrivateCount != PlatformManager.Instance.Mailbox.Receivers.Count)
        {
            PrivateSelectView.DataSource.Clear();
            for (int i = 0; i < PlatformManager.Instance.Mailbox.Receivers.Count; i++)
            {
				if (!PlatformManager.Instance.Mailbox.Receivers[i].Mute) {
                    PrivateSelectView.DataSource.Add(new EvoChatSelectLine()
                    {
                        FriendID = PlatformManager.Instance.Mailbox.Receivers[i].Sender,
                        Username = PlatformManager.Instance.Mailbox.Receivers[i].DisplayName,
                        PlayerAvatar = PlatformManager.Instance.Mailbox.Receivers[i].PlayerAvatar,
                        PlayerColor = PlatformManager.Instance.Mailbox.Receivers[i].PlayerColor,
                        Message = PlatformManager.Instance.Mailbox.Receivers[i].Message,
                        Time = PlatformManager.Instance.Mailbox.Receivers[i].SortTime

                    });
                }

            }
			

			PrivateSelectView.DataSource.Sort();
			_actualPrivateCount = PlatformManager.Instance.Mailbox.Receivers.Count;

        }
        else
        {
            // When the count is unchanged, only the message and time of entries whose SortTime
            // moved are updated, with a single Resize afterwards.
            bool resize = false;
            for (int i = 0; i < PrivateSelectView.DataSource.Count; i++)
            {
                for (int j = 0; j < PlatformManager.Instance.Mailbox.Receivers.Count; j++)
                {
                    if (PrivateSelectView.DataSource[i].FriendID.Equals(PlatformManager.Instance.Mailbox.Receivers[j].Sender) &&
                        PrivateSelectView.DataSource[i].Time != PlatformManager.Instance.Mailbox.Receivers[j].SortTime)
                    {
                        resize = true;
                        PrivateSelectView.DataSource[i].Message = PlatformManager.Instance.Mailbox.Receivers[j].Message;
                        PrivateSelectView.DataSource[i].Time = PlatformManager.Instance.Mailbox.Receivers[j].SortTime;
                    }
                }
            }

            if (resize)
                PrivateSelectView.Resize();
        }

        // Selecting a different friend opens their conversation and clears the selection.
        // Re-selecting the friend already open does nothing.
        for (int i = 0; i < PrivateSelectView.DataSource.Count; i++)
        {
            if (PrivateSelectView.DataSource[i].Selected)
            {
                if (_selectedFriend == null || !_selectedFriend.Equals(PrivateSelectView.DataSource[i].FriendID))
                {

                    PrivateSelectPanel.SetActive(false);
                    PrivateChatPanel.SetActive(true);
                    PrivateSelectView.ClearSelected();
                    PrivateSelectView.Resize();

                    _selectedFriend = PrivateSelectView.DataSource[i].FriendID;
                    _selectedAvatar = PrivateSelectView.DataSource[i].PlayerAvatar;
                    _selectedColor = PrivateSelectView.DataSource[i].PlayerColor;
                    PrivateChatName.text = PrivateSelectView.DataSource[i].Username;
                    PrivateChatName.color = AvatarManager.GetPrimaryColor(PrivateSelectView.DataSource[i].PlayerColor);
                    PrivateChatView.DataSource.Clear();

                    bool isFriend = false;
                    for (int j = 0; j < PlatformManager.Instance.Friends.Count; j++)
                    {
                        if (PlatformManager.Instance.Friends[j].PlayFabID.Equals(_selectedFriend))
                        {
                            isFriend = true;
                            break;
                        }
                    }

                    // Message history is requested only for friends, and the mute button is shown
                    // only for non-friends.
                    if (isFriend)
                    {
                        _isFriend = true;
                        PlatformManager.Instance.GetMessages(_selectedFriend);
                    }
                    else
                    {
                        _isFriend = false;
                    }
                    PrivateMute.gameObject.SetActive(!_isFriend);
                    break;
                }
            }
        }

        if (_selectedFriend != null)
        {
            // Only inbox entries beyond the lines already shown are appended, so the inbox is
            // treated as append-only. For example, with 3 lines shown and 5 in the inbox, entries
            // 3 and 4 are added. Lines from the friend use the friend's avatar; all others use the
            // local profile.
            _currentInbox = PlatformManager.Instance.GetInbox(_selectedFriend);
            if (PrivateChatView.DataSource.Count < _currentInbox.Count)
            {
                for (int i = PrivateChatView.DataSource.Count; i < _currentInbox.Count; i++)
                {
                    bool incoming = _currentInbox[i].Sender.Equals(_selectedFriend);
                    PrivateChatView.DataSource.Add(new EvoChatLine
                    {
                        Incoming = incoming,
                        Message = _currentInbox[i].Message,
                        Time = System.DateTime.Now,
                        PlayerID = _currentInbox[i].Sender,
                        PlayerAvatar = incoming ? _selectedAvatar : PlatformManager.Instance.ProfilePicture,
                        PlayerColor = incoming ? _selectedColor : PlatformManager.Instance.ProfileColor
                    });
                }
                PrivateChatView.ScrollRect.verticalNormalizedPosition = 0f;
            }
        }

        if (PlatformManager.Instance.GameMessages.Count > 0)
        {
            for (int i = 0; i < PlatformManager.Instance.GameMessages.Count; i++)
            {
                for (int j = 0; j < PlatformManager.Instance.MatchIDs.Count; j++)
                {
                    if (PlatformManager.Instance.GameMessageSenders[i].Equals(PlatformManager.Instance.MatchIDs[j]) &&
                        !PlatformManager.Instance.MuteList.Contains(PlatformManager.Instance.MatchIDs[j]))
                    {
                        bool add = true;

                        // On the first pass only, a message is skipped if a line with the same
                        // sender and text already exists, such as history loaded by
                        // InitialzeWindow. Later repeats are added.
                        if (!_isChatInitialized)
                        {
                            for (int k = 0; k < GameChatView.DataSource.Count; k++)
                            {
                                if (PlatformManager.Instance.MatchIDs[j].Equals(GameChatView.DataSource[k].PlayerID) &&
                                    PlatformManager.Instance.GameMessages[i].Equals(GameChatView.DataSource[k].Message))
                                {
                                    add = false;
                                    break;
                                }
                            }
                        }

						if (add)
						{
                            GameChatView.DataSource.Add(new EvoChatLine
                            {
                                Incoming = true,
                                Message = PlatformManager.Instance.GameMessages[i],
                                Time = System.DateTime.Now,
                                PlayerID = PlatformManager.Instance.MatchIDs[j],
                                PlayerAvatar = PlatformManager.Instance.MatchAvatars[j],
                                PlayerColor = PlatformManager.Instance.MatchColors[j]
                            });
						}


						break;
                    }
                }

                // Only messages arriving after the first pass go to bubbles. The sender's index in
                // _chatIDs picks the queue, which lines up with its bubble in _activeBubbles.
                if (_isChatInitialized)
                {
                    for (int j = 0; j < _chatIDs.Count; j++)
                    {
                        if (PlatformManager.Instance.GameMessageSenders[i].Equals(_chatIDs[j]) &&
                            !PlatformManager.Instance.MuteList.Contains(_chatIDs[j]))
                        {
                            _messagesToAppear[j].Enqueue(PlatformManager.Instance.GameMessages[i]);
                            break;
                        }
                    }
                }
            }
            GameChatView.ScrollRect.verticalNormalizedPosition = 0f;
            // Messages and senders are cleared together because they are read as index-aligned
            // pairs.
            PlatformManager.Instance.GameMessages.Clear();
            PlatformManager.Instance.GameMessageSenders.Clear();
			_isChatInitialized = true;
		}
		else if (PlatformManager.Instance.GameMessages.Count <= 0 && !_isChatInitialized)
		{
			_isChatInitialized = true;
        }

        if (PlatformManager.Instance.ChatBubbles)
        {
            for (int i = 0; i < _activeBubbles.Count; i++)
            {
                // Each player gets at most one bubble per 5.5 seconds. For example, after a bubble
                // at t=10 the next can appear only after t=15.5. While bubbles are disabled the
                // queues are not drained, so they keep their messages.
                if (_messagesToAppear[i].Count > 0 && Time.time > _lastTimeShown[i] + CHAT_BUBBLE_TIME)
                {
                    _lastTimeShown[i] = Time.time;
                    MasterAudio.PlaySoundAndForget(CHAT_MESSAGE_SFX);
                    _activeBubbles[i].ShowBubble(_messagesToAppear[i].Dequeue());
                }
            }
        }
	}

	#endregion

	#region Window Methods

	public bool IsChatOpen
	{
		get { return _isChatOpen; }
	}

	public void OpenWindow()
	{
		// Requests are ignored while the chat is already open or an animation is in progress.
		if (!_isChatOpen && !_isTransistioning)
		{
			_isChatOpen = true;
			_isTransistioning = true;
			MasterAudio.PlaySoundAndForget(CHAT_OPEN_SFX);
            _animator.SetTrigger(CHAT_OPEN);
		}
    }

    public void CloseWindow()
    {
        // _isChatOpen stays true until OnMenuCloseFinished runs.
        if (_isChatOpen && !_isTransistioning)
        {
            _isTransistioning = true;
            MasterAudio.PlaySoundAndForget(CHAT_OPEN_SFX);
            _animator.SetTrigger(CHAT_CLOSE);
        }
    }

	public void OnMenuOpenStarted()
	{
		MasterAudio.PlaySoundAndForget("Menu Open");
	}

	/// <summary>
	/// Until this runs after an open, both OpenWindow and CloseWindow are no-ops.
	/// </summary>
	public void OnMenuOpenFinished()
	{
		_isTransistioning = false;
	}

	public void OnMenuCloseStarted()
	{
		MasterAudio.PlaySoundAndForget("Menu Close");
	}

	/// <summary>
	/// Closing is complete only here, where the open flag is cleared along with the transition
	/// flag.
	/// </summary>
	public void OnMenuCloseFinished()
	{
		_isTransistioning = false;
		_isChatOpen = false;
	}
	#endregion

	#region Button Methods

	public void OnChatBubbles(bool enabled)
	{
		if (!_initializing)
		{
            // Writing the preference here is what Update reads to decide whether bubbles are
            // shown.
            PlatformManager.Instance.ChatBubbles = enabled;
		}
	}

    public void OnPrivateBack()
    {
        _selectedFriend = null;
        PrivateSelectPanel.SetActive(true);
        PrivateChatPanel.SetActive(false);
    }

	public void OnPrivateMute()
	{
		// Zeroing the count forces the next Update to rebuild the private list without the muted
		// receiver.
		PlatformManager.Instance.MutePlayer(_selectedFriend, true);
		PrivateSelectPanel.SetActive(true);
		PrivateChatPanel.SetActive(false);
		_selectedFriend = null;
		_actualPrivateCount = 0;
	}

	/// <summary>
	/// The edit-end text is ignored; the message is read from the input field.
	/// </summary>
	public void OnEndPrivateEdit(string message)
	{
		OnSendPrivateMessage();
	}

    public void OnSendPrivateMessage()
    {

        string message = PrivateMessage.text;
        // Empty input sends nothing. Otherwise the field is cleared and the line shown locally
        // before the send call.
        if (!string.IsNullOrEmpty(message))
        {
            PrivateMessage.text = string.Empty;

            EvoChatLine chatLine = new EvoChatLine
            {
                Incoming = false,
                Message = message,
                Time = System.DateTime.Now,
                PlayerID = PlatformManager.Instance.MyPlayFabID,
                PlayerAvatar = PlatformManager.Instance.ProfilePicture,
                PlayerColor = PlatformManager.Instance.ProfileColor,
            };

            PrivateChatView.DataSource.Add(chatLine);
            PrivateChatView.ScrollRect.verticalNormalizedPosition = 0f;
            PlatformManager.Instance.SendPrivateMessage(_selectedFriend, message);
        }
    }

	public void OnEndGameEdit(string message)
	{
		OnSendGameMessage();
	}

    public void OnSendGameMessage()
    {
        string message = GameMessage.text;
        // This follows the same flow as private messages: empty input is ignored, and the line is
        // shown locally and then sent to the match.
        if (!string.IsNullOrEmpty(message))
        {
            GameMessage.text = string.Empty;
            EvoChatLine chatLine = new EvoChatLine
            {
                Incoming = false,
                Message = message,
                Time = System.DateTime.Now,
                PlayerID = PlatformManager.Instance.MyPlayFabID,
                PlayerAvatar = PlatformManager.Instance.ProfilePicture,
                PlayerColor = PlatformManager.Instance.ProfileColor,
            };
            GameChatView.DataSource.Add(chatLine);
            GameChatView.ScrollRect.verticalNormalizedPosition = 0f;
            PlatformManager.Instance.SendGameMessage(message);
        }
    }

	#endregion
}
