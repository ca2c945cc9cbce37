using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Core.API;
using EvoChat;

namespace Evo.FieldGuide
{
    /// <summary>
    /// Represents the matchmaker component of the field guide.
    /// </summary>
    public sealed class FieldGuideMatchmaker : FieldGuideScrollPage
    {
        /// <summary>
        /// Compass animator.
        /// </summary>
        public Animator CompassAnimator;

        /// <summary>
        /// Searching animator.
        /// </summary>
        public Animator SearchingAnimator;

        /// <summary>
        /// Status animator.
        /// </summary>
        public Animator StatusAnimator;

        /// <summary>
        /// Chat animator.
        /// </summary>
        public Animator ChatAnimator;

        /// <summary>
        /// Found name.
        /// </summary>
        public TextMeshProUGUI FoundName;

        /// <summary>
        /// Found avatar.
        /// </summary>
        public ColorAvatar FoundAvatar;

        /// <summary>
        /// Static compass.
        /// </summary>
        public Image StaticCompass;

        /// <summary>
        /// Timer image.
        /// </summary>
        public Image TimerImage;

        /// <summary>
        /// Timer text.
        /// </summary>
        public TextMeshProUGUI TimerText;

        /// <summary>
        /// AI label.
        /// </summary>
        public TextMeshProUGUI AIGameLabel;

        /// <summary>
        /// Leave button.
        /// </summary>
        public Button LeaveButton;

        /// <summary>
        /// A.I game button.
        /// </summary>
        public Button AIGameButton;

        // Chat

        /// <summary>
        /// Chat view.
        /// </summary>
        public EvoChatView ChatView;

        /// <summary>
        /// Chat message.
        /// </summary>
        public TMP_InputField ChatMessage;

        // Assets

        /// <summary>
        /// A small human paint.
        /// </summary>
        public Sprite HumanSmallPaint;

        /// <summary>
        /// The found players.
        /// </summary>
        public List<FieldGuideMatchmakerPlayer> FoundPlayers = new List<FieldGuideMatchmakerPlayer>();

        private const float UPDATE_MATCHMAKER_TIME = 0.5f;
        private const int COUNTDOWN_START = 5;

        private const string COMPASS_IN = "FlyToPage";
        private const string COMPASS_OUT = "SlideIn";

        private const string PLAYER_TWO = "Player_Two";
        private const string PLAYER_THREE = "Player_Three";
        private const string PLAYER_FOUR = "Player_Four";

        private const string SEARCHING_START = "SearchingStart";
        private const string SEARCHING_CANCELLED = "Cancelled";

        private const string PLAYER_TWO_FOUND = "Player2Found";
        private const string PLAYER_THREE_FOUND = "Player3Found";
        private const string PLAYER_FOUR_FOUND = "Player4Found";

        private const string STATUS_STARTING = "Starting";
        private const string STATUS_LEAVING = "Leaving";

        private const string CHAT_ACTIVE = "ChatActive";
        private const string CHAT_INACTIVE = "ChatInactive";
        private const string CHAT_COMPLETE = "ChatComplete";

        private const string ON_REMOVE = "OnRemove";

        private const string PLAYER_SELECT_SFX = "Player Slot";
        private const string PLAYER_REMOVE_SFX = "Player Subtract";
        private const string COUNTDOWN_SFX = "Countdown";

        private FieldGuideOnlineScroll _parent; // The online scroll parent

        private bool _hasStarted;
        private bool _isGameImminent;

        private int _playerCount;
        /// <summary>
        /// Starts as an unlikely countdown value so the first imminent frame counts as a change.
        /// </summary>
        private int _countdownTime = -10;

        private bool _foundAnimating;

        private void Awake()
        {
            elementGroup = GetComponent<CanvasGroup>();

            GetComponentsInChildren(true, subAvatars); // Get sub-avatars

            _parent = Parent as FieldGuideOnlineScroll; // Cache parent

            for (int i = 0; i < FoundPlayers.Count; i++)
            {
                // Set in Awake so each slot has its parent before any page opens.
                FoundPlayers[i].Parent = this; // Set parent
            }
        }

        private void Update()
        {
            UpdateOpacity();

            // Once a game has started, nothing below runs again, including chat intake and the
            // countdown.
            if (!Visible || _hasStarted)
            {
                return;
            }

            if (PlatformManager.Instance.HasMatchStarted && !_hasStarted)
            {
                // Start match

                _hasStarted = true;

                // The sequence type is cleared before the scene load, and both start paths do the
                // same.
                PlatformManager.Instance.SelectedSequenceType = EvoSequence.SequenceType.None;
                Parent.Manager.LoadGameScene(new Vector3(-315f, 240f, -750f)); // Move to scene
            }
            else if (!_foundAnimating && !PlatformManager.Instance.HasMatchStarted && PlatformManager.Instance.PlayersInRoom > 0 && _playerCount != PlatformManager.Instance.PlayersInRoom)
            {
                // On more or less players in room, update lobby players

                if (_playerCount == 0 && PlatformManager.Instance.PlayersInRoom == 1)
                {
                    // First refresh sets the player count to 1

                    _playerCount = PlatformManager.Instance.PlayersInRoom;
                }
                else
                {
                    RefreshLobbyPlayers();
                }
            }
            else if (PlatformManager.Instance.LostConnection)
            {
                // Lost connection

                Parent.Manager.DisconnectAlert.SetActive(true); // Activate on lost connection
            }

            if (_isGameImminent)
            {
                // If the host starts the game, update countdown time

                int countdown = Mathf.CeilToInt(PlatformManager.Instance.TimeToStart - Time.time);

                if (_countdownTime != countdown)
                {
                    _countdownTime = countdown;

                    // The sound plays once per change of the whole-second value. That happens
                    // every second at or below COUNTDOWN_START, and it keeps happening at 0 and
                    // below while the countdown stays active.
                    if (_countdownTime <= COUNTDOWN_START)
                    {
                        // Countdown sound

                        MasterAudio.PlaySoundAndForget(COUNTDOWN_SFX);
                    }
                }

                // Time past the start would go negative, so the display stops at 0.
                TimerText.text = Mathf.Max(countdown, 0).ToString(); // Set text (max 0)
            }

            if (PlatformManager.Instance.GameMessages.Count > 0)
            {
                // If there's incoming messages

                for (int i = 0; i < PlatformManager.Instance.GameMessages.Count; i++)
                {
                    for (int j = 0; j < PlatformManager.Instance.MatchIDs.Count; j++)
                    {
                        if (PlatformManager.Instance.GameMessageSenders[i].Equals(PlatformManager.Instance.MatchIDs[j]))
                        {
                            // Found message sender, add chat entry, done

                            ChatView.DataSource.Add(new EvoChatLine
                            {
                                Incoming = true,
                                Message = PlatformManager.Instance.GameMessages[i],
                                Time = System.DateTime.Now,
                                PlayerID = PlatformManager.Instance.MatchIDs[j],
                                PlayerAvatar = PlatformManager.Instance.MatchAvatars[j],
                                PlayerColor = PlatformManager.Instance.MatchColors[j],
                            });

                            break;
                        }
                    }
                }

                // A vertical position of 0 is the bottom, so the newest line stays in view.
                ChatView.ScrollRect.verticalNormalizedPosition = 0f; // Set scroll position
                // Both lists are cleared together so they stay aligned and each message is shown
                // once.
                PlatformManager.Instance.GameMessages.Clear(); // Clear game messages
                PlatformManager.Instance.GameMessageSenders.Clear(); // Clear senders
            }
        }

        private void RefreshLobbyPlayers()
        {
            if (_playerCount < PlatformManager.Instance.PlayersInRoom)
            {
                // Add players, set animator to found

                _foundAnimating = true; // Set found animating

                // Picks the match-list entry shown as "found" and the trigger to fire. Gaining one
                // player uses the newest index (count 2, room 3 gives 2). A larger jump uses
                // _playerCount + 1 (count 0, room 3 gives 1). Only 1 to 3 fire a trigger; any
                // other index changes only the name and avatar.
                int i = PlatformManager.Instance.PlayersInRoom - _playerCount > 1
                    ? _playerCount + 1 // If more than one player is running late add him accordingly
                    : PlatformManager.Instance.PlayersInRoom - 1;

                _playerCount = PlatformManager.Instance.PlayersInRoom; // Update count

                switch (i)
                {
                    case 1:
                        SearchingAnimator.SetTrigger(PLAYER_TWO_FOUND);
                        break;
                    case 2:
                        SearchingAnimator.SetTrigger(PLAYER_THREE_FOUND);
                        break;
                    case 3:
                        SearchingAnimator.SetTrigger(PLAYER_FOUR_FOUND);
                        break;
                }

                // MatchNames, MatchAvatars and MatchColors must hold at least i + 1 entries by
                // this point.
                FoundName.text = PlatformManager.Instance.MatchNames[i];
                FoundAvatar.SetAvatar(Parent.Manager.PlayerAvatars.GetAvatarSprite(PlatformManager.Instance.MatchAvatars[i]),
                    Parent.Manager.PlayerAvatars.GetPrimaryColor(PlatformManager.Instance.MatchColors[i]),
                    Parent.Manager.PlayerAvatars.GetSecondaryColor(PlatformManager.Instance.MatchColors[i]));

                // More than one player in the room means at least one opponent, which starts the
                // countdown and opens the chat. The flag makes these triggers fire once per
                // transition.
                if (_playerCount > 1 && !_isGameImminent)
                {
                    _isGameImminent = true;

                    StatusAnimator.SetTrigger(STATUS_STARTING); // Set starting
                    ChatAnimator.SetTrigger(CHAT_ACTIVE); // Set chat
                }
            }

            if (_playerCount > PlatformManager.Instance.PlayersInRoom)
            {
                // Remove players

                _playerCount = PlatformManager.Instance.PlayersInRoom;

                // Players who remain may have moved index, so every slot still in use is rebound
                // to the current match lists.
                for (int i = 1; i < PlatformManager.Instance.PlayersInRoom; i++)
                {
                    // Update players

                    FoundPlayers[i - 1].UpdatePlayer(PlatformManager.Instance.MatchNames[i],
                        Parent.Manager.PlayerAvatars.GetAvatarSprite(PlatformManager.Instance.MatchAvatars[i]),
                        Parent.Manager.PlayerAvatars.GetPrimaryColor(PlatformManager.Instance.MatchColors[i]),
                        Parent.Manager.PlayerAvatars.GetSecondaryColor(PlatformManager.Instance.MatchColors[i]));

                    if (FoundPlayers[i - 1].RemoveAnimator != null)
                    {
                        FoundPlayers[i - 1].RemoveAnimator.SetTrigger(ON_REMOVE);
                    }
                }

                // Deactivates slots from index PlayersInRoom - 1 to the end and plays one sound
                // per slot, even for slots already inactive. For example, room 2 with 3 slots
                // clears slots 1 and 2 with two sounds.
                for (int i = PlatformManager.Instance.PlayersInRoom; i <= FoundPlayers.Count; i++)
                {
                    // Deactivate
                    // Play remove sound

                    MasterAudio.PlaySoundAndForget(PLAYER_REMOVE_SFX);

                    FoundPlayers[i - 1].DeactivatePlayer(true);
                }

                // This mirrors the start triggers when the lobby drops back to just the local
                // player.
                if (_playerCount <= 1 && _isGameImminent)
                {
                    _isGameImminent = false;

                    StatusAnimator.SetTrigger(STATUS_LEAVING); // Set leaving
                    ChatAnimator.SetTrigger(CHAT_INACTIVE); // Set inactive
                }
            }
        }

        /// <summary>
        /// Called when the found player animation is complete.
        /// </summary>
        public void OnFoundPlayerAnimationComplete()
        {
            _foundAnimating = false; // Done

            // Play select sound

            MasterAudio.PlaySoundAndForget(PLAYER_SELECT_SFX);

            // Players who joined while the found animation ran are taken into the count here.
            // Update then sees no change, so they get a slot below without a found animation of
            // their own.
            _playerCount = PlatformManager.Instance.PlayersInRoom; // Adjust

            // Slot k mirrors match entry k + 1, because entry 0 has no slot. Only inactive slots
            // are filled, so an active slot keeps the data it already had.
            for (int i = 1; i < PlatformManager.Instance.PlayersInRoom; i++)
            {
                // Update players

                if (!FoundPlayers[i - 1].IsActivated)
                {
                    // Activate found player

                    FoundPlayers[i - 1].ActivatePlayer();
                    FoundPlayers[i - 1].UpdatePlayer(PlatformManager.Instance.MatchNames[i],
                        Parent.Manager.PlayerAvatars.GetAvatarSprite(PlatformManager.Instance.MatchAvatars[i]),
                        Parent.Manager.PlayerAvatars.GetPrimaryColor(PlatformManager.Instance.MatchColors[i]),
                        Parent.Manager.PlayerAvatars.GetSecondaryColor(PlatformManager.Instance.MatchColors[i]));
                }
            }
        }

        /// <summary>
        /// Called when the compass is ready.
        /// </summary>
        public void OnCompassReady()
        {
            // The still image covers the compass until its animation is ready, and OnClosePage
            // shows it again.
            StaticCompass.enabled = false;
        }

        /// <summary>
        /// Called on end edit.
        /// </summary>
        /// <param name="message">Message.</param>
        public void OnEndEdit(string message)
        {
            // The argument is not used, and the text is read from ChatMessage instead.
            OnSendGameMessage(); // Send
        }

        /// <summary>
        /// Called when sending the game message.
        /// </summary>
        public void OnSendGameMessage()
        {
            string message = ChatMessage.text; // Cache message

            // Empty input does nothing. The field is cleared before sending, so a repeated
            // end-edit event does not send twice.
            if (!string.IsNullOrEmpty(message))
            {
                // Only if not an empty string

                ChatMessage.text = string.Empty; // On send, we send and reset the text field

                // Add outgoing chat entry

                var entry = new EvoChatLine
                {
                    Incoming = false,
                    Message = message,
                    Time = System.DateTime.Now,
                    PlayerID = PlatformManager.Instance.MyPlayFabID,
                    PlayerAvatar = PlatformManager.Instance.ProfilePicture,
                    PlayerColor = PlatformManager.Instance.ProfileColor,
                };

                ChatView.DataSource.Add(entry);

                ChatView.ScrollRect.verticalNormalizedPosition = 0f; // Set scroll position

                PlatformManager.Instance.SendGameMessage(message); // Send message
            }
        }

        /// <summary>
        /// Called when starting an AI game.
        /// </summary>
        public void OnAIGame()
        {
            // AI players are only added when there are none, so pressing the button again does not
            // stack more.
            if (PlatformManager.Instance.AICount == 0)
            {
                PlatformManager.Instance.AddAI(AIDifficulty.Advanced, AIPersonality.Balanced);
                PlatformManager.Instance.AddAI(AIDifficulty.Advanced, AIPersonality.Balanced);
                PlatformManager.Instance.AddAI(AIDifficulty.Advanced, AIPersonality.Balanced);
            }

            // With a saved game, the scene is not loaded here and _hasStarted stays false.
            if (PlatformManager.Instance.HasSavedGame)
            {
                // Has a saved game, warn on overwrite

                Parent.Manager.ResumeSingleAlert();
            }
            else
            {
                // Start game

                _hasStarted = true;

                PlatformManager.Instance.SelectedSequenceType = EvoSequence.SequenceType.None;
                Parent.Manager.LoadGameScene(new Vector3(-315f, 240f, -750f)); // Move to scene
            }
        }

        /// <summary>
        /// Called when leaving.
        /// </summary>
        public void OnLeave()
        {
            Parent.Manager.MatchmadeQuitAlert();
        }

        /// <summary>
        /// Raises the open page event.
        /// </summary>
        public override void OnOpenPage()
        {
            // Reset before FindMatch so a new lobby does not start with a stale countdown.
            _isGameImminent = false; // Reset flag

            for (int i = 0; i < FoundPlayers.Count; i++)
            {
                // Every slot is cleared on open, whatever state the last lobby left it in.
                FoundPlayers[i].DeactivatePlayer(false); // Deactivate always
            }

            SearchingAnimator.SetTrigger(SEARCHING_START); // Set searching animation
            CompassAnimator.SetTrigger(COMPASS_IN); // Set compass animation

            PlatformManager.Instance.FindMatch(); // Find match
        }

        /// <summary>
        /// Raises the close page event.
        /// </summary>
        public override void OnClosePage()
        {
            StaticCompass.enabled = true; // Enable

            // A reset count lets the next open treat being alone in the room as the baseline
            // again.
            _playerCount = 0; // Reset counter

            // Clear chat data source

            ChatView.DataSource.Clear();

            // Leaving triggers are only sent when the starting triggers were sent.
            if (_isGameImminent)
            {
                // Reset status if game is imminently leaving

                ChatAnimator.SetTrigger(CHAT_INACTIVE);
                StatusAnimator.SetTrigger(STATUS_LEAVING);
            }

            SearchingAnimator.SetTrigger(SEARCHING_CANCELLED); // Set searching animation
            CompassAnimator.SetTrigger(COMPASS_OUT); // Set compass animation

            // This is cleared after the check above, which reads it.
            _isGameImminent = false; // Reset flag

            PlatformManager.Instance.LeaveMatch(); // Leave match
        }
    }
}
