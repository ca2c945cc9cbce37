/*
 * Runs the private lobby page in a match room: it tracks when the local player has entered the
 * room, when the match starts and when the player has left. It fills the guest's slots from the
 * accepted invitation, and shifts slots down when a human leaves the room or declines. It also
 * relays chat and shows the chat and play controls only once another player is online. Update
 * polls PlatformManager every frame while the page is visible, and OnOpenPage resets the counters
 * that Update compares against.
 */
using System.Collections.Generic;
using UnityEngine;
using Core.API;
using I2.Loc;
using UnityEngine.UI;
using TMPro;
using EvoChat;
using DG.Tweening;

namespace Evo.FieldGuide
{
    public class FieldGuidePrivateLobby : FieldGuideScrollPage
    {
        public EvoChatView ChatView;

        public TMP_InputField ChatMessage;
        public Button ChatSend;
        public Button PlayNowButton;
        
        public Sprite EasySmallPaint;
        public Sprite MediumSmallPaint;
        public Sprite HardSmallPaint;
        public Sprite ExpertSmallPaint;
        public Sprite HostSmallPaint;
        public Sprite HumanSmallPaint;

        /// <summary>
        /// Set from outside this class. It changes how slots are filled and labelled, and whether
        /// Play Now is shown.
        /// </summary>
        [HideInInspector]
        public bool IsHost;
        /// <summary>
        /// Latches after the guest's slots are filled from the invitation, so that happens only
        /// once. Nothing in this class resets it.
        /// </summary>
        [HideInInspector]
        public bool Initialized;
        /// <summary>
        /// Ordered slots for the other players. Index 0 is filled first, and a leaving player is
        /// removed by shifting later slots down.
        /// </summary>
        public List<FieldGuidePlayerDroppable> SelectedPersonalities = new List<FieldGuidePlayerDroppable>();

        private FieldGuideOnlineScroll _parent;

        /// <summary>
        /// Becomes true once PlatformManager reports IsInGame while this page is visible. Match
        /// start and the left-room alert are only checked after that.
        /// </summary>
        private bool _hasEntered;
        /// <summary>
        /// Once set, Update returns before doing anything but the opacity fade, so the game scene
        /// is loaded only once.
        /// </summary>
        private bool _hasStarted;
        private int _allPlayerCount;
        /// <summary>
        /// The last room size that was handled. It starts at 1 for the local player, and a
        /// difference from PlayersInRoom triggers the join or leave handling.
        /// </summary>
        private int _onlinePlayerCount;
        /// <summary>
        /// FriendIDs that have been seen in the room. A departure is only handled for a player who
        /// was accepted first.
        /// </summary>
        private List<string> _acceptedPlayers = new List<string>();

        private const string PLAYER_TWO = "Player_Two";
        private const string PLAYER_THREE = "Player_Three";
        private const string PLAYER_FOUR = "Player_Four";

        private const string AI_EASY_TYPE = "AI_Easy";
        private const string AI_MEDIUM_TYPE = "AI_Medium";
        private const string AI_HARD_TYPE = "AI_Hard";
        private const string AI_EXPER_TYPE = "AI_Expert";

        private const string AI_CARNIVORE_NAME = "AI_Carnivore_Name";
        private const string AI_DEFENSE_NAME = "AI_Defender_Name";
        private const string AI_EASY_NAME = "AI_Easy_Name";
        private const string AI_GLUTTON_NAME = "AI_Glutton_Name";
        private const string AI_HARD_NAME = "AI_Hard_Name";
        private const string AI_MEDIUM_NAME = "AI_Medium_Name";
        private const string AI_PROLIFERATOR_NAME = "AI_Proliferator_Name";
        private const string AI_SCAVENGER_NAME = "AI_Scavenger_Name";

        private const string HUMAN_ACCEPTED = "Multiplayer_Accept";
        private const string HUMAN_SENT = "Multiplayer_Sent";

        private const string ON_REMOVE = "OnRemove";
        private const string IMAGE_PATH = "Image_Path";

        private void Awake()
        {
            elementGroup = GetComponent<CanvasGroup>();
            // The true argument includes inactive children, so avatars under hidden objects are
            // collected as well.
            GetComponentsInChildren<ColorAvatar>(true, subAvatars);
            _parent = Parent as FieldGuideOnlineScroll;

            // The folder is built from the localized IMAGE_PATH term, so each language can supply
            // its own button art under UI/Buttons/<term>Menu/.
            PlayNowButton.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Launch_Game_Default");
            PlayNowButton.spriteState = new SpriteState
            {
                highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Launch_Game_Hover"),
            };

            // Slots start non-interactive, so in this class they are filled only from code: from
            // the invitation, through shifting, or from the host's earlier setup.
            for (int i = 0; i < SelectedPersonalities.Count; i++)
            {
                SelectedPersonalities[i].PlayerIndex = i;
                SelectedPersonalities[i].Interactable = false;
                SelectedPersonalities[i].LParent = this;
            }
        }

        private void Update()
        {
            UpdateOpacity();

            // Only run time while this page is visible
            if (!Visible || _hasStarted)
                return;

            // The three branches track room state: enter once IsInGame is seen, start the game
            // once the match begins after entering, and show the left alert if IsInGame turns
            // false after entering.
            if (_hasEntered && PlatformManager.Instance.HasMatchStarted && !_hasStarted)
            {
                _hasStarted = true;
                PlatformManager.Instance.SelectedSequenceType = EvoSequence.SequenceType.None;
                Parent.Manager.LoadGameScene(new Vector3(-315, 240, -750));
            }
            else if (_hasEntered && !PlatformManager.Instance.IsInGame)
            {
                _hasEntered = false;
                // _hasEntered is cleared so the alert shows once rather than every frame.
                Parent.Manager.ShowPrivateGameLeftAlert();
            }
            else if (!_hasEntered && PlatformManager.Instance.IsInGame)
            {
                _hasEntered = true;
            }

            // A guest builds the lineup from the invitation. Slot 0 is the host, and slots 1 and 2
            // come from the invitation's player one and player two entries when those IDs are not
            // empty.
            if (!IsHost && !Initialized)
            {
                Initialized = true;
                SelectedPersonalities[0].Human = true;
                SelectedPersonalities[0].FriendIndex = -1;
                SelectedPersonalities[0].FriendID = PlatformManager.Instance.AcceptedInvitation.HostID;
                SelectedPersonalities[0].ActivateDroppable();

                if (!string.IsNullOrEmpty(PlatformManager.Instance.AcceptedInvitation.PlayerOneID))
                {
                    // An ID containing "AI" is treated as a computer player. Its difficulty and
                    // personality strings go through Enum.Parse, which throws if a string names no
                    // enum member.
                    if (PlatformManager.Instance.AcceptedInvitation.PlayerOneID.Contains("AI"))
                    {
                        SelectedPersonalities[1].Human = false;
                        SelectedPersonalities[1].Difficulty = (AIDifficulty)System.Enum.Parse(typeof(AIDifficulty), PlatformManager.Instance.AcceptedInvitation.PlayerOneDifficulty);
                        SelectedPersonalities[1].Personality = (AIPersonality)System.Enum.Parse(typeof(AIPersonality), PlatformManager.Instance.AcceptedInvitation.PlayerOnePersonality);
                    }
                    else
                    {
                        SelectedPersonalities[1].Human = true;
                        // Human slots filled from the invitation get fixed negative FriendIndex
                        // values: -1 for the host and -2 and -3 for the two players.
                        SelectedPersonalities[1].FriendIndex = -2;
                        SelectedPersonalities[1].FriendID = PlatformManager.Instance.AcceptedInvitation.PlayerOneID;
                    }
                    SelectedPersonalities[1].ActivateDroppable();
                }

                if (!string.IsNullOrEmpty(PlatformManager.Instance.AcceptedInvitation.PlayerTwoID))
                {
                    if (PlatformManager.Instance.AcceptedInvitation.PlayerTwoID.Contains("AI"))
                    {
                        SelectedPersonalities[2].Human = false;
                        SelectedPersonalities[2].Difficulty = (AIDifficulty)System.Enum.Parse(typeof(AIDifficulty), PlatformManager.Instance.AcceptedInvitation.PlayerTwoDifficulty);
                        SelectedPersonalities[2].Personality = (AIPersonality)System.Enum.Parse(typeof(AIPersonality), PlatformManager.Instance.AcceptedInvitation.PlayerTwoPersonality);
                    }
                    else
                    {
                        SelectedPersonalities[2].Human = true;
                        SelectedPersonalities[2].FriendIndex = -3;
                        SelectedPersonalities[2].FriendID = PlatformManager.Instance.AcceptedInvitation.PlayerTwoID;
                    }
                    SelectedPersonalities[2].ActivateDroppable();
                }
            }

            // Join and leave handling runs only when the room size differs from the last one
            // handled. Declines are checked only when it is unchanged.
            if (_hasEntered && _onlinePlayerCount != PlatformManager.Instance.PlayersInRoom)
            {
                if (_onlinePlayerCount < PlatformManager.Instance.PlayersInRoom)
                {
                    // On growth, every human slot whose ID is now in MatchIDs is added and
                    // refreshed. A slot that was already accepted is added again.
                    _onlinePlayerCount = PlatformManager.Instance.PlayersInRoom;

                    // Mark every human that has joined the room as accepted
                    for (int i = 0; i < SelectedPersonalities.Count; i++)
                    {
                        if (SelectedPersonalities[i].Human
                            && PlatformManager.Instance.MatchIDs.Contains(SelectedPersonalities[i].FriendID))
                        {
                            _acceptedPlayers.Add(SelectedPersonalities[i].FriendID);
                            SelectedPersonalities[i].UpdateDroppable();
                        }
                    }
                }

                if (_onlinePlayerCount > PlatformManager.Instance.PlayersInRoom)
                {
                    _onlinePlayerCount = PlatformManager.Instance.PlayersInRoom;

                    // Check for the human that left the room
                    bool willDeactivateLast = false;
                    // Slots are walked from last to first so that shifting later slots down never
                    // moves an unvisited slot into the index being checked.
                    for (int i = SelectedPersonalities.Count - 1; i >= 0; i--)
                    {
                        // A slot is removed only if it is human, was accepted earlier and is no
                        // longer in MatchIDs. A slot that never joined is not affected by someone
                        // leaving.
                        bool needsCleanShift = SelectedPersonalities[i].Human
                            && _acceptedPlayers.Contains(SelectedPersonalities[i].FriendID)
                            && !PlatformManager.Instance.MatchIDs.Contains(SelectedPersonalities[i].FriendID);

                        if (needsCleanShift)
                        {
                            // Each active later slot is copied one index down. The first inactive
                            // later slot deactivates the slot before it, which ends the filled
                            // run. For example, with three active slots and slot 0 leaving, slots
                            // 1 and 2 move to 0 and 1, and then the last slot is deactivated
                            // below.
                            for (int j = i + 1; j < SelectedPersonalities.Count; j++)
                            {
                                if (SelectedPersonalities[j].IsActive)
                                {
                                    SelectedPersonalities[j - 1].Human = SelectedPersonalities[j].Human;
                                    SelectedPersonalities[j - 1].FriendID = SelectedPersonalities[j].FriendID;
                                    SelectedPersonalities[j - 1].FriendIndex = SelectedPersonalities[j].FriendIndex;
                                    SelectedPersonalities[j - 1].Difficulty = SelectedPersonalities[j].Difficulty;
                                    SelectedPersonalities[j - 1].Personality = SelectedPersonalities[j].Personality;
                                    SelectedPersonalities[j - 1].ActivateDroppable();

                                    // The copied slot plays its remove animation, if it has one,
                                    // to show the change.
                                    if (SelectedPersonalities[j - 1].RemoveAnimator != null)
                                        SelectedPersonalities[j - 1].RemoveAnimator.SetTrigger(ON_REMOVE);
                                }
                                else
                                {
                                    willDeactivateLast = true;
                                    SelectedPersonalities[j - 1].DeactivateDroppable();
                                }
                            }

                            // If every later slot was active, none of them triggered a
                            // deactivation, so the final slot, which is now a duplicate, is turned
                            // off here. The flag is shared by every removal in the same pass.
                            if (!willDeactivateLast)
                                SelectedPersonalities[SelectedPersonalities.Count - 1].DeactivateDroppable();
                        }
                    }
                }
            }
            else if (_hasEntered && IsHost && PlatformManager.Instance.DeclinedInvitations.Count > 0)
            {
                // Check for the human that declined the invitation
                bool willDeactivateLast = false;
                // This uses the same backward shift as a departure, but with no requirement that
                // the player was accepted, since a decline comes before joining.
                for (int i = SelectedPersonalities.Count - 1; i >= 0; i--)
                {
                    bool needsCleanShift = SelectedPersonalities[i].Human
                            && PlatformManager.Instance.DeclinedInvitations.Contains(SelectedPersonalities[i].FriendID);

                    if (needsCleanShift)
                    {
                        for (int j = i + 1; j < SelectedPersonalities.Count; j++)
                        {
                            if (SelectedPersonalities[j].IsActive)
                            {
                                SelectedPersonalities[j - 1].Human = SelectedPersonalities[j].Human;
                                SelectedPersonalities[j - 1].FriendID = SelectedPersonalities[j].FriendID;
                                SelectedPersonalities[j - 1].FriendIndex = SelectedPersonalities[j].FriendIndex;
                                SelectedPersonalities[j - 1].Difficulty = SelectedPersonalities[j].Difficulty;
                                SelectedPersonalities[j - 1].Personality = SelectedPersonalities[j].Personality;
                                SelectedPersonalities[j - 1].ActivateDroppable();

                                if (SelectedPersonalities[j - 1].RemoveAnimator != null)
                                    SelectedPersonalities[j - 1].RemoveAnimator.SetTrigger(ON_REMOVE);
                            }
                            else
                            {
                                willDeactivateLast = true;
                                SelectedPersonalities[j - 1].DeactivateDroppable();
                            }
                        }

                        if (!willDeactivateLast)
                            SelectedPersonalities[SelectedPersonalities.Count - 1].DeactivateDroppable();
                    }
                }

                // At the end of the declined loop, clear all the entires
                PlatformManager.Instance.DeclinedInvitations.Clear();
            }
            
            // Chat and Play Now need at least one other player in the room. Play Now is for the
            // host only.
            ChatMessage.gameObject.SetActive(PlatformManager.Instance.IsInGame && _onlinePlayerCount > 1);
            ChatSend.gameObject.SetActive(PlatformManager.Instance.IsInGame && _onlinePlayerCount > 1);
            PlayNowButton.gameObject.SetActive(IsHost && _onlinePlayerCount > 1);

            // If game messages iexist, add it in the chat box
            if (PlatformManager.Instance.GameMessages.Count > 0)
            {
                for (int i = 0; i < PlatformManager.Instance.GameMessages.Count; i++)
                {
                    for (int j = 0; j < PlatformManager.Instance.MatchIDs.Count; j++)
                    {
                        // The sender's position in MatchIDs gives the matching index into
                        // MatchAvatars and MatchColors. A message whose sender is not in MatchIDs
                        // is not added, but it is still cleared below.
                        if (PlatformManager.Instance.GameMessageSenders[i].Equals(PlatformManager.Instance.MatchIDs[j]))
                        {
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

                // A normalized position of 0 scrolls the chat to the bottom so the newest lines
                // show.
                ChatView.ScrollRect.verticalNormalizedPosition = 0f;
                PlatformManager.Instance.GameMessages.Clear();
                PlatformManager.Instance.GameMessageSenders.Clear();
            }
        }

        public void OnPlayNowClick()
        {
            PlatformManager.Instance.StartMatch();
        }

        /// <summary>
        /// The submitted text argument is ignored. The message is read from the input field
        /// instead.
        /// </summary>
        public void OnEndEdit(string message)
        {
            OnSendGameMessage();
        }

        public void OnSendGameMessage()
        {
            string message = ChatMessage.text;

            // Empty input is ignored. Otherwise the field is cleared, the line is shown locally as
            // outgoing, and the text is sent.
            if (!string.IsNullOrEmpty(message))
            {
                ChatMessage.text = string.Empty;
                EvoChatLine line = new EvoChatLine
                {
                    Incoming = false,
                    Message = message,
                    Time = System.DateTime.Now,
                    PlayerID = PlatformManager.Instance.MyPlayFabID,
                    PlayerAvatar = PlatformManager.Instance.ProfilePicture,
                    PlayerColor = PlatformManager.Instance.ProfileColor,
                };

                ChatView.DataSource.Add(line);
                ChatView.ScrollRect.verticalNormalizedPosition = 0f;
                PlatformManager.Instance.SendGameMessage(message);
            }
        }

        /// <summary>
        /// For example, Expert with a personality P gives "AI_Expert_P_Name".
        /// </summary>
        public string GetNameKey(AIDifficulty difficulty, AIPersonality personality)
        {
            return "AI_" + difficulty.ToString() + "_" + personality.ToString() + "_Name";
        }

        /// <summary>
        /// A human slot shows Multiplayer_Accept or Multiplayer_Sent to the host depending on
        /// online. To a guest it shows a player label by slot: 0 is Player_Two, 1 is Player_Three,
        /// 2 is Player_Four, and any other index is Player_Two. A computer slot shows its
        /// difficulty label, with Easy as the fallback.
        /// </summary>
        public string GetTypeKey(int index, bool human, bool online, AIDifficulty difficulty)
        {
            if (human)
            {
                if (IsHost)
                {
                    return online ? HUMAN_ACCEPTED : HUMAN_SENT;
                }
                else
                {
                    switch(index)
                    {
                        case 0: return PLAYER_TWO;
                        case 1: return PLAYER_THREE;
                        case 2: return PLAYER_FOUR;
                        default: return PLAYER_TWO;
                    }
                }
            }
            else
            {
                switch (difficulty)
                {
                    case AIDifficulty.Beginner: return AI_EASY_TYPE;
                    case AIDifficulty.Intermediate: return AI_MEDIUM_TYPE;
                    case AIDifficulty.Advanced: return AI_HARD_TYPE;
                    case AIDifficulty.Expert: return AI_EXPER_TYPE;
                    default: return AI_EASY_TYPE;
                }
            }
        }

        /// <summary>
        /// Humans always get the human paint. Computer players get the paint for their difficulty,
        /// with Easy as the fallback.
        /// </summary>
        public Sprite GetSmallPaint(bool human, AIDifficulty difficulty)
        {
            if (human)
                return HumanSmallPaint;
            else
            {
                switch (difficulty)
                {
                    case AIDifficulty.Beginner: return EasySmallPaint;
                    case AIDifficulty.Intermediate: return MediumSmallPaint;
                    case AIDifficulty.Advanced: return HardSmallPaint;
                    case AIDifficulty.Expert: return ExpertSmallPaint;
                    default: return EasySmallPaint;
                }
            }
        }

        public void OnCloseClick()
        {
            Parent.Manager.PrivateGameQuitAlert(IsHost);
        }

        /// <summary>
        /// Counters are reset on every open so Update handles the room from the start: only the
        /// local player is online, and _allPlayerCount is 1 plus each active slot.
        /// </summary>
        public override void OnOpenPage()
        {
            _hasEntered = false;
            _acceptedPlayers.Clear();
            _allPlayerCount = 1;
            _onlinePlayerCount = 1;

            for (int i = 0; i < SelectedPersonalities.Count; i++)
            {
                _allPlayerCount += SelectedPersonalities[i].IsActive ? 1 : 0;
            }

            // Update takes over this visibility on its next frame and requires another player
            // online, so this only sets the state at open.
            PlayNowButton.gameObject.SetActive(IsHost);
        }

        public override void OnClosePage()
        {
            ChatView.DataSource.Clear();

            // Closing the page leaves the room if the player is still in it.
            if (PlatformManager.Instance.IsInGame)
            {
                PlatformManager.Instance.LeaveMatch();
            }
        }
    }
}
