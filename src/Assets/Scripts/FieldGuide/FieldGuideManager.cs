/*
 * Drives the main-menu book: an intro where the cover opens and the title page gives way to the
 * main menu, page-spread flips built from DOTween rotations, the local and online scrolls, and
 * several modal alerts. The Yes, No and OK handlers of those alerts branch on flags that were set
 * when the alert was opened. Start either shows the resume-multiplayer alert or runs the intro
 * coroutine. Once OnIntroComplete sets _initialized, Update polls PlatformManager each frame for
 * unread mail, paywall payment, password-reset results and game invitations. ChangeMenu is the
 * navigation entry point and may redirect to registration, restore an intercepted page or ask
 * before leaving an open matchmaker or lobby.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using DG.Tweening;
using TMPro;
using I2.Loc;

namespace Evo.FieldGuide
{
    /// <summary>
    /// A MonoBehaviour that owns navigation state for the whole book; pages, scrolls and alerts
    /// call back into its public methods rather than switching pages themselves.
    /// </summary>
    public class FieldGuideManager: MonoBehaviour
    {
        /// <summary>
        /// Parent for the paywall dialog that Start instantiates when the platform is locked.
        /// </summary>
        public RectTransform Canvas;

        #region Menu Scene
        /// <summary>
        /// Holds the Animator that receives the "Intro" and "Override" triggers; the Animator is
        /// enabled only during the intro and disabled again by OnIntroComplete.
        /// </summary>
        public RectTransform MenuSceneTransform;
        #endregion

        #region Field Guide
        [Header("Field Guide")]
        public RectTransform FieldGuideTransform;

        [Header("Fied Guide Main Menu Pages")]
        public FieldGuideTitlePage TitlePage;
        public FieldGuideMainMenu MainMenu;
        public FieldGuideAccount AccountManagement;
        public FieldGuideLinkedAccount LinkedAccounts;
        public FieldGuideFriends FriendsManagement;
        public FieldGuideFriendList FriendListOne;
        public FieldGuideFriendList FriendListTwo;
        public FieldGuideDiscoveries DiscoveryManagerment;
        public FieldGuideDiscoveryList DiscoveryListOne;
        public FieldGuideDiscoveryList DiscoveryListTwo;
        public FieldGuideRegistration AccountRegistration;
        public FieldGuideHelp HelpPage;
        public FieldGuideChat ChatPage;

        [Header("Field Guide Data")]
        public FieldGuidePages[] FieldGuidePages;
        public FieldGuideLocalScroll LocalScroll;
        public FieldGuideOnlineScroll OnlineScroll;

        [Header("Avatar Data")]
        public FieldGuidePlayerAvatar PlayerAvatar;
        public FieldGuidePlayerColor PlayerColor;
        public FieldGuideSpeciesAvatar SpeciesAvatar;
        public PlayerAvatarManager PlayerAvatars;
        public SpeciesAvatarManager SpeciesAvatars;

        [HideInInspector]
        public FieldGuidePageData CurrentFieldGuidePage;

        public RectTransform FrontCover;
        public RectTransform InsideFrontCover;
        public RectTransform InsideBackCover;
        /// <summary>
        /// Update shows this badge only while the mailbox's Unread count is above zero, and it
        /// rewrites UnreadCount every frame.
        /// </summary>
        public GameObject UnreadBadge;
        public TextMeshProUGUI UnreadCount;

        private Animator _animator;
        private bool _initialized;
        /// <summary>
        /// Open state of the two scrolls. The flip methods close whichever is open before turning a
        /// page; they test local first, so only one is closed per flip.
        /// </summary>
        private bool _isLocalScrollOpen;
        private bool _isOnlineScrollOpen;
        /// <summary>
        /// Set when a quit confirmation has been shown for leaving the matchmaker or private lobby,
        /// or by the private-game-left message. While it is set, ChangeMenu does not prompt again,
        /// and AlertYesButton closes the online scroll instead of returning to the online main
        /// view.
        /// </summary>
        private bool _leaveOnlineScroll;
        /// <summary>
        /// Shared by all three Set*Enabled methods, so it records only whether the last toggle was
        /// on or off, not which panel.
        /// </summary>
        private bool _isAvatarOpen;
        /// <summary>
        /// Sound names passed to MasterAudio by the animation-event and flip callbacks below.
        /// </summary>
        private const string SFX_BOOK_DROP = "Book Slam";
        private const string SFX_BOOK_OPEN = "Book Open";
        private const string SFX_BOOK_PAGE_FLIP = "Book Page Flip";

        [Header("Yes/No Alert")]
        public GameObject YesNoAlert;
        public Image YesNoTitle;
        public Localize YesNoText;
        public Button YesNoButtonNo;
        public Button YesNoButtonYes;
        /// <summary>
        /// Record which resume alert is showing. When both are false, the shared Yes/No dialog
        /// means a multiplayer rejoin or a quit confirmation, and AlertYesButton and AlertNoButton
        /// branch on that.
        /// </summary>
        private bool _resumeSingle;
        private bool _resumeSequence;

        [Header("Matchmaker Alert")]
        public GameObject MatchmakerAlert;
        public Localize MatchmakerAlertMessage;
        public Toggle MatchmakerDontShow;

        [Header("Message Alert")]
        public GameObject MessageAlert;
        public Localize MessageAlertText;
        public Button MessgaeAlertOk;

        [Header("Password Alert")]
        public GameObject PasswordAlert;
        public Image PasswordTitle;
        public Localize PasswordText;
        public TMP_InputField PasswordEmail;
        public Button PasswordNo;
        public Button PasswordYes;
        /// <summary>
        /// True from PasswordResetAlert until the request succeeds or the dialog is cancelled;
        /// while it is true, Update watches LinkedActionComplete and HasError.
        /// </summary>
        private bool _passwordReset;

        [Header("Disconnect Alert")]
        public GameObject DisconnectAlert;

        [Header("Game Invite Alert")]
        public GameInvitationDialog InviteDialog;

        [Header("Announcement Alert")]
        public GameObject AnnouncementAlert;
        public TextMeshProUGUI AnnouncementTitle;
        public TextMeshProUGUI AnnouncementMessage;

        [Header("Review Alert")]
        public GameObject ReviewAlert;
        public Button ReviewYes;

        /// <summary>
        /// Turned off at the end of both the animated intro and the override path.
        /// </summary>
        public GameObject OverrideCatch;

        [Header("Dust")]
        public ParticleSystem BookDust;

        /// <summary>
        /// A localization term whose translation is inserted in every Resources sprite path between
        /// the folder ("UI/Titles/" or "UI/Buttons/") and the asset name, so each language loads
        /// its own title and button art.
        /// </summary>
        const string IMAGE_PATH = "Image_Path";
        const string PASSWORD_RESET = "Password_Reset";
        const string PASSWORD_SENT = "Password_Sent";
        const string RESTART_SINGLE = "Restart_Single";
        const string RESTART_SEQUENCE = "Restart_Sequence";
        const string RESTART_MULTI = "Restart_Multi";
        const string QUIT_MATCHMAKER = "Quit_Matchmaker";
        const string QUIT_PRIVATE_GAME = "Quit_Private_Game";
        const string QUIT_PRIVATE_HOST = "Quit_Private_Host";
        const string QUIT_PRIVATE_LEFT = "Quit_Private_Host_Left";
        const string VERSION_MESSAGE = "Version_Message";
        /// <summary>
        /// Prefix for rank terms; SetRanking appends a two-digit rank number.
        /// </summary>
        const string RANK_NAME = "Rank_";
        const string GAME_COUNT_LABEL = "Games_Played";
        const string MATCHMAKER_TURN_ORDER = "Multiplayer_Turn_Order_Message";
        const string MATCHMAKER_SIMUL_PLAY = "Multiplayer_Simul_Play_Message";

        /// <summary>
        /// Each half of a flip takes PAGE_FLIP_TIME, so a whole flip takes about 0.3 s. When a
        /// scroll has to close first, the flip starts SCROLL_CLOSE_TIME later, about 0.8 s in
        /// total.
        /// </summary>
        private const float PAGE_FLIP_TIME = .15f;
        private const float SCROLL_CLOSE_TIME = .5f;
        #endregion

        #region Avatar
        /// <summary>
        /// Every widget in these lists mirrors one profile value; the Set* methods below write the
        /// same value into all of them.
        /// </summary>
        public System.Collections.Generic.List<ColorAvatar> PlayerAvatarImages = new System.Collections.Generic.List<ColorAvatar>();
        public System.Collections.Generic.List<UnityEngine.UI.Image> SpeciesAvatarImages = new System.Collections.Generic.List<UnityEngine.UI.Image>();
        public System.Collections.Generic.List<TextMeshProUGUI> PlayerNamesLabels = new System.Collections.Generic.List<TextMeshProUGUI>();
        public System.Collections.Generic.List<TMP_InputField> PlayerNamesFields = new System.Collections.Generic.List<TMP_InputField>();
        public System.Collections.Generic.List<TMP_InputField> PlayerEmailFields = new System.Collections.Generic.List<TMP_InputField>();
        public System.Collections.Generic.List<TextMeshProUGUI> RankingLabels = new System.Collections.Generic.List<TextMeshProUGUI>();
        public System.Collections.Generic.List<TextMeshProUGUI> GamesLabels = new System.Collections.Generic.List<TextMeshProUGUI>();

        /// <summary>
        /// Caches of what the widgets last displayed, used to skip repaints when nothing changed.
        /// Because they start at -1 and empty, a first call with -1 or an empty string leaves the
        /// widgets untouched.
        /// </summary>
        private int _displayedPlayerAvatar = -1;
        private int _displayedPlayerColor = -1;
        private int _displayedSpeciesAvatar = -1;
        private int _displayedSpeciesColor = -1;
        private string _displayedName = string.Empty;
        private string _displayedEmail = string.Empty;
        private int _displayedRank = -1;
        private int _displayedCount = -1;
        #endregion

        /// <summary>
        /// Page the player asked for (account or friends) while logged out. ChangeMenu sends them
        /// to registration instead and substitutes this page the first time they navigate to the
        /// main menu after logging in.
        /// </summary>
        private FieldGuidePageData _multiplayerInterceptedPage;
        /// <summary>
        /// Set when OpenOnlineScroll redirected a logged-out player to registration; the next
        /// main-menu navigation while logged in opens the online scroll instead of flipping.
        /// </summary>
        private bool _interceptMultiplayer;
        private bool _overrideIntro;
        /// <summary>
        /// GameID of the last invitation whose dialog was opened, so Update initializes the dialog
        /// once per invitation rather than every frame; it is cleared once the player is in the
        /// private game.
        /// </summary>
        private string _invitationID;

        /// <summary>
        /// Runs once. With an active online game, only the resume alert is shown and the intro
        /// waits for AlertNoButton; otherwise the intro coroutine starts at once.
        /// </summary>
        private void Start()
        {
            if (!PlatformManager.Instance.PlatformUnlocked)
            {
                // The paywall exists only while the platform is locked; ShowPaywall and Update
                // both treat a null _paywallDialog as nothing to do.
                _paywallDialog = Instantiate(Resources.Load<PaywallScreen>("ScriptedSequence/UI/Paywall"));
                _paywallDialog.MenuManager = this;
                // worldPositionStays is false, so the dialog takes its layout from the canvas
                // rather than keeping its world position.
                _paywallDialog.transform.SetParent(Canvas.transform, false);
            }

            _animator = MenuSceneTransform.GetComponent<Animator>();
            // Puts the book at its starting pose before the Animator takes over.
            FieldGuideTransform.localPosition = new Vector3(0.0f, 0.0f, -1200.0f);
            FieldGuideTransform.localEulerAngles = Vector3.zero;

            if (PlatformManager.Instance.HasActiveGame)
            {
                ResumeMultiAlert();
            }
            else
            {
                StartCoroutine(LoadFieldGuide());
            }
        }

        private void Update()
        {
            // Nothing is polled until the intro has finished and the book is interactive.
            if (!_initialized)
            {
                return;
            }

            UnreadBadge.SetActive(PlatformManager.Instance.Mailbox.Unread > 0);
            UnreadCount.text = PlatformManager.Instance.Mailbox.Unread.ToString();

            // The reference is cleared before the reload, so this branch fires only once.
            if (_paywallDialog != null && _paywallDialog.Paid)
            {
                _paywallDialog = null;
                PlatformManager.Instance.LoadMainMenu();
            }

            // On success, the password form is reset, the buttons hidden by YesPasswordReset
            // return and the "sent" message replaces the dialog. On error, only the buttons come
            // back; the dialog stays open and _passwordReset stays true, so the player can retry.
            if (_passwordReset && PlatformManager.Instance.LinkedActionComplete)
            {
                _passwordReset = false;
                PasswordEmail.text = string.Empty;
                PasswordAlert.SetActive(false);
                PasswordNo.gameObject.SetActive(true);
                PasswordYes.gameObject.SetActive(true);
                ShowPasswordResetAlert();
            }
            else if (_passwordReset && PlatformManager.Instance.HasError)
            {
                PasswordNo.gameObject.SetActive(true);
                PasswordYes.gameObject.SetActive(true);
            }

            // Equals is called on the new GameID with _invitationID as its argument, so a null
            // _invitationID counts as "different" and the first invitation opens the dialog.
            if (PlatformManager.Instance.CurrentInvitation != null && !PlatformManager.Instance.CurrentInvitation.GameID.Equals(_invitationID))
            {
                _invitationID = PlatformManager.Instance.CurrentInvitation.GameID;
                InviteDialog.InitializeDialog();
            }
            else if (_invitationID != null && PlatformManager.Instance.InPrivateGame)
            {
                _invitationID = null;
                OnlineScroll.OpenToMatchmaker = false;
                OnlineScroll.OpenToPrivateLobby = true;
                CloseLocalScroll();
                OpenOnlineScroll();
            }
        }

        /// <summary>
        /// Each alert method reuses the one YesNoAlert: it sets the resume flags, the localized
        /// text term and the title and button sprites. Discard and resume art mark this as the
        /// single-game resume prompt.
        /// </summary>
        public void ResumeSingleAlert()
        {
            _resumeSingle = true;
            _resumeSequence = false;
            YesNoAlert.SetActive(true);
            YesNoTitle.sprite = Resources.Load<Sprite>("UI/Titles/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Title_Resume_Game");
            YesNoText.SetTerm(RESTART_SINGLE);
            YesNoButtonNo.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Discard_Default");
            YesNoButtonNo.spriteState = new SpriteState { highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Discard_Hover") };
            YesNoButtonYes.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Resume_Default");
            YesNoButtonYes.spriteState = new SpriteState { highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Resume_Hover") };
        }

        /// <summary>
        /// Same as ResumeSingleAlert but flags a saved sequence, so No clears the saved sequence
        /// and opens the campaign map.
        /// </summary>
        public void ResumeSequenceAlert()
        {
            _resumeSingle = false;
            _resumeSequence = true;
            YesNoAlert.SetActive(true);
            YesNoTitle.sprite = Resources.Load<Sprite>("UI/Titles/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Title_Resume_Game");
            YesNoText.SetTerm(RESTART_SEQUENCE);
            YesNoButtonNo.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Discard_Default");
            YesNoButtonNo.spriteState = new SpriteState { highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Discard_Hover") };
            YesNoButtonYes.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Resume_Default");
            YesNoButtonYes.spriteState = new SpriteState { highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Resume_Hover") };
        }

        /// <summary>
        /// Both flags are cleared, so Yes rejoins the active game and No rejects the rejoin. A
        /// cancel button replaces discard because the online game is not deleted here.
        /// </summary>
        public void ResumeMultiAlert()
        {
            _resumeSingle = false;
            _resumeSequence = false;
            YesNoAlert.SetActive(true);
            YesNoTitle.sprite = Resources.Load<Sprite>("UI/Titles/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Title_Resume_Game");
            YesNoText.SetTerm(RESTART_MULTI);
            YesNoButtonNo.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Cancel_Default");
            YesNoButtonNo.spriteState = new SpriteState { highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Cancel_Hover") };
            YesNoButtonYes.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Resume_Default");
            YesNoButtonYes.spriteState = new SpriteState { highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Resume_Hover") };
        }

        /// <summary>
        /// Shown by ChangeMenu when the player tries to leave while the matchmaker is visible. With
        /// both flags false, Yes and No land in the online-scroll branches of the alert handlers.
        /// </summary>
        public void MatchmadeQuitAlert()
        {
            _resumeSingle = false;
            _resumeSequence = false;
            YesNoAlert.SetActive(true);
            YesNoTitle.sprite = Resources.Load<Sprite>("UI/Titles/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Title_Attention");
            YesNoText.SetTerm(QUIT_MATCHMAKER);
            YesNoButtonNo.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Matchmaker_Cancel_Default");
            YesNoButtonNo.spriteState = new SpriteState { highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Matchmaker_Cancel_Hover") };
            YesNoButtonYes.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_ImSure_Default");
            YesNoButtonYes.spriteState = new SpriteState { highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_ImSure_Hover") };
        }

        /// <summary>
        /// The host sees a different message term from a guest; the buttons are the same as for the
        /// matchmaker quit.
        /// </summary>
        public void PrivateGameQuitAlert(bool host)
        {
            _resumeSingle = false;
            _resumeSequence = false;
            YesNoAlert.SetActive(true);
            YesNoTitle.sprite = Resources.Load<Sprite>("UI/Titles/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Title_Attention");
            YesNoText.SetTerm(host ? QUIT_PRIVATE_HOST : QUIT_PRIVATE_GAME);
            YesNoButtonNo.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Matchmaker_Cancel_Default");
            YesNoButtonNo.spriteState = new SpriteState { highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Matchmaker_Cancel_Hover") };
            YesNoButtonYes.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_ImSure_Default");
            YesNoButtonYes.spriteState = new SpriteState { highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_ImSure_Hover") };
        }

        /// <summary>
        /// The don't-show toggle is reset to off each time the alert opens. The message depends on
        /// whether the saved matchmaker setting is simultaneous play or turn order.
        /// </summary>
        public void ShowMatchmakerAlert()
        {
            _resumeSingle = false;
            _resumeSequence = false;
            MatchmakerAlert.SetActive(true);
            MatchmakerDontShow.isOn = false;
            MatchmakerAlertMessage.SetTerm(PlatformManager.Instance.MatchmakerSimulPlaySave ? MATCHMAKER_SIMUL_PLAY : MATCHMAKER_TURN_ORDER);
        }

        /// <summary>
        /// ShowPasswordResetAlert, ShowOutOfDateAlert and ShowPrivateGameLeftAlert share one
        /// MessageAlert whose OK goes to AlertOkButton.
        /// </summary>
        public void ShowPasswordResetAlert()
        {
            MessageAlert.SetActive(true);
            MessageAlertText.SetTerm(PASSWORD_SENT);
            MessgaeAlertOk.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Got-It_Default");
            MessgaeAlertOk.spriteState = new SpriteState { highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Got-It_Hover") };
        }

        public void ShowOutOfDateAlert()
        {
            MessageAlert.SetActive(true);
            MessageAlertText.SetTerm(VERSION_MESSAGE);
            MessgaeAlertOk.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Got-It_Default");
            MessgaeAlertOk.spriteState = new SpriteState { highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Got-It_Hover") };
        }

        public void ShowPrivateGameLeftAlert()
        {
            // Marks the online scroll to be left; AlertOkButton clears this after closing the
            // lobby.
            _leaveOnlineScroll = true;
            MessageAlert.SetActive(true);
            MessageAlertText.SetTerm(QUIT_PRIVATE_LEFT);
            MessgaeAlertOk.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Got-It_Default");
            MessgaeAlertOk.spriteState = new SpriteState { highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Got-It_Hover") };
        }

        /// <summary>
        /// Reads the item at MainMenu.SelectedNews, so the selection must be a valid index into the
        /// news view's DataSource.
        /// </summary>
        public void ShowAnnouncementAlert()
        {
            AnnouncementAlert.SetActive(true);
            AnnouncementTitle.SetText(MainMenu.NewsView.DataSource[MainMenu.SelectedNews].Title);
            AnnouncementMessage.SetText(MainMenu.NewsView.DataSource[MainMenu.SelectedNews].Message);
        }

        /// <summary>
        /// Branches are tested in order, and the first match wins. A resume-single prompt over the
        /// matchmaker reloads the saved game. Any prompt over the matchmaker or lobby either closes
        /// the scroll (if leaving) or returns to the online main view. Otherwise the resume flags
        /// pick single reload, sequence reload or multiplayer rejoin.
        /// </summary>
        public void AlertYesButton()
        {
            YesNoAlert.SetActive(false);

            if (OnlineScroll.Matchmaker.Visible && _resumeSingle)
            {
                PlatformManager.Instance.ReloadSavedGame = true;
                LoadGameScene(new Vector3(-315.0f, 240.0f, -750.0f));
            }
            else if (OnlineScroll.Matchmaker.Visible || OnlineScroll.PrivateLobby.Visible)
            {
                if (_leaveOnlineScroll)
                {
                    _leaveOnlineScroll = false;
                    CloseOnlineScroll();
                }
                else
                {
                    OnlineScroll.OpenMain();
                }
            }
            else if (_resumeSingle)
            {
                // Clearing the sequence type makes the reload start a plain single game rather
                // than a sequence.
                PlatformManager.Instance.SelectedSequenceType = EvoSequence.SequenceType.None;
                PlatformManager.Instance.ReloadSavedGame = true;
                LoadGameScene(new Vector3(-315.0f, 240.0f, -750.0f));
            }
            else if (_resumeSequence)
            {
                PlatformManager.Instance.ReloadSavedSequence = true;
                LoadGameScene(new Vector3(-315.0f, 240.0f, -750.0f));
            }
            else
            {
                PlatformManager.Instance.RejoinGame();
                LoadGameScene(new Vector3(-315.0f, 240.0f, -750.0f));
            }
        }

        /// <summary>
        /// Mirrors AlertYesButton's branch order. Over the matchmaker, declining a single resume
        /// discards the save but still loads the play space.
        /// </summary>
        public void AlertNoButton()
        {
            YesNoAlert.SetActive(false);

            if (OnlineScroll.Matchmaker.Visible && _resumeSingle)
            {
                PlatformManager.Instance.SavedGame = null;
                LoadGameScene(new Vector3(-315.0f, 240.0f, -750.0f));
            }
            else if (OnlineScroll.Matchmaker.Visible || OnlineScroll.PrivateLobby.Visible)
            {
                // Stay on the current page
                _leaveOnlineScroll = false;
            }
            else if (_resumeSingle)
            {
                PlatformManager.Instance.SavedGame = null;
                LocalScroll.OpenQuickplay();
            }
            else if (_resumeSequence)
            {
                PlatformManager.Instance.SavedSequence = null;
                PlatformManager.Instance.SavedSequenceIndex = -1;
                PlatformManager.Instance.LoadCampaignMap();
            }
            else
            {
                // After declining the rejoin, a player on the registration page goes back to the
                // main menu; otherwise the intro that Start skipped runs now.
                PlatformManager.Instance.RejectRejoinRequest();
                if (CurrentFieldGuidePage.MenuName.Equals("Account Registration"))
                {
                    ChangeMenu(CurrentFieldGuidePage, MainMenu.PageData, true);
                }
                else
                {
                    StartCoroutine(LoadFieldGuide());
                }
            }
        }

        public void MatchmakerDontShowToggle(bool toggle)
        {
            PlatformManager.Instance.MatchmakerDontShow = toggle;
        }

        /// <summary>
        /// The matchmaker opens only after the player dismisses this alert.
        /// </summary>
        public void MatchmakerGotItButton()
        {
            MatchmakerAlert.SetActive(false);
            OnlineScroll.OpenMatchmaker();
        }

        /// <summary>
        /// Normally just dismisses the message. When the private lobby is visible, it also closes
        /// the online scroll and returns to the main menu unless already there, then clears the
        /// leave flag set by ShowPrivateGameLeftAlert.
        /// </summary>
        public void AlertOkButton()
        {
            if (OnlineScroll.PrivateLobby.Visible)
            {
                CloseOnlineScroll();

                if (!CurrentFieldGuidePage.MenuName.Equals(MainMenu.PageData.MenuName))
                {
                    ChangeMenu(CurrentFieldGuidePage, MainMenu.PageData, true);
                }

                _leaveOnlineScroll = false;
            }

            MessageAlert.SetActive(false);
        }

        public void PasswordResetAlert()
        {
            // Starts the polling in Update that reacts to the recovery request's result.
            _passwordReset = true;
            PasswordAlert.SetActive(true);
            PasswordTitle.sprite = Resources.Load<Sprite>("UI/Titles/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Title_Recover_PW");
            PasswordText.SetTerm(PASSWORD_RESET);
            PasswordNo.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Cancel_Default");
            PasswordNo.spriteState = new SpriteState { highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Cancel_Hover") };
            PasswordYes.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_ResetPW_Default");
            PasswordYes.spriteState = new SpriteState { highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_ResetPW_Hover") };
        }

        /// <summary>
        /// Both buttons are hidden while the request is pending; Update shows them again on success
        /// or error.
        /// </summary>
        public void YesPasswordReset()
        {
            PlatformManager.Instance.SendAccountRecoveryEmail(PasswordEmail.text);
            PasswordNo.gameObject.SetActive(false);
            PasswordYes.gameObject.SetActive(false);
        }

        public void NoPasswordReset()
        {
            _passwordReset = false;
            PasswordAlert.SetActive(false);
        }

        public void AnnouncementClose()
        {
            AnnouncementAlert.SetActive(false);
        }

        private PaywallScreen _paywallDialog;

        /// <summary>
        /// Does nothing once the platform is unlocked or after payment has cleared the dialog
        /// reference.
        /// </summary>
        public void ShowPaywall()
        {
            if (_paywallDialog != null)
            {
                _paywallDialog.OpenDialog();
            }
        }

        public void ShowReview()
        {
            ReviewAlert.SetActive(true);
            ReviewYes.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Got-It_Default");
            ReviewYes.spriteState = new SpriteState { highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Got-It_Hover") };
        }

        public void OnReviewYes()
        {
            ReviewAlert.SetActive(false);
            // Opens the store listing for this application's identifier.
            Application.OpenURL("https://play.google.com/store/apps/details?id=" + Application.identifier);
        }

        public void OnReviewNo()
        {
            ReviewAlert.SetActive(false);
        }

        /// <summary>
        /// Skips the intro: StopAllCoroutines ends LoadFieldGuide wherever it is, and the covers,
        /// title page and dust are set straight to their opened state. The title page becomes
        /// current, so OnIntroComplete can flip from it. The trigger is reset first so a pending
        /// "Intro" cannot fire after "Override".
        /// </summary>
        public void OverrideIntro()
        {
            StopAllCoroutines();
            _animator.enabled = true;
            _animator.ResetTrigger("Intro");
            _animator.SetTrigger("Override");
            FrontCover.gameObject.SetActive(false);
            InsideBackCover.gameObject.SetActive(true);
            InsideFrontCover.gameObject.SetActive(true);
            TitlePage.PageData.RightPage.gameObject.SetActive(true);
            BookDust.Stop();
            BookDust.Clear();
            CurrentFieldGuidePage = TitlePage.PageData;
            OnlineScroll.Matchmaker.CompassAnimator.SetTrigger("SlideIn");
            StartCoroutine(OverrideAnimation());
        }

        /// <summary>
        /// Waits a quarter second after hiding OverrideCatch, then finishes setup with animated
        /// false, so the main menu is raised without the cover's sibling ordering.
        /// </summary>
        private IEnumerator OverrideAnimation()
        {
            OverrideCatch.SetActive(false);
            yield return new WaitForSeconds(.25f);
            OnIntroComplete(false);
            yield return null;
        }

        /// <summary>
        /// Intro timeline: all pages are hidden, and the back cover is drawn first and the front
        /// cover last so only the closed book shows. After 2 s the intro animation and dust start;
        /// after 1.25 s more the front cover flips to the inside cover and the title page appears.
        /// After a final 2 s, setup completes, about 5.25 s in total.
        /// </summary>
        private IEnumerator LoadFieldGuide()
        {
            for (int i = 0; i < FieldGuidePages.Length; i++)
            {
                FieldGuidePages page = FieldGuidePages[i];

                if (page.PageData.RightPage != null)
                {
                    page.PageData.RightPage.gameObject.SetActive(false);
                }

                if (page.PageData.LeftPage != null)
                {
                    page.PageData.LeftPage.gameObject.SetActive(false);
                }
            }

            InsideBackCover.gameObject.SetActive(true);
            InsideBackCover.SetAsFirstSibling();
            InsideFrontCover.gameObject.SetActive(false);
            FrontCover.gameObject.SetActive(true);
            FrontCover.SetAsLastSibling();

            yield return new WaitForSeconds(2f); // Book Intro Delay

            _animator.enabled = true;
            _animator.SetTrigger("Intro");
            BookDust.Play();

            yield return new WaitForSeconds(1.25f);

            FlipOldCover(FrontCover, InsideFrontCover, true, true);
            TitlePage.PageData.RightPage.gameObject.SetActive(true);
            CurrentFieldGuidePage = TitlePage.PageData;

            yield return new WaitForSeconds(2f); // Cover Open Intro Delay
            OverrideCatch.SetActive(false);
            OnIntroComplete(true);
            yield return null;
        }

        /// <summary>
        /// Finishes the intro on both paths: it turns the Animator off, fills every profile widget
        /// from PlatformManager and either opens the online scroll or flips to the main menu.
        /// Update is enabled last.
        /// </summary>
        private void OnIntroComplete(bool animated)
        {
            _animator.enabled = false;

            // The out-of-date message is shown only to logged-in players.
            if (PlatformManager.Instance.IsLoggedIn && PlatformManager.Instance.OutOfDate)
            {
                ShowOutOfDateAlert();
            }

            SetPlayerAvatar(PlatformManager.Instance.ProfilePicture, PlatformManager.Instance.ProfileColor);
            SetSpeciesAvatar(PlatformManager.Instance.SelectedAvatar, PlatformManager.Instance.SelectedAvatarColor);
            SetName(PlatformManager.Instance.PlayerAlias);
            SetEmail(PlatformManager.Instance.Email);
            SetRanking(PlatformManager.Instance.StatRanking);
            SetGameCount(PlatformManager.Instance.StatGamesTotal);

            var page = MainMenu.PageData;

            if (!animated)
            {
                // On the override path, no cover flip has reordered siblings, so the main menu is
                // brought to the front explicitly.
                MainMenu.transform.SetAsLastSibling();
            }

            // A player returning to the matchmaker or already in a private game goes straight to
            // the online scroll on the title spread; everyone else sees the title page flip to the
            // main menu.
            if (PlatformManager.Instance.GoToMatchmaker || PlatformManager.Instance.InPrivateGame)
            {
                OnlineScroll.OpenToMatchmaker = PlatformManager.Instance.GoToMatchmaker;
                OnlineScroll.OpenToPrivateLobby = PlatformManager.Instance.InPrivateGame;
                OpenOnlineScroll();
            }
            else
            {
                FlipOldPage(CurrentFieldGuidePage, page, true);
                page.RightPage.gameObject.SetActive(true);
                CurrentFieldGuidePage = page;
            }

            if (PlatformManager.Instance.ShowReview)
            {
                ShowReview();
            }

            _initialized = true;
        }

        // Used to call from animation
        public void OnBookDrop()
        {
            MasterAudio.PlaySoundAndForget(SFX_BOOK_DROP);
        }

        /// <summary>
        /// Also used as the sound callback when a flip is marked as a cover.
        /// </summary>
        public void OnBookOpen()
        {
            MasterAudio.PlaySoundAndForget(SFX_BOOK_OPEN);
        }

        /// <summary>
        /// Also used as the sound callback for ordinary page flips.
        /// </summary>
        public void OnBookPageFlip()
        {
            MasterAudio.PlaySoundAndForget(SFX_BOOK_PAGE_FLIP);
        }

        /// <summary>
        /// Example: a logged-out player clicks Friends; Friends is stored and registration is shown
        /// instead. After login, the next request for the main menu becomes Friends and the store
        /// is cleared. The stored-page check comes before the _interceptMultiplayer check, so a
        /// pending page wins over reopening the online scroll.
        /// </summary>
        public void ChangeMenu(FieldGuidePageData currentPageData, FieldGuidePageData newPageData, bool rightToLeft)
        {
            if (!PlatformManager.Instance.IsLoggedIn && (newPageData.MenuName.Equals(AccountManagement.PageData.MenuName) || newPageData.MenuName.Equals(FriendsManagement.PageData.MenuName)))
            {
                _multiplayerInterceptedPage = newPageData;
                newPageData = AccountRegistration.PageData;
            }
            else if (PlatformManager.Instance.IsLoggedIn && newPageData.MenuName.Equals(MainMenu.PageData.MenuName) && _multiplayerInterceptedPage != null)
            {
                newPageData = _multiplayerInterceptedPage;
                _multiplayerInterceptedPage = null;
            }
            else if (PlatformManager.Instance.IsLoggedIn && newPageData.MenuName.Equals(MainMenu.PageData.MenuName) && _interceptMultiplayer)
            {
                _interceptMultiplayer = false;
                OnlineScroll.OpenToMatchmaker = false;
                OnlineScroll.OpenToPrivateLobby = false;
                OpenOnlineScroll();
                return;
            }

            // With the matchmaker or lobby open and no confirmation yet, this call shows the quit
            // alert and does not change pages; the alert's handlers decide what happens next.
            if (_isOnlineScrollOpen && !_leaveOnlineScroll && OnlineScroll.Matchmaker.Visible)
            {
                _leaveOnlineScroll = true;
                MatchmadeQuitAlert();
            }
            else if (_isOnlineScrollOpen && !_leaveOnlineScroll && OnlineScroll.PrivateLobby.Visible)
            {
                _leaveOnlineScroll = true;
                PrivateGameQuitAlert(OnlineScroll.PrivateLobby.IsHost);
            }
            else if (CurrentFieldGuidePage.MenuName.Equals(newPageData.MenuName))
            {
                if (_isLocalScrollOpen)
                {
                    LocalScroll.CloseScroll();
                    _isLocalScrollOpen = false;
                }
                else if (_isOnlineScrollOpen)
                {
                    OnlineScroll.CloseScroll();
                    _isOnlineScrollOpen = false;
                }

                return;
            }
            else
            {
                // Only the active spread's tab is enabled; either tab may be null.
                if (currentPageData.PageTab != null)
                {
                    currentPageData.PageTab.enabled = false;
                }

                if (newPageData.PageTab != null)
                {
                    newPageData.PageTab.enabled = true;
                }

                FlipOldPage(currentPageData, newPageData, rightToLeft);
                CurrentFieldGuidePage = newPageData;
            }
        }

        /// <summary>
        /// Treats the flip as an ordinary page turn, so the page-flip sound plays.
        /// </summary>
        public void FlipOldPage(FieldGuidePageData currentPageData, FieldGuidePageData newPageData, bool rightToLeft)
        {
            FlipOldPage(currentPageData, newPageData, rightToLeft, false);
        }

        /// <summary>
        /// First half of a page turn. Going right to left, the current right page rotates from 0 to
        /// 90 degrees on Y; going left to right, the left page rotates to -90. Its OnComplete
        /// starts FlipNewPage. The Sequence is not stored, so it plays under DOTween's default
        /// autoplay.
        /// </summary>
        public void FlipOldPage(FieldGuidePageData currentPageData, FieldGuidePageData newPageData, bool rightToLeft, bool isCover)
        {
            RectTransform oldPageToFlip = rightToLeft ? currentPageData.RightPage : currentPageData.LeftPage;

            // Sibling order only decides drawing among the children of one parent, so a page
            // nested under a container raises the container instead.
            if (oldPageToFlip.parent != FieldGuideTransform)
            {
                oldPageToFlip.parent.SetAsLastSibling();
            }
            else
            {
                oldPageToFlip.SetAsLastSibling();
            }

            oldPageToFlip.localEulerAngles = Vector3.zero;

            Sequence seq = DOTween.Sequence();

            float waitCloseScrollTime = 0f;

            // An open scroll is closed first, and both the rotation and its sound are inserted
            // into the sequence at SCROLL_CLOSE_TIME, so the page turns after the scroll is out of
            // the way.
            if (_isLocalScrollOpen)
            {
                LocalScroll.CloseScroll();
                waitCloseScrollTime = SCROLL_CLOSE_TIME;
                _isLocalScrollOpen = false;
            }
            else if (_isOnlineScrollOpen)
            {
                OnlineScroll.CloseScroll();
                waitCloseScrollTime = SCROLL_CLOSE_TIME;
                _isOnlineScrollOpen = false;
            }

            Tweener rotateOldPage = oldPageToFlip.DOLocalRotate(new Vector3(0f, rightToLeft ? 90 : -90, 0f), PAGE_FLIP_TIME).SetEase(Ease.OutCubic);
            rotateOldPage.OnComplete(() => FlipNewPage(currentPageData, newPageData, rightToLeft));

            seq.Insert(waitCloseScrollTime, rotateOldPage);
            if (isCover)
            {
                seq.InsertCallback(waitCloseScrollTime, OnBookOpen);
            }
            else {
                seq.InsertCallback(waitCloseScrollTime, OnBookPageFlip);
            }
        }

        /// <summary>
        /// Second half of a page turn, run when the old page is edge-on. Example, right to left:
        /// both old pages are hidden, the new left page starts at -90 and rotates back to 0, and
        /// the new right page appears flat at once beneath it.
        /// </summary>
        public void FlipNewPage(FieldGuidePageData currentPageData, FieldGuidePageData newPageData, bool rightToLeft)
        {
            RectTransform newPageToFlip = rightToLeft ? newPageData.LeftPage : newPageData.RightPage;
            RectTransform oppositePageForNew = rightToLeft ? newPageData.RightPage : newPageData.LeftPage;

            if (currentPageData.RightPage != null)
            {
                currentPageData.RightPage.gameObject.SetActive(false);
            }

            if (currentPageData.LeftPage != null)
            {
                currentPageData.LeftPage.gameObject.SetActive(false);
            }

            if (newPageToFlip.parent != FieldGuideTransform)
            {
                newPageToFlip.parent.SetAsLastSibling();
            }
            else
            {
                newPageToFlip.SetAsLastSibling();
            }

            newPageToFlip.localEulerAngles = new Vector3(0f, rightToLeft ? -90 : 90, 0f);
            newPageToFlip.gameObject.SetActive(true);

            oppositePageForNew.localEulerAngles = Vector3.zero;
            oppositePageForNew.gameObject.SetActive(true);
            Tweener rotateNewPage = newPageToFlip.DOLocalRotate(Vector3.zero, PAGE_FLIP_TIME).SetEase(Ease.InCubic);
        }

        /// <summary>
        /// Same two-stage turn as FlipOldPage but on two loose transforms instead of spreads; the
        /// intro uses it to turn FrontCover into InsideFrontCover.
        /// </summary>
        public void FlipOldCover(RectTransform oldPageToFlip, RectTransform newPageToFlip, bool rightToLeft, bool isCover)
        {
            if (oldPageToFlip.parent != FieldGuideTransform)
            {
                oldPageToFlip.parent.SetAsLastSibling();
            }
            else
            {
                oldPageToFlip.SetAsLastSibling();
            }

            oldPageToFlip.localEulerAngles = Vector3.zero;

            Sequence seq = DOTween.Sequence();

            float waitCloseScrollTime = 0f;

            if (_isLocalScrollOpen)
            {
                LocalScroll.CloseScroll();
                waitCloseScrollTime = SCROLL_CLOSE_TIME;
                _isLocalScrollOpen = false;
            }
            else if (_isOnlineScrollOpen)
            {
                OnlineScroll.CloseScroll();
                waitCloseScrollTime = SCROLL_CLOSE_TIME;
                _isOnlineScrollOpen = false;
            }

            Tweener rotateOldCover = oldPageToFlip.DOLocalRotate(new Vector3(0f, rightToLeft ? 90 : -90, 0f), PAGE_FLIP_TIME).SetEase(Ease.OutCubic);
            rotateOldCover.OnComplete(() => FlipNewCover(oldPageToFlip, newPageToFlip, rightToLeft));

            seq.Insert(waitCloseScrollTime, rotateOldCover);

            if (isCover)
            {
                seq.InsertCallback(waitCloseScrollTime, OnBookOpen);
            }
            else {
                seq.InsertCallback(waitCloseScrollTime, OnBookPageFlip);
            }
        }

        /// <summary>
        /// Only the outgoing cover is hidden, and there is no opposite page to reveal.
        /// </summary>
        public void FlipNewCover(RectTransform oldPageToFlip, RectTransform newPageToFlip, bool rightToLeft)
        {
            oldPageToFlip.gameObject.SetActive(false);

            if (newPageToFlip.parent != FieldGuideTransform)
            {
                newPageToFlip.parent.SetAsLastSibling();
            }
            else
            {
                newPageToFlip.SetAsLastSibling();
            }

            newPageToFlip.localEulerAngles = new Vector3(0f, rightToLeft ? -90 : 90, 0f);
            newPageToFlip.gameObject.SetActive(true);

            Tweener rotateNewPage = newPageToFlip.DOLocalRotate(Vector3.zero, PAGE_FLIP_TIME).SetEase(Ease.InCubic);
        }

        /// <summary>
        /// Open and close are idempotent: they act only when the tracked state differs, so repeated
        /// calls do not replay the scroll animation.
        /// </summary>
        public void OpenLocalScroll()
        {
            if (!_isLocalScrollOpen)
            {
                LocalScroll.OpenScroll();
                _isLocalScrollOpen = true;
            }
        }

        public void CloseLocalScroll()
        {
            if (_isLocalScrollOpen)
            {
                LocalScroll.CloseScroll();
                _isLocalScrollOpen = false;
            }
        }

        /// <summary>
        /// A logged-out player is sent to registration with _interceptMultiplayer set, so the
        /// scroll opens after login. If the scroll is already open and OpenToPrivateLobby is set,
        /// it switches to the lobby in place.
        /// </summary>
        public void OpenOnlineScroll()
        {
            if (!PlatformManager.Instance.IsLoggedIn)
            {
                _interceptMultiplayer = true;
                ChangeMenu(CurrentFieldGuidePage, AccountRegistration.PageData, true);
            }
            else if (!_isOnlineScrollOpen)
            {
                OnlineScroll.OpenScroll();
                _isOnlineScrollOpen = true;
            }
            else if (_isOnlineScrollOpen && OnlineScroll.OpenToPrivateLobby)
            {
                OnlineScroll.OpenPrivateLobby();
            }
        }

        /// <summary>
        /// When the scroll was opened directly to the matchmaker or lobby and the book is not on
        /// the main menu, both flags are cleared and the book flips back to the main menu. If it is
        /// already there, the flags stay set.
        /// </summary>
        public void CloseOnlineScroll()
        {
            if (_isOnlineScrollOpen)
            {
                OnlineScroll.CloseScroll();

                if (OnlineScroll.OpenToMatchmaker || OnlineScroll.OpenToPrivateLobby)
                {
                    if (!CurrentFieldGuidePage.MenuName.Equals(MainMenu.PageData.MenuName))
                    {
                        OnlineScroll.OpenToMatchmaker = false;
                        OnlineScroll.OpenToPrivateLobby = false;
                        ChangeMenu(CurrentFieldGuidePage, MainMenu.PageData, true);
                    }
                }

                _isOnlineScrollOpen = false;
            }
        }

        /// <summary>
        /// Because the flag is shared, enabling one panel while another is recorded as open does
        /// nothing, and disabling only touches the panel named here.
        /// </summary>
        public void SetSpeciesAvatarEnabled(bool enabled)
        {
            if (_isAvatarOpen != enabled)
            {
                SpeciesAvatar.gameObject.SetActive(enabled);
                _isAvatarOpen = enabled;
            }
        }

        public void SetPlayerAvatarEnabled(bool enabled)
        {
            if (_isAvatarOpen != enabled)
            {
                PlayerAvatar.gameObject.SetActive(enabled);
                _isAvatarOpen = enabled;
            }
        }

        public void SetPlayerColorEnabled(bool enabled)
        {
            if (_isAvatarOpen != enabled)
            {
                PlayerColor.gameObject.SetActive(enabled);
                _isAvatarOpen = enabled;
            }
        }

        /// <summary>
        /// True only while a Set* method runs, so any code run synchronously by the widget writes
        /// can tell these updates from player edits.
        /// </summary>
        public bool UpdatingPlayerValues { get; private set; }

        /// <summary>
        /// Repaints only when avatar or color changed. The color index supplies both the primary
        /// and the secondary color for every ColorAvatar.
        /// </summary>
        public void SetPlayerAvatar(int selectedAvatar, int selectedColor)
        {
            UpdatingPlayerValues = true;

            if (_displayedPlayerAvatar != selectedAvatar || _displayedPlayerColor != selectedColor)
            {
                _displayedPlayerAvatar = selectedAvatar;
                _displayedPlayerColor = selectedColor;

                for (int i = 0; i < PlayerAvatarImages.Count; i++)
                {
                    PlayerAvatarImages[i].SetAvatar(
                        PlayerAvatars.GetAvatarSprite(_displayedPlayerAvatar),
                        PlayerAvatars.GetPrimaryColor(_displayedPlayerColor),
                        PlayerAvatars.GetSecondaryColor(_displayedPlayerColor));
                }
            }

            UpdatingPlayerValues = false;
        }

        public void SetSpeciesAvatar(int selectedAvatar, int selectedColor)
        {
            UpdatingPlayerValues = true;

            if (_displayedSpeciesAvatar != selectedAvatar || _displayedSpeciesColor != selectedColor)
            {
                _displayedSpeciesAvatar = selectedAvatar;
                _displayedSpeciesColor = selectedColor;

                for (int i = 0; i < SpeciesAvatarImages.Count; i++)
                {
                    // Species avatars are always looked up with AvatarType.Omnivore, and the color
                    // index selects the sprite variant.
                    SpeciesAvatarImages[i].sprite = SpeciesAvatars.GetAvatarSprite(_displayedSpeciesAvatar, AvatarType.Omnivore, _displayedSpeciesColor);
                }
            }

            UpdatingPlayerValues = false;
        }

        public void SetName(string selectedName)
        {
            UpdatingPlayerValues = true;

            // Writes both the read-only labels and the editable name fields so they stay in step.
            if (_displayedName != selectedName)
            {
                _displayedName = selectedName;

                for (int i = 0; i < PlayerNamesLabels.Count; i++)
                {
                    PlayerNamesLabels[i].text = _displayedName;
                }

                for (int i = 0; i < PlayerNamesFields.Count; i++)
                {
                    PlayerNamesFields[i].text = _displayedName;
                }
            }

            UpdatingPlayerValues = false;
        }

        public void SetRanking(int selectedRank)
        {
            UpdatingPlayerValues = true;

            if (_displayedRank != selectedRank)
            {
                _displayedRank = selectedRank;

                for (int i = 0; i < RankingLabels.Count; i++)
                {
                    // Ranks below 10 get a leading zero: rank 7 looks up "Rank_07" and rank 12
                    // looks up "Rank_12".
                    RankingLabels[i].text = LocalizationManager.GetTermTranslation(RANK_NAME + (_displayedRank < 10 ? "0" : string.Empty) + _displayedRank);
                }
            }

            UpdatingPlayerValues = false;
        }

        public void SetGameCount(int selectedCount)
        {
            UpdatingPlayerValues = true;

            if (_displayedCount != selectedCount)
            {
                _displayedCount = selectedCount;

                for (int i = 0; i < GamesLabels.Count; i++)
                {
                    // The count is written before the translated label with a space between, so 5
                    // games reads "5 " followed by the translation.
                    GamesLabels[i].text = selectedCount + " " + LocalizationManager.GetTermTranslation(GAME_COUNT_LABEL);
                }
            }

            UpdatingPlayerValues = false;
        }

        public void SetEmail(string selectedEmail)
        {
            UpdatingPlayerValues = true;

            if (_displayedEmail != selectedEmail)
            {
                _displayedEmail = selectedEmail;

                for (int i = 0; i < PlayerEmailFields.Count; i++)
                {
                    PlayerEmailFields[i].text = _displayedEmail;
                }
            }

            UpdatingPlayerValues = false;
        }

        /// <summary>
        /// Always hands off to PlatformManager to load the play space.
        /// </summary>
        public void LoadGameScene(Vector3 cameraTweenVector)
        {
            PlatformManager.Instance.LoadPlaySpace();
        }
    }
}
