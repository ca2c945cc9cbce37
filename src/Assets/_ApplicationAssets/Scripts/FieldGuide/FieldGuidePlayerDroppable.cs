/*
 * Drives one player slot in the field guide lobby screens, showing a human (a friend or an
 * accepted-invitation participant), an AI, or an empty placeholder. The owner sets Human,
 * FriendIndex, FriendID, Difficulty, Personality and one parent reference, then calls
 * ActivateDroppable; UpdateDroppable refreshes a human slot's name, avatar and presence later.
 * Dropped AI or friend draggables become add or replace requests on the parent, depending on
 * whether the slot already shows a player. Every lookup helper checks SPParent, then MPParent,
 * then LParent, and uses the first one set. With no parent set, the helpers return an empty
 * string, null or white.
 */
using Core.API;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Evo.FieldGuide
{
    public class FieldGuidePlayerDroppable : MonoBehaviour, IDropHandler
    {
        public TextMeshProUGUI PlayerName;

        public I2.Loc.Localize PlayerTypeText;

        public ColorAvatar PlayerAvatar;

        public Image PlayerBox, PlayerTypePaint;

        public RectTransform PlayerPaintMask;

        /// <summary>
        /// The empty placeholder is hidden by turning its color clear rather than deactivating it,
        /// so it stays in the layout.
        /// </summary>
        public Image EmptyPlayer;

        public I2.Loc.Localize EmptyText;

        public Button RemoveButton;

        public Animator RemoveAnimator;

        public ParticleSystem Glow, Action, Dust;

        /// <summary>
        /// Set by ActivateDroppable and DeactivateDroppable; UpdateDroppable does nothing while
        /// this is false.
        /// </summary>
        public bool IsActive { get; private set; }

        /// <summary>
        /// Gates removal, drag glow and drops. It also decides whether presence comes from live
        /// friend data or from match membership.
        /// </summary>
        [HideInInspector]
        public bool Interactable;

        [HideInInspector]
        public int PlayerIndex;

        [HideInInspector]
        public bool Human;

        /// <summary>
        /// -1, -2 and -3 select the accepted invitation's host, player one and player two. Any
        /// value of zero or above only sends UpdateDroppable to a search of Friends by FriendID.
        /// </summary>
        [HideInInspector]
        public int FriendIndex;

        /// <summary>
        /// Compared with each friend's PlayFabID and looked up in MatchIDs; it is not used when
        /// FriendIndex is negative and the slot is interactable.
        /// </summary>
        [HideInInspector]
        public string FriendID;

        [HideInInspector]
        public AIDifficulty Difficulty;

        [HideInInspector]
        public AIPersonality Personality;

        /// <summary>
        /// Only one of SPParent, MPParent and LParent is expected to be set. Where more than one is
        /// set, SPParent wins, then MPParent.
        /// </summary>
        [HideInInspector]
        public FieldGuideQuickPlay SPParent;

        [HideInInspector]
        public FieldGuideMultiplayer MPParent;

        [HideInInspector]
        public FieldGuidePrivateLobby LParent;

        [HideInInspector]
        public Animator DroppableAnimator;

        GameObject _glowObject;

        /// <summary>
        /// Caches the Animator on this same object and the glow particle object that the drag
        /// handlers toggle.
        /// </summary>
        void Awake()
        {
            DroppableAnimator = GetComponent<Animator>();

            _glowObject = Glow.gameObject;
        }

        /// <summary>
        /// Reads Human, Difficulty, Personality and the friend fields, so they must be assigned
        /// before this call.
        /// </summary>
        public void ActivateDroppable()
        {
            IsActive = true;

            PlayerName.gameObject.SetActive(true);

            PlayerAvatar.gameObject.SetActive(true);

            PlayerPaintMask.gameObject.SetActive(true);

            PlayerBox.gameObject.SetActive(true);

            EmptyPlayer.color = Color.clear;

            EmptyText.gameObject.SetActive(false);

            // The remove button is shown only when the slot is interactable.
            RemoveButton.gameObject.SetActive(Interactable);

            // The paint sprite is chosen before branching, so both human and AI slots get one.
            PlayerTypePaint.sprite = GetSmallPaint(Human, Difficulty);

            if (Human)
            {
                // Human slots share UpdateDroppable's logic so that later presence refreshes
                // render the same way.
                UpdateDroppable();
            }
            else
            {
                // AI slots take their name from a localization term and their avatar and colors
                // from the difficulty and personality pair. They are always shown as online and
                // not busy.
                PlayerName.text = I2.Loc.LocalizationManager.GetTermTranslation(GetNameKey(Difficulty, Personality));
                PlayerAvatar.SetAvatar(GetAIAvatarSprite(Difficulty, Personality), GetAIPrimaryColor(Difficulty, Personality), GetAISecondaryColor(Difficulty, Personality));
                PlayerAvatar.Offline = false;
                PlayerAvatar.Busy = false;
                PlayerTypeText.SetTerm(GetTypeKey(PlayerIndex, false, false, false, Difficulty));
            }
        }

        /// <summary>
        /// Has no effect on AI slots or inactive slots, so it can be called on every slot whenever
        /// friend or match data changes.
        /// </summary>
        public void UpdateDroppable()
        {
            if (IsActive && Human)
            {
                if (FriendIndex < 0)
                {
                    PlayerName.text = GetName(FriendIndex);

                    PlayerAvatar.SetAvatar(GetAvatarSprite(FriendIndex), GetPrimaryColor(FriendIndex), GetSecondaryColor(FriendIndex));

                    // An interactable invitation slot always shows as online and not busy.
                    if (Interactable)
                    {
                        PlayerAvatar.Offline = false;

                        PlayerAvatar.Busy = false;

                        PlayerTypeText.SetTerm(GetTypeKey(PlayerIndex, true, true, false, Difficulty));
                    }
                    else
                    {
                        // Online here means FriendID is in MatchIDs, and busy is always false. The
                        // avatar's Offline and Busy flags are left as they were.
                        PlayerTypeText.SetTerm(GetTypeKey(PlayerIndex, true, PlatformManager.Instance.MatchIDs.Contains(FriendID), false, Difficulty));
                    }
                }
                else
                {
                    // A linear search by FriendID. If no friend matches, the name, avatar and type
                    // text keep their previous values.
                    for (int i = 0; i < PlatformManager.Instance.Friends.Count; i++)
                    {
                        if (PlatformManager.Instance.Friends[i].PlayFabID.Equals(FriendID))
                        {
                            PlayerName.text = GetName(i);

                            PlayerAvatar.SetAvatar(GetAvatarSprite(i), GetPrimaryColor(i), GetSecondaryColor(i));

                            if (Interactable)
                            {
                                PlayerAvatar.Offline = !PlatformManager.Instance.Friends[i].Online;

                                PlayerAvatar.Busy = PlatformManager.Instance.Friends[i].Busy;

                                PlayerTypeText.SetTerm(GetTypeKey(PlayerIndex, true, PlatformManager.Instance.Friends[i].Online, PlatformManager.Instance.Friends[i].Busy, Difficulty));
                            }
                            else
                            {
                                PlayerTypeText.SetTerm(GetTypeKey(PlayerIndex, true, PlatformManager.Instance.MatchIDs.Contains(FriendID), false, Difficulty));
                            }

                            // Stops at the first friend whose PlayFabID matches.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only hides the visuals and plays the dust effect. Human, FriendID, Difficulty and the
        /// other slot data keep their values until the owner overwrites them.
        /// </summary>
        public void DeactivateDroppable()
        {
            IsActive = false;

            Dust.Play();

            PlayerName.gameObject.SetActive(false);

            PlayerAvatar.gameObject.SetActive(false);

            PlayerPaintMask.gameObject.SetActive(false);

            PlayerBox.gameObject.SetActive(false);

            EmptyPlayer.color = Color.white;

            EmptyText.gameObject.SetActive(true);

            RemoveButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Only the SPParent and MPParent paths handle removal; with only LParent set, this does
        /// nothing.
        /// </summary>
        public void OnRemovePlayer()
        {
            if (!Interactable) { return; }

            if (SPParent != null)
            {
                SPParent.RemoveAI(PlayerIndex);
            }
            else if (MPParent != null)
            {
                MPParent.RemovePlayer(PlayerIndex);
            }
        }

        /// <summary>
        /// Drag-glow toggles. They are plain public methods, not event-system interfaces, so
        /// something else has to call them.
        /// </summary>
        public void OnBeginDrag()
        {
            if (!Interactable) { return; }

            _glowObject.SetActive(true);
        }

        public void OnEndDrag()
        {
            if (!Interactable) { return; }

            _glowObject.SetActive(false);
        }

        /// <summary>
        /// Occupancy is read from whether PlayerName is active, which ActivateDroppable and
        /// DeactivateDroppable switch.
        /// </summary>
        public void OnDrop(PointerEventData dropData)
        {
            if (!Interactable) { return; }

            FieldGuideAIDraggable ai = dropData.pointerDrag.GetComponent<FieldGuideAIDraggable>();

            FieldGuideFriendDraggable friend = dropData.pointerDrag.GetComponent<FieldGuideFriendDraggable>();

            // A locked AI draggable is ignored as an AI. If the same object also carries a friend
            // draggable, it falls through to the friend branch.
            if (ai != null && !ai.Locked)
            {
                if (PlayerName.gameObject.activeSelf)
                {
                    if (SPParent != null)
                    {
                        SPParent.ReplaceAI(PlayerIndex, ai.Difficulty, ai.Personality);
                    }
                    else if (MPParent != null)
                    {
                        MPParent.ReplaceAI(PlayerIndex, ai.Difficulty, ai.Personality);
                    }
                }
                else
                {
                    // The glow is hidden before adding because the slot is becoming occupied. The
                    // replace path leaves the glow as it is.
                    OnEndDrag();

                    if (SPParent != null)
                    {
                        SPParent.AddAI(ai.Difficulty, ai.Personality);
                    }
                    else if (MPParent != null)
                    {
                        MPParent.AddAI(ai.Difficulty, ai.Personality);
                    }
                }
            }
            else if (friend != null)
            {
                // Friend drops act only under MPParent; quick play and private lobby slots ignore
                // them.
                if (PlayerName.gameObject.activeSelf)
                {
                    if (MPParent != null)
                    {
                        MPParent.ReplaceFriend(PlayerIndex, friend.FriendIndex);
                    }
                }
                else
                {
                    OnEndDrag();

                    if (MPParent != null)
                    {
                        MPParent.AddFriend(friend.FriendIndex);
                    }
                }
            }
        }

        /// <summary>
        /// For example, -2 returns the invitation's PlayerOneName and 3 returns
        /// Friends[3].DisplayName. Any index that is not -1, -2 or -3 goes straight into Friends.
        /// </summary>
        public string GetName(int friendIndex)
        {
            switch (friendIndex)
            {
                case -1: return PlatformManager.Instance.AcceptedInvitation.HostName;

                case -2: return PlatformManager.Instance.AcceptedInvitation.PlayerOneName;

                case -3: return PlatformManager.Instance.AcceptedInvitation.PlayerTwoName;

                default: return PlatformManager.Instance.Friends[friendIndex].DisplayName;
            }
        }

        /// <summary>
        /// Returns an empty string when no parent is set.
        /// </summary>
        public string GetNameKey(AIDifficulty difficulty, AIPersonality personality)
        {
            if (SPParent != null)
            {
                return SPParent.GetNameKey(difficulty, personality);
            }
            else if (MPParent != null)
            {
                return MPParent.GetNameKey(difficulty, personality);
            }
            else if (LParent != null)
            {
                return LParent.GetNameKey(difficulty, personality);
            }

            return string.Empty;
        }

        /// <summary>
        /// Each parent takes a different subset of the arguments: SPParent uses only difficulty,
        /// MPParent ignores index, and LParent ignores busy.
        /// </summary>
        public string GetTypeKey(int index, bool human, bool online, bool busy, AIDifficulty difficulty)
        {
            if (SPParent != null)
            {
                return SPParent.GetTypeKey(difficulty);
            }
            else if (MPParent != null)
            {
                return MPParent.GetTypeKey(human, online, busy, difficulty);
            }
            else if (LParent != null)
            {
                return LParent.GetTypeKey(index, human, online, difficulty);
            }

            return string.Empty;
        }

        /// <summary>
        /// Only the LParent branch maps -1, -2 and -3 to invitation avatars. The SPParent and
        /// MPParent branches always index Friends with friendIndex.
        /// </summary>
        public Sprite GetAvatarSprite(int friendIndex)
        {
            if (SPParent != null)
            {
                return SPParent.Parent.Manager.PlayerAvatars.GetAvatarSprite(PlatformManager.Instance.Friends[friendIndex].PlayerAvatar);
            }
            else if (MPParent != null)
            {
                return MPParent.Parent.Manager.PlayerAvatars.GetAvatarSprite(PlatformManager.Instance.Friends[friendIndex].PlayerAvatar);
            }
            else if (LParent != null)
            {
                switch (friendIndex)
                {
                    case -1: return LParent.Parent.Manager.PlayerAvatars.GetAvatarSprite(PlatformManager.Instance.AcceptedInvitation.HostAvatar);

                    case -2: return LParent.Parent.Manager.PlayerAvatars.GetAvatarSprite(PlatformManager.Instance.AcceptedInvitation.PlayerOneAvatar);

                    case -3: return LParent.Parent.Manager.PlayerAvatars.GetAvatarSprite(PlatformManager.Instance.AcceptedInvitation.PlayerTwoAvatar);

                    default: return LParent.Parent.Manager.PlayerAvatars.GetAvatarSprite(PlatformManager.Instance.Friends[friendIndex].PlayerAvatar);
                }
            }

            return null;
        }

        /// <summary>
        /// The friend's single PlayerColor feeds both this primary lookup and GetSecondaryColor.
        /// The invitation mapping applies only under LParent, as in GetAvatarSprite.
        /// </summary>
        public Color GetPrimaryColor(int friendIndex)
        {
            if (SPParent != null)
            {
                return SPParent.Parent.Manager.PlayerAvatars.GetPrimaryColor(PlatformManager.Instance.Friends[friendIndex].PlayerColor);
            }
            else if (MPParent != null)
            {
                return MPParent.Parent.Manager.PlayerAvatars.GetPrimaryColor(PlatformManager.Instance.Friends[friendIndex].PlayerColor);
            }
            else if (LParent != null)
            {
                switch (friendIndex)
                {
                    case -1: return LParent.Parent.Manager.PlayerAvatars.GetPrimaryColor(PlatformManager.Instance.AcceptedInvitation.HostColor);

                    case -2: return LParent.Parent.Manager.PlayerAvatars.GetPrimaryColor(PlatformManager.Instance.AcceptedInvitation.PlayerOneColor);

                    case -3: return LParent.Parent.Manager.PlayerAvatars.GetPrimaryColor(PlatformManager.Instance.AcceptedInvitation.PlayerTwoColor);

                    default: return LParent.Parent.Manager.PlayerAvatars.GetPrimaryColor(PlatformManager.Instance.Friends[friendIndex].PlayerColor);
                }
            }

            return Color.white;
        }

        /// <summary>
        /// Mirrors GetPrimaryColor, including the invitation mapping under LParent and the white
        /// fallback.
        /// </summary>
        public Color GetSecondaryColor(int friendIndex)
        {
            if (SPParent != null)
            {
                return SPParent.Parent.Manager.PlayerAvatars.GetSecondaryColor(PlatformManager.Instance.Friends[friendIndex].PlayerColor);
            }
            else if (MPParent != null)
            {
                return MPParent.Parent.Manager.PlayerAvatars.GetSecondaryColor(PlatformManager.Instance.Friends[friendIndex].PlayerColor);
            }
            else if (LParent != null)
            {
                switch (friendIndex)
                {
                    case -1: return LParent.Parent.Manager.PlayerAvatars.GetSecondaryColor(PlatformManager.Instance.AcceptedInvitation.HostColor);

                    case -2: return LParent.Parent.Manager.PlayerAvatars.GetSecondaryColor(PlatformManager.Instance.AcceptedInvitation.PlayerOneColor);

                    case -3: return LParent.Parent.Manager.PlayerAvatars.GetSecondaryColor(PlatformManager.Instance.AcceptedInvitation.PlayerTwoColor);

                    default: return LParent.Parent.Manager.PlayerAvatars.GetSecondaryColor(PlatformManager.Instance.Friends[friendIndex].PlayerColor);
                }
            }

            return Color.white;
        }

        /// <summary>
        /// Every parent passes 0 as the third argument, so all AI slots ask for the same avatar
        /// variant for a given difficulty and personality.
        /// </summary>
        public Sprite GetAIAvatarSprite(AIDifficulty difficulty, AIPersonality personality)
        {
            if (SPParent != null)
            {
                return SPParent.Parent.Manager.PlayerAvatars.GetAIAvatarSprite(difficulty, personality, 0);
            }
            else if (MPParent != null)
            {
                return MPParent.Parent.Manager.PlayerAvatars.GetAIAvatarSprite(difficulty, personality, 0);
            }
            else if (LParent != null)
            {
                return LParent.Parent.Manager.PlayerAvatars.GetAIAvatarSprite(difficulty, personality, 0);
            }

            return null;
        }

        /// <summary>
        /// Resolves the AI primary color from the difficulty and personality pair, returning white
        /// when no parent is set.
        /// </summary>
        public Color GetAIPrimaryColor(AIDifficulty difficulty, AIPersonality personality)
        {
            if (SPParent != null)
            {
                return SPParent.Parent.Manager.PlayerAvatars.GetAIPrimaryColor(difficulty, personality);
            }
            else if (MPParent != null)
            {
                return MPParent.Parent.Manager.PlayerAvatars.GetAIPrimaryColor(difficulty, personality);
            }
            else if (LParent != null)
            {
                return LParent.Parent.Manager.PlayerAvatars.GetAIPrimaryColor(difficulty, personality);
            }

            return Color.white;
        }

        public Color GetAISecondaryColor(AIDifficulty difficulty, AIPersonality personality)
        {
            if (SPParent != null)
            {
                return SPParent.Parent.Manager.PlayerAvatars.GetAISecondaryColor(difficulty, personality);
            }
            else if (MPParent != null)
            {
                return MPParent.Parent.Manager.PlayerAvatars.GetAISecondaryColor(difficulty, personality);
            }
            else if (LParent != null)
            {
                return LParent.Parent.Manager.PlayerAvatars.GetAISecondaryColor(difficulty, personality);
            }

            return Color.white;
        }

        /// <summary>
        /// SPParent chooses by difficulty alone. MPParent and LParent also receive the human flag.
        /// </summary>
        public Sprite GetSmallPaint(bool human, AIDifficulty difficulty)
        {
            if (SPParent != null)
            {
                return SPParent.GetSmallPaint(difficulty);
            }
            else if (MPParent != null)
            {
                return MPParent.GetSmallPaint(human, difficulty);
            }
            else if (LParent != null)
            {
                return LParent.GetSmallPaint(human, difficulty);
            }

            return null;
        }
    }
}
