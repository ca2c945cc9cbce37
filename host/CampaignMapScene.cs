// The CampaignMap scene (the island with its 25 watering holes, base camp and boat, the map's HUD) and the campaign's
// prefabs under ScriptedSequence/UI/, as their scene and prefab files would hold them: only what the jobs' code touches.
using System;
using DarkTonic.MasterAudio;
using EvoSequence;
using Evo.PlaySpace;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Evolution.Host
{
    /// <summary>
    /// Registers the campaign's three scenes and five prefabs by name, each with a builder method.
    /// Each builder makes a tree of objects whose components are wired to one another and to button
    /// listeners.
    /// </summary>
    public static class CampaignMapScene
    {
        /// <summary>
        /// These scene names are the registration keys used in Register.
        /// </summary>
        public const string CampaignMap = "CampaignMap", ChoiceSequence = "ChoiceSequence", DemoEnding = "DemoEnding";
        /// <summary>
        /// This is the length given to the trailer's video clip in BuildTrailerViewer.
        /// </summary>
        public const float TrailerLength = 60f;

        /// <summary>
        /// Only passes the builders as delegates under their names; none of them runs here.
        /// </summary>
        public static void Register()
        {
            SceneManager.RegisterScene(CampaignMap, BuildCampaignMap);
            SceneManager.RegisterScene(ChoiceSequence, BuildChoiceSequence);
            SceneManager.RegisterScene(DemoEnding, BuildDemoEnding);
            Resources.RegisterPrefab("ScriptedSequence/UI/TrailerViewer", BuildTrailerViewer);
            Resources.RegisterPrefab("ScriptedSequence/UI/CampaignInitial", BuildCampaignInitial);
            Resources.RegisterPrefab("ScriptedSequence/UI/CampaignEnding", BuildCampaignEnding);
            Resources.RegisterPrefab("ScriptedSequence/UI/Onboarding", BuildOnboarding);
            Resources.RegisterPrefab("ScriptedSequence/UI/SequenceOption", BuildSequenceOption);
            SequenceUI.Register();
            // The trailer's song raises the custom event that its viewer waits for
            MasterAudio.SetSongStartedCustomEvent("Trailer", "OnSongStarted");
        }

        #region Scenes

        /// <summary>
        /// Builds the map scene: a root with CampaignMapInteractions, three paths, 25 watering
        /// holes, the base camp, the boat, and the HUD with its dialogs and settings.
        /// </summary>
        private static void BuildCampaignMap()
        {
            // The map's camera is orthographic and sits back at z = -10 from the map objects at z
            // = 0.
            var cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
            cameraObject.transform.position = new Vector3(0f, 0f, -10f);
            cameraObject.AddComponent<Camera>().orthographic = true;
            // An EventSystem in the scene lets the HUD's UI buttons receive clicks.
            new GameObject("EventSystem").AddComponent<EventSystem>();

            // The root stays inactive so that CampaignMapInteractions does not wake before all its
            // fields are set. It is activated as the builder's last step.
            GameObject root = Inactive("CampaignMap", null, false);
            var map = root.AddComponent<CampaignMapInteractions>();
            map.CampaignMapRenderer = root.AddComponent<MeshRenderer>();
            map.TravelTime = 1.5f;
            map.TimeToWaitBeforeDrawingPath = 0.5f;
            map.PanSpeed = 0.01f;

            GameObject paths = Node(root, "Paths", false);
            map.PathRenderers = new MeshRenderer[3];
            // There are three path renderers, and PathRenderer starts as the first of them.
            for (int i = 0; i < 3; i++) map.PathRenderers[i] = Node(paths, "Path" + i, false).AddComponent<MeshRenderer>();
            map.PathRenderer = map.PathRenderers[0];

            GameObject holes = Node(root, "WateringHoles", false);
            map.WateringHoles = new global::System.Collections.Generic.List<CampaignMapInteractableObject>();
            for (int i = 0; i < 25; i++)
            {
                // The holes form a 5 × 5 grid. Column i % 5 gives x from -6 to 6 in steps of 3,
                // and row i / 5 gives y from -7 to 7 in steps of 3.5. For example, i = 7 is column
                // 2, row 1, so it sits at (0, -3.5).
                var position = new Vector3(-6f + i % 5 * 3f, -7f + i / 5 * 3.5f, 0f);
                // Names run from 00 to 24. PathPercent is (i + 1) / 26, so hole 0 gets 1/26, hole
                // 24 gets 25/26 and i = 7 gets 8/26.
                map.WateringHoles.Add(Place(holes, i.ToString("00"), CampaignMapInteractableObject.CampaignMapInteractableObjectTypes.WateringHole, position, (i + 1) / 26f));
            }
            // The base camp's 5/26 equals hole 4's PathPercent, and the boat's 0 lies before every
            // hole.
            map.BaseCamp = Place(root, "BaseCamp", CampaignMapInteractableObject.CampaignMapInteractableObjectTypes.BaseCamp, new Vector3(-4.5f, -5f, 0f), 5f / 26f);
            map.Boat = Place(root, "Boat", CampaignMapInteractableObject.CampaignMapInteractableObjectTypes.Boat, new Vector3(-7.5f, -8.5f, 0f), 0f);
            map.CampaignBoat = Node(root, "CampaignBoat", false).transform;
            map.CampaignBoatStartingPoint = Node(root, "BoatStart", false).transform;
            map.CampaignBoatDestination = Node(root, "BoatDestination", false).transform;

            // The HUD
            GameObject hud = Node(root, "CampaignHUD");
            map.HUDCanvas = hud.AddComponent<Canvas>();
            map.RatioController = hud.AddComponent<AspectRatioFitter>();
            // Each Button call wires a click to the named method of the given component through a
            // Listener; nameof only supplies the method's name as a string.
            map.BackButton = Button(hud, "BackButton", map, nameof(CampaignMapInteractions.OnBackToMainMenu));
            map.DifficultyOpenButton = Button(hud, "DifficultyButton", map, nameof(CampaignMapInteractions.OnDifficultyOpenClick));

            GameObject info = Node(hud, "InfoPanel");
            // The cast holds because Node, with its default ui = true, creates the object with a
            // RectTransform.
            map.InfoPanel = (RectTransform)info.transform;
            map.InfoPanelTitle = Text(info, "Title", "").gameObject.AddComponent<Localize>();
            TextMeshProUGUI description = Text(info, "Description", "");
            map.InfoPanelDescriptionTMPro = description;
            // One text object carries both the TextMeshProUGUI and the Localize component, so the
            // map holds it through two fields.
            map.InfoPanelDescription = description.gameObject.AddComponent<Localize>();
            map.PlayNowButton = Button(info, "PlayButton", map, nameof(CampaignMapInteractions.LoadLevel));
            Button(info, "CloseButton", map, nameof(CampaignMapInteractions.CloseInfo));

            // Inactive itself deactivates these dialogs, so they stay hidden when the root is
            // activated.
            GameObject difficulty = Inactive("DifficultyDialog", hud, true);
            map.DifficultyDialog = difficulty;
            map.DifficultyTitle = Node(difficulty, "Title").AddComponent<Image>();
            map.DifficultyNormalButton = Button(difficulty, "NormalButton", map, nameof(CampaignMapInteractions.OnDifficultyNormalClick));
            map.DifficultyBrutalButton = Button(difficulty, "BrutalButton", map, nameof(CampaignMapInteractions.OnDifficultyBrutalClick));
            map.DifficultySaveButton = Button(difficulty, "SaveButton", map, nameof(CampaignMapInteractions.OnDifficultySaveClick));
            Button(difficulty, "CloseButton", map, nameof(CampaignMapInteractions.OnDifficultyCloseClick));

            GameObject unlock = Inactive("DifficultyUnlockDialog", hud, true);
            map.DifficultyUnlockDialog = unlock;
            Text(unlock, "Text", "Win a game against the AI to unlock Brutal.");
            map.DifficultyUnlockButton = Button(unlock, "PlayNowButton", map, nameof(CampaignMapInteractions.OnDifficultyUnlockClick));
            Button(unlock, "CloseButton", map, nameof(CampaignMapInteractions.OnDifficultyCloseClick));

            GameObject yesNo = Inactive("ResumeAlert", hud, true);
            map.YesNoAlert = yesNo;
            map.YesNoTitle = Node(yesNo, "Title").AddComponent<Image>();
            map.YesNoText = Text(yesNo, "Text", "").gameObject.AddComponent<Localize>();
            // Discard is wired to OnResumeNo and Resume to OnResumeYes.
            map.YesNoButtonNo = Button(yesNo, "DiscardButton", map, nameof(CampaignMapInteractions.OnResumeNo));
            map.YesNoButtonYes = Button(yesNo, "ResumeButton", map, nameof(CampaignMapInteractions.OnResumeYes));

            GameObject invite = Inactive("InviteDialog", hud, true);
            map.InviteDialog = invite.AddComponent<GameInvitationDialog>();
            map.InviteDialog.HostNameText = Text(invite, "HostName", "");
            // The invitation buttons call the dialog's own methods, not the map's.
            map.InviteDialog.AcceptButton = Button(invite, "AcceptButton", map.InviteDialog, nameof(GameInvitationDialog.OnAcceptClick));
            map.InviteDialog.DeclineButton = Button(invite, "DeclineButton", map.InviteDialog, nameof(GameInvitationDialog.OnDeclineClick));

            CampaignSettings settings = BuildSettings(hud);
            // The settings button calls OpenSettings on the CampaignSettings component; the method
            // name comes from CommonSettings.
            map.SettingsButton = Button(hud, "SettingsButton", settings, nameof(CommonSettings.OpenSettings));

            root.SetActive(true);
        }

        /// <summary>
        /// Creates a non-UI object at a world position. Only watering holes get a renderer and a
        /// Glow child with its own renderer. Every place gets a 1.5 × 1.5 × 1 box collider, its
        /// type and its PathPercent.
        /// </summary>
        private static CampaignMapInteractableObject Place(GameObject parent, string name,
            CampaignMapInteractableObject.CampaignMapInteractableObjectTypes type, Vector3 position, float pathPercent)
        {
            GameObject go = Node(parent, name, false);
            // The position is set after parenting and is a world position.
            go.transform.position = position;
            if (type == CampaignMapInteractableObject.CampaignMapInteractableObjectTypes.WateringHole)
            {
                go.AddComponent<MeshRenderer>();
                Node(go, "Glow", false).AddComponent<MeshRenderer>();
            }
            go.AddComponent<BoxCollider>().size = new Vector3(1.5f, 1.5f, 1f);
            var place = go.AddComponent<CampaignMapInteractableObject>();
            place.CampaignMapInteractableObjectType = type;
            place.PathPercent = pathPercent;
            return place;
        }

        // The map's settings panel: it slides up and down with its animator, whose clips call back at their ends.
        private static CampaignSettings BuildSettings(GameObject parent)
        {
            // The settings root holds the Animator, CampaignSettings and Shown, while its controls
            // sit under Panel.
            GameObject root = Node(parent, "Settings");
            var animator = root.AddComponent<Animator>();
            // There are two clips. SettingsMenuUp calls Show at its start (0 s), and
            // SettingsMenuDown calls Hide at its end (0.3 s). Each clip also raises its own
            // started and finished events.
            animator.runtimeAnimatorController = new RuntimeAnimatorController
            {
                animationClips = new[]
                {
                    Clip("SettingsMenuUp", "OnMenuOpenStarted", "OnMenuOpenFinished", nameof(Shown.Show), 0f),
                    Clip("SettingsMenuDown", "OnMenuCloseStarted", "OnMenuCloseFinished", nameof(Shown.Hide), 0.3f),
                },
            };
            var settings = root.AddComponent<CampaignSettings>();
            // The panel is on screen between the clips' ends (its position curve)
            GameObject go = Inactive("Panel", root, true);
            // Shown sits on the Animator's object because animation events call methods on that
            // object's components. Its Target is the Panel, which starts inactive.
            root.AddComponent<Shown>().Target = go;
            settings.MasterMixer = new AudioMixer();
            settings.Shadow = Node(root, "Shadow").AddComponent<Image>();
            settings.Version = Text(go, "Version", "");
            // MainTransform is the Panel itself, which Shown turns on and off.
            settings.MainTransform = (RectTransform)go.transform;
            settings.MusicSlider = Node(go, "MusicSlider").AddComponent<Slider>();
            Listen(settings.MusicSlider.gameObject, settings, nameof(CommonSettings.OnMusicChange));
            Button(go, "MusicMin", settings, nameof(CommonSettings.OnMusicMinClick));
            Button(go, "MusicMax", settings, nameof(CommonSettings.OnMusicMaxClick));
            settings.SFXSlider = Node(go, "SFXSlider").AddComponent<Slider>();
            Listen(settings.SFXSlider.gameObject, settings, nameof(CommonSettings.OnSFXChange));
            Button(go, "SFXMin", settings, nameof(CommonSettings.OnSFXMinClick));
            Button(go, "SFXMax", settings, nameof(CommonSettings.OnSFXMaxClick));
            settings.ResolutionLabel = Text(go, "ResolutionLabel", "");
            settings.ResolutionDropdown = Node(go, "ResolutionDropdown").AddComponent<Dropdown>();
            settings.FullscreenButton = Button(go, "FullscreenButton", settings, nameof(CommonSettings.OnFullScreenChange));
            settings.SingleClickToggle = Node(go, "SingleClickToggle").AddComponent<Toggle>();
            settings.ZoomDropdown = Node(go, "ZoomDropdown").AddComponent<Dropdown>();
            settings.QualityDropdown = Node(go, "QualityDropdown").AddComponent<Dropdown>();
            settings.SpeedDropdown = Node(go, "SpeedDropdown").AddComponent<Dropdown>();
            settings.AdvancedButton = Button(go, "AdvancedButton", settings, nameof(CommonSettings.OnAdvancedClick));
            // The Advanced section starts hidden, and its ReturnButton lives inside it.
            settings.AdvancedTransform = (RectTransform)Inactive("Advanced", go, true).transform;
            settings.ReturnButton = Button(settings.AdvancedTransform.gameObject, "ReturnButton", settings, nameof(CommonSettings.OnReturnClick));
            settings.FeedbackButton = Button(go, "FeedbackButton", settings, nameof(CommonSettings.OnFeedbackClick));
            settings.MainMenuButton = Button(go, "MainMenuButton", settings, nameof(CommonSettings.OnMainMenuClick));
            settings.QuitButton = Button(go, "QuitButton", settings, nameof(CommonSettings.OnQuitClick));
            Button(go, "CloseButton", settings, nameof(CommonSettings.OnCloseClick));
            // The screen blocker and the leave confirmation both start inactive under the panel.
            settings.ScreenBlocker = (RectTransform)Inactive("ScreenBlocker", go, true).transform;
            GameObject leave = Inactive("LeaveConfirm", go, true);
            settings.LeaveConfirm = (RectTransform)leave.transform;
            settings.LeaveTitle = Node(leave, "Title").AddComponent<Image>();
            settings.LeaveMessage = Text(leave, "Message", "").gameObject.AddComponent<Localize>();
            Button(leave, "YesButton", settings, nameof(CommonSettings.OnLeaveConfirm));
            Button(leave, "NoButton", settings, nameof(CommonSettings.OnLeaveCancel));
            return settings;
        }

        /// <summary>
        /// Every clip lasts 0.3 s and has three events: start at 0, shown at shownTime and end at
        /// 0.3. For SettingsMenuDown, Hide and OnMenuCloseFinished both fall at 0.3.
        /// </summary>
        private static AnimationClip Clip(string name, string start, string end, string shown, float shownTime)
        {
            var clip = new AnimationClip { name = name, length = 0.3f };
            clip.AddEvent(new AnimationEvent { time = 0f, functionName = start });
            clip.AddEvent(new AnimationEvent { time = shownTime, functionName = shown });
            clip.AddEvent(new AnimationEvent { time = 0.3f, functionName = end });
            return clip;
        }

        // What the clips' position curves do to the panel: on screen from the start of sliding up to the end of sliding down.
        private class Shown : MonoBehaviour
        {
            /// <summary>
            /// This is the object that Show and Hide switch on and off.
            /// </summary>
            public GameObject Target;

            public void Show() => Target.SetActive(true);
            public void Hide() => Target.SetActive(false);
        }

        // ChoiceSequenceController's scene: the story text of an Initial sequence and its options.
        private static void BuildChoiceSequence()
        {
            var cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
            // Unlike the map's camera, this one keeps its default position and perspective
            // projection.
            cameraObject.AddComponent<Camera>();
            GameObject root = Inactive("ChoiceSequence", null, true);
            root.AddComponent<Canvas>();
            // The campaign's scene: its choices are the campaign's Initial sequences, also when the scene is started by itself
            PlatformManager.Instance.SelectedSequenceType = SequenceType.Tutorial;
            // The controller is added to the still inactive root, so it wakes at the SetActive
            // below, after the sequence type is set.
            root.AddComponent<ChoiceSequenceController>();
            root.SetActive(true);
        }

        // The demo's last screen: the player may leave a name and email, then starts the campaign over.
        private static void BuildDemoEnding()
        {
            var cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
            cameraObject.AddComponent<Camera>();
            GameObject root = Inactive("DemoEnding", null, true);
            root.AddComponent<Canvas>();
            // The two input fields are only stored on the screen; the continue button is the one
            // listener.
            var screen = root.AddComponent<DemoEndingScreen>();
            Text(root, "Text", "Thanks for playing the demo!");
            screen.NameField = Node(root, "Name").AddComponent<TMP_InputField>();
            screen.EmailField = Node(root, "Email").AddComponent<TMP_InputField>();
            Button(root, "ContinueButton", screen, nameof(DemoEndingScreen.OnContinueClick));
            root.SetActive(true);
        }

        #endregion

        #region Prefabs

        private static GameObject BuildTrailerViewer()
        {
            // Prefab roots are returned still inactive; none of these prefab builders activates
            // them.
            GameObject root = Inactive("TrailerViewer", null, true);
            var viewer = root.AddComponent<TrailerViewer>();
            viewer.VideoPlayer = root.AddComponent<VideoPlayer>();
            // The clip length is TrailerLength, 60.
            viewer.VideoPlayer.clip = new VideoClip { name = "Trailer", length = TrailerLength };
            viewer.MenuMixer = new AudioMixer();
            viewer.Shade = Node(root, "Shade").AddComponent<Image>();
            viewer.VideoViewer = Node(root, "Video").AddComponent<RawImage>();
            Text(viewer.VideoViewer.gameObject, "Label", "[trailer]");
            Button(root, "SkipButton", viewer, nameof(TrailerViewer.OnSkipVideo));
            return root;
        }

        private static GameObject BuildCampaignInitial()
        {
            // The choice panel is active from the start, while the login panel is made inactive.
            GameObject root = Inactive("CampaignInitial", null, true);
            var screen = root.AddComponent<CampaignInitialScreen>();
            GameObject choice = Node(root, "ChoicePanel");
            screen.ChoicePanel = choice;
            screen.IntroText = Text(choice, "Text", "Have you played Evolution before?");
            screen.ChoiceYesButton = Button(choice, "ExperiencedButton", screen, nameof(CampaignInitialScreen.OnYesClick));
            screen.ChoiceNoButton = Button(choice, "NoviceButton", screen, nameof(CampaignInitialScreen.OnNoClick));
            // OpenLoginButton holds the button's GameObject, not the Button.
            screen.OpenLoginButton = Button(choice, "LogInButton", screen, nameof(CampaignInitialScreen.OnLoginPanelClick)).gameObject;

            GameObject login = Inactive("LoginPanel", root, true);
            screen.LoginPanel = login;
            // The email field is not kept on the screen; only its listener to EmailLogin connects
            // it.
            Input(login, "Email", screen, nameof(CampaignInitialScreen.EmailLogin));
            screen.LoginPasswordField = Input(login, "Password", screen, nameof(CampaignInitialScreen.PasswordLogin));
            // This masks the typed password.
            screen.LoginPasswordField.contentType = TMP_InputField.ContentType.Password;
            // The screen keeps the ShowPassword button's image.
            screen.LoginPasswordButton = Button(login, "ShowPassword", screen, nameof(CampaignInitialScreen.OnLoginPasswordVisible)).image;
            screen.LoginButton = Button(login, "LoginButton", screen, nameof(CampaignInitialScreen.OnAccountLogin)).gameObject;
            screen.OpenChoiceButton = Button(login, "BackButton", screen, nameof(CampaignInitialScreen.OnChoicePanelClick));
            screen.LoginErrorText = Text(login, "Error", "");
            return root;
        }

        private static GameObject BuildCampaignEnding()
        {
            // The ending screen's two buttons are its only wiring.
            GameObject root = Inactive("CampaignEnding", null, true);
            var screen = root.AddComponent<CampaignEndingScreen>();
            Text(root, "Text", "You have explored the whole island!");
            Button(root, "CloseButton", screen, nameof(CampaignEndingScreen.OnClose));
            Button(root, "PlayNowButton", screen, nameof(CampaignEndingScreen.OnPlayNow));
            return root;
        }

        private static GameObject BuildOnboarding()
        {
            // All four panels are active children. Within them, the name error, the name continue
            // button and the back-to-pay button start hidden.
            GameObject root = Inactive("Onboarding", null, true);
            var screen = root.AddComponent<OnboardingScreen>();

            GameObject name = Node(root, "NamePanel");
            screen.NamePanel = name;
            Text(name, "Text", "Choose your display name");
            screen.NameField = Input(name, "Name", screen, nameof(OnboardingScreen.OnDisplayNameChange));
            screen.NameError = Text(name, "Error", "").gameObject.AddComponent<Localize>();
            screen.NameError.gameObject.SetActive(false);
            screen.NameCheck = Node(name, "Check").AddComponent<Image>();
            screen.NameSubmit = Button(name, "SubmitButton", screen, nameof(OnboardingScreen.OnNameSubmit));
            screen.NameContinue = Button(name, "ContinueButton", screen, nameof(OnboardingScreen.OnNameContinue));
            screen.NameContinue.gameObject.SetActive(false);

            GameObject email = Node(root, "EmailPanel");
            screen.EmailPanel = email;
            screen.EmailField = Input(email, "Email", screen, nameof(OnboardingScreen.EmailRegister));
            screen.PasswordField = Input(email, "Password", screen, nameof(OnboardingScreen.PasswordRegister));
            screen.PasswordButton = Button(email, "ShowPassword", screen, nameof(OnboardingScreen.OnPasswordVisible)).image;
            screen.RegisterError = Text(email, "Error", "");
            screen.RegisterButton = Button(email, "CreateAccountButton", screen, nameof(OnboardingScreen.OnCreateAccount));
            screen.FacebookButton = Button(email, "FacebookButton", screen, nameof(OnboardingScreen.OnFacebookConnect));
            // SkipButton is a text, not made with the Button helper. A Button component is added
            // to the text's object and a listener to OnSkip is attached, so the field still holds
            // the TextMeshProUGUI.
            screen.SkipButton = Text(email, "SkipButton", "Skip");
            Listen(screen.SkipButton.gameObject.AddComponent<Button>().gameObject, screen, nameof(OnboardingScreen.OnSkip));
            screen.BackToPayButton = Button(email, "BackToPayButton", screen, nameof(OnboardingScreen.OnBackToPay));
            screen.BackToPayButton.gameObject.SetActive(false);
            screen.Divider = Node(email, "Divider");

            GameObject notification = Node(root, "NotificationPanel");
            screen.NotificationPanel = notification;
            screen.NotificationContinue = Button(notification, "GotItButton", screen, nameof(OnboardingScreen.OnNotificationContinue));

            GameObject confirm = Node(root, "ConfirmPanel");
            screen.ConfirmPanel = confirm;
            screen.ConfirmText = Text(confirm, "Text", "");
            screen.ConfirmContinue = Button(confirm, "ContinueButton", screen, nameof(OnboardingScreen.OnConfirmContinue));
            screen.ConfirmMainMenu = Button(confirm, "MainMenuButton", screen, nameof(OnboardingScreen.OnConfirmMainMenu));
            return root;
        }

        private static GameObject BuildSequenceOption()
        {
            // There are three option buttons, all hidden, each appended to option.Buttons.
            GameObject root = Inactive("SequenceOption", null, true);
            var option = root.AddComponent<SequenceOptionUI>();
            option.SequenceText = Text(root, "Text", "");
            option.LoginButton = Text(root, "LoginButton", "Log in");
            for (int i = 0; i < 3; i++)
            {
                // The listener stores the option index i (0 to 2) with HasArgument set, so each
                // button calls OnOptionClick with its own index.
                Button button = Button(root, "Option" + i, option, nameof(SequenceOptionUI.OnOptionClick), i);
                button.gameObject.SetActive(false);
                option.Buttons.Add(button);
            }
            return root;
        }

        #endregion

        #region Building

        /// <summary>
        /// Makes an object that is already inactive when it is parented; with ui it has a
        /// RectTransform from creation. A null parent leaves it at the scene root.
        /// </summary>
        private static GameObject Inactive(string name, GameObject parent, bool ui)
        {
            GameObject go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            go.SetActive(false);
            // SetParent with worldPositionStays false keeps the local pose at its defaults under
            // the parent.
            if (parent != null) go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>
        /// Unlike Inactive, parent must not be null, since its transform is read. The new object
        /// stays active itself.
        /// </summary>
        private static GameObject Node(GameObject parent, string name, bool ui = true)
        {
            GameObject go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        private static TextMeshProUGUI Text(GameObject parent, string name, string text)
        {
            // Text objects are UI nodes, so they always have a RectTransform.
            var label = Node(parent, name).AddComponent<TextMeshProUGUI>();
            label.text = text;
            return label;
        }

        // A button whose click calls the method set in the inspector.
        private static Button Button(GameObject parent, string name, Component target, string method, int? argument = null)
        {
            GameObject go = Node(parent, name);
            go.AddComponent<Image>();
            var button = go.AddComponent<Button>();
            Listener listener = Listen(go, target, method);
            // Without an argument, HasArgument is false and Argument is 0. With one, both record
            // it, so argument 2 gives true and 2.
            listener.HasArgument = argument.HasValue;
            listener.Argument = argument ?? 0;
            return button;
        }

        private static TMP_InputField Input(GameObject parent, string name, Component target, string member)
        {
            GameObject go = Node(parent, name);
            // The listener carries the target and the member name; the returned field is not
            // otherwise linked to them.
            var field = go.AddComponent<TMP_InputField>();
            Listen(go, target, member);
            return field;
        }

        private static Listener Listen(GameObject go, Component target, string method)
        {
            // Adds a new Listener on each call; it keeps only the target component and the method
            // name.
            var listener = go.AddComponent<Listener>();
            listener.Target = target;
            listener.Method = method;
            return listener;
        }

        #endregion
    }
}
