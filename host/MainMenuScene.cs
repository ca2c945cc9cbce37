// The MainMenu scene as its scene file would hold it: the Field Guide book (FieldGuideManager, its pages, tabs, scrolls,
// alerts and settings) and the Paywall prefab (Resources path ScriptedSequence/UI/Paywall). Blank art: a field that the
// scene gives an engine object (image, text, button, animator ...) gets a blank one named after the field.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Core.API;
using EasyFeedback;
using Evo.FieldGuide;
using EvoNews;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Evolution.Host
{
    /// <summary>
    /// Build makes the scene's tree and BuildPaywall the separate prefab; the other members are
    /// helpers that create nodes, assets and listeners for them. Builders assign objects explicitly
    /// first, and Fill and Blank then give every still-empty object field a generated one, so
    /// anything a builder sets itself is left alone.
    /// </summary>
    public static class MainMenuScene
    {
        public const string PaywallPath = "ScriptedSequence/UI/Paywall";

        /// <summary>
        /// Number of player avatar sprites loaded into PlayerAvatarManager (Player0 to Player27),
        /// and of sprites put into each species sprite list.
        /// </summary>
        private const int AvatarCount = 28;
        /// <summary>
        /// Number of colour pairs in PlayerAvatarManager, each a white primary with a black
        /// secondary.
        /// </summary>
        private const int ColorCount = 20;
        /// <summary>
        /// Quick play gets three droppable slots, named Slot1 to Slot3.
        /// </summary>
        private const int QuickPlaySlots = 3;
        /// <summary>
        /// The multiplayer page and the private lobby get three slots each, named Slot2 to Slot4,
        /// and the matchmaker three found players, Player2 to Player4.
        /// </summary>
        private const int MultiplayerSlots = 3;

        // The book's assets shared by its pages (the inspector's asset references)
        private static readonly Dictionary<Type, ScriptableObject> s_assets = new Dictionary<Type, ScriptableObject>();

        /// <summary>
        /// The steps depend on their order: pages come before tabs, because tabs write the PageTab
        /// of pages made by BuildPages; all builders come before Fill(manager), so it fills only
        /// what they left empty; Fill comes before the Wire methods, which add listeners to objects
        /// that Fill created.
        /// </summary>
        public static void Build()
        {
            // Without clearing, a second Build would hand its new manager and pages the asset
            // instances cached by the previous build.
            s_assets.Clear();
            // The MainCamera tag is what Camera.main looks up; the EventSystem routes pointer
            // input to the UI buttons built below.
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            new GameObject("EventSystem").AddComponent<EventSystem>();

            // The root is created inactive, so no component beneath it gets Awake or OnEnable
            // until the last line of Build, when every reference has been set.
            GameObject root = Node(null, "Canvas", false);
            root.AddComponent<Canvas>();
            FieldGuideManager manager = root.AddComponent<FieldGuideManager>();
            manager.Canvas = (RectTransform)root.transform;
            manager.PlayerAvatars = Asset<PlayerAvatarManager>();
            manager.SpeciesAvatars = Asset<SpeciesAvatarManager>();

            GameObject scene = Node(root.transform, "MenuScene");
            manager.MenuSceneTransform = (RectTransform)scene.transform;
            // The intro Animator starts disabled so it does not play by itself; its single clip
            // lasts 1.25 s and sends PlayBookDrop at 0.5 s, which reaches the FieldGuideAudio
            // added next because animation events call methods on the Animator's own object.
            Animator intro = scene.AddComponent<Animator>();
            intro.enabled = false;
            intro.runtimeAnimatorController = new RuntimeAnimatorController
            {
                animationClips = new[] { Clip("Intro", 1.25f, (0.5f, nameof(FieldGuideAudio.PlayBookDrop))) },
            };
            scene.AddComponent<FieldGuideAudio>().Manager = manager;

            GameObject book = Node(scene.transform, "FieldGuide");
            manager.FieldGuideTransform = (RectTransform)book.transform;
            manager.InsideBackCover = (RectTransform)Node(book.transform, "InsideBackCover").transform;
            manager.InsideFrontCover = (RectTransform)Node(book.transform, "InsideFrontCover").transform;
            manager.FrontCover = (RectTransform)Node(book.transform, "FrontCover").transform;

            BuildPages(manager, book.transform);
            BuildTabs(manager, book.transform);
            BuildLocalScroll(manager, scene.transform);
            BuildOnlineScroll(manager, scene.transform);
            BuildAvatarPanels(manager, scene.transform);
            BuildSettings(root.transform);
            BuildAlerts(manager, root.transform);

            // Objects made for the manager's remaining empty fields are placed directly under the
            // Canvas root.
            Fill(manager, root.transform);
            WireAccountPages(manager);
            WireSocialPages(manager);
            WireOnlineScroll(manager.OnlineScroll);
            // Activating the root wakes the whole tree at once, with the intro Animator still
            // disabled.
            root.SetActive(true);
        }

        #region Book pages

        /// <summary>
        /// Each book page is a node under the book that holds the page component and its LeftPage
        /// and RightPage halves, which the builders then use as parents for that page's parts.
        /// </summary>
        private static T Page<T>(FieldGuideManager manager, Transform book, string name, string menuName) where T : FieldGuidePages
        {
            GameObject go = Node(book, name);
            T page = go.AddComponent<T>();
            page.FieldGuideManager = manager;
            page.PageData = new FieldGuidePageData
            {
                MenuName = menuName,
                LeftPage = (RectTransform)Node(go.transform, "LeftPage").transform,
                RightPage = (RectTransform)Node(go.transform, "RightPage").transform,
            };
            return page;
        }

        private static void BuildPages(FieldGuideManager manager, Transform book)
        {
            manager.TitlePage = Page<FieldGuideTitlePage>(manager, book, "TitlePage", "Title Page");
            // A serialized field of a [Serializable] class is never null in Unity: before the book opens, no page (empty name)
            manager.CurrentFieldGuidePage = new FieldGuidePageData { MenuName = string.Empty };

            // Index 0 of the manager's name, rank, games and avatar lists is the main menu's;
            // WireAccountPages appends the account page's avatar, species, rank and games entries
            // after it.
            FieldGuideMainMenu main = Page<FieldGuideMainMenu>(manager, book, "MainMenuPage", "Main Menu");
            manager.MainMenu = main;
            Transform left = main.PageData.LeftPage, right = main.PageData.RightPage;
            manager.PlayerNamesLabels.Add(Child<TextMeshProUGUI>(left, "PlayerName"));
            manager.RankingLabels.Add(Child<TextMeshProUGUI>(left, "Rank"));
            manager.GamesLabels.Add(Child<TextMeshProUGUI>(left, "Games"));
            manager.PlayerAvatarImages.Add(Avatar(left, "PlayerAvatar"));
            manager.SpeciesAvatarImages.Add(Child<Image>(left, "SpeciesAvatar"));
            // Button adds a runtime listener bound to this page instance, whereas Click and
            // AddPersistentListener store the target and the method name as a persistent call.
            main.LocalButton = Button(right, "LocalButton", main.OnLocalGameClick);
            main.OnlineButton = Button(right, "OnlineButton", main.OnOnlineGameClick);
            main.NewsView = NewsView(right);
            // Fill runs after the explicit assignments, so it only creates the right page's
            // still-empty fields.
            Fill(main, right);

            FieldGuideAccount account = Page<FieldGuideAccount>(manager, book, "AccountPage", "Account Management");
            manager.AccountManagement = account;
            // The completion dialog's five fields are filled under the dialog before the page-wide
            // Fill; in the other order they would already exist under the right page and the
            // restricted Fill would skip them.
            account.CompleteDialog = Node(account.PageData.RightPage, "CompleteDialog", false);
            Fill(account, account.CompleteDialog.transform, nameof(account.CompletePasswordField), nameof(account.CompleteErrorText),
                nameof(account.CompletePasswordButton), nameof(account.CompleteConfirmButton), nameof(account.CompleteCancelButton));
            Fill(account, account.PageData.RightPage);
            // DisplayNameField and EmailField exist only after the Fill above created them, so
            // these list entries and the tab order have to come after it.
            manager.PlayerNamesFields.Add(manager.AccountManagement.DisplayNameField);
            manager.PlayerEmailFields.Add(manager.AccountManagement.EmailField);
            ToolScenes.TabBetween(manager.AccountManagement, manager.AccountManagement.DisplayNameField, manager.AccountManagement.EmailField);
            ToolScenes.TabBetween(manager.AccountManagement, manager.AccountManagement.CompletePasswordField,
                manager.AccountManagement.CompleteConfirmButton, manager.AccountManagement.CompleteCancelButton);
            manager.LinkedAccounts = Page<FieldGuideLinkedAccount>(manager, book, "LinkedAccountPage", "Linked Accounts");
            Fill(manager.LinkedAccounts, manager.LinkedAccounts.PageData.RightPage);
            FieldGuideRegistration registration = Page<FieldGuideRegistration>(manager, book, "RegistrationPage", "Account Registration");
            manager.AccountRegistration = registration;
            // The two register tabs start shown and the login tab hidden, so the page opens on
            // registration.
            registration.RegisterLeftTab = (RectTransform)Node(registration.PageData.LeftPage, "RegisterLeftTab").transform;
            registration.RegisterRightTab = (RectTransform)Node(registration.PageData.RightPage, "RegisterRightTab").transform;
            registration.LoginTab = (RectTransform)Node(registration.PageData.RightPage, "LoginTab", false).transform;
            // "set_" plus a property name is the C# name of that property's setter, so ending the
            // edit writes the field's text into the property.
            Edit(registration.RegisterLeftTab, "RegisterName", registration, "set_" + nameof(FieldGuideRegistration.NameRegister));
            Edit(registration.RegisterLeftTab, "RegisterEmail", registration, "set_" + nameof(FieldGuideRegistration.EmailRegister));
            registration.RegisterPasswordField = Edit(registration.RegisterRightTab, "RegisterPassword", registration, "set_" + nameof(FieldGuideRegistration.PasswordRegister));
            // The page keeps the Image that Button put on the visibility button, not the Button
            // itself.
            registration.RegisterPasswordButton = Click(registration.RegisterRightTab, "RegisterPasswordVisible", registration, nameof(FieldGuideRegistration.OnRegisterPasswordVisible)).image;
            registration.RegisterButton = Click(registration.RegisterRightTab, "RegisterButton", registration, nameof(FieldGuideRegistration.OnAccountRegistration)).gameObject;
            registration.OpenLoginButton = Click(registration.RegisterRightTab, "OpenLoginButton", registration, nameof(FieldGuideRegistration.OnSelectLogin)).gameObject;
            Edit(registration.LoginTab, "LoginEmail", registration, "set_" + nameof(FieldGuideRegistration.EmailLogin));
            registration.LoginPasswordField = Edit(registration.LoginTab, "LoginPassword", registration, "set_" + nameof(FieldGuideRegistration.PasswordLogin));
            registration.LoginPasswordButton = Click(registration.LoginTab, "LoginPasswordVisible", registration, nameof(FieldGuideRegistration.OnLoginPasswordVisible)).image;
            registration.LoginButton = Click(registration.LoginTab, "LoginButton", registration, nameof(FieldGuideRegistration.OnAccountLogin)).gameObject;
            registration.OpenRegisterButton = Click(registration.LoginTab, "OpenRegisterButton", registration, nameof(FieldGuideRegistration.OnSelectRegistration)).gameObject;
            Click(registration.LoginTab, "ForgotPasswordButton", registration, nameof(FieldGuideRegistration.OnForgotPassword));
            registration.LoginErrorText = Child<TextMeshProUGUI>(registration.LoginTab, "LoginError");
            registration.RegisterErrorText = Child<TextMeshProUGUI>(registration.RegisterRightTab, "RegisterError");
            Fill(registration, registration.PageData.RightPage);

            manager.FriendsManagement = Page<FieldGuideFriends>(manager, book, "FriendsPage", "Friends Management");
            FieldGuideFriends friends = manager.FriendsManagement;
            // The friends page front gets four friend buttons and each friend list page eight,
            // named Friend0 upward.
            friends.FriendButtons = FriendButtons(friends.PageData.LeftPage, 4);
            // Of the right page's panels only SearchPanel starts shown; the result, no-result and
            // info panels are created inactive.
            friends.SearchPanel = Node(friends.PageData.RightPage, "SearchPanel");
            Fill(friends, friends.SearchPanel.transform, nameof(friends.SearchInstructions), nameof(friends.Searchbox), nameof(friends.SearchButton));
            friends.ResultPanel = Node(friends.PageData.RightPage, "ResultPanel", false);
            Fill(friends, friends.ResultPanel.transform, nameof(friends.ResultAvatar), nameof(friends.ResultName), nameof(friends.ResultAddFriend));
            friends.NoResultPanel = Node(friends.PageData.RightPage, "NoResultPanel", false);
            Fill(friends, friends.NoResultPanel.transform, nameof(friends.NoResultText), nameof(friends.NoResultButton));
            friends.InfoDialog = Node(friends.PageData.RightPage, "InfoDialog", false);
            Fill(friends, friends.InfoDialog.transform, nameof(friends.InfoAvatar), nameof(friends.InfoName), nameof(friends.InfoStatusPaint),
                nameof(friends.InfoStatus), nameof(friends.InfoRank), nameof(friends.InfoWins), nameof(friends.InfoChat));
            Fill(friends, friends.PageData.RightPage);
            manager.FriendListOne = Page<FieldGuideFriendList>(manager, book, "FriendListOne", "Friend List One");
            manager.FriendListOne.Buttons = FriendButtons(manager.FriendListOne.PageData.LeftPage, 8);
            Fill(manager.FriendListOne, manager.FriendListOne.PageData.RightPage);
            manager.FriendListTwo = Page<FieldGuideFriendList>(manager, book, "FriendListTwo", "Friend List Two");
            manager.FriendListTwo.Buttons = FriendButtons(manager.FriendListTwo.PageData.LeftPage, 8);
            Fill(manager.FriendListTwo, manager.FriendListTwo.PageData.RightPage);

            manager.DiscoveryManagerment = Page<FieldGuideDiscoveries>(manager, book, "DiscoveriesPage", "Discoveries");
            // Each discovery page's left half gets four frames, and index i is the same frame in
            // the frame, title and sketch lists.
            Discoveries(manager.DiscoveryManagerment.PageData.LeftPage, manager.DiscoveryManagerment.DiscoveriesFrames,
                manager.DiscoveryManagerment.DiscoveryTitles, manager.DiscoveryManagerment.DiscoverySketches);
            FieldGuideDiscoveries discoveries = manager.DiscoveryManagerment;
            discoveries.DialogContainer = Node(discoveries.PageData.RightPage, "DialogContainer", false);
            Fill(discoveries, discoveries.DialogContainer.transform, nameof(discoveries.DialogTitle), nameof(discoveries.DialogSketch),
                nameof(discoveries.DialogCommission), nameof(discoveries.DialogShare));
            Fill(discoveries, discoveries.PageData.RightPage);
            manager.DiscoveryListOne = Page<FieldGuideDiscoveryList>(manager, book, "DiscoveryListOne", "Discovery List One");
            Discoveries(manager.DiscoveryListOne.PageData.LeftPage, manager.DiscoveryListOne.DiscoveriesFrames,
                manager.DiscoveryListOne.DiscoveryTitles, manager.DiscoveryListOne.DiscoverySketches);
            Fill(manager.DiscoveryListOne, manager.DiscoveryListOne.PageData.RightPage);
            manager.DiscoveryListTwo = Page<FieldGuideDiscoveryList>(manager, book, "DiscoveryListTwo", "Discovery List Two");
            Discoveries(manager.DiscoveryListTwo.PageData.LeftPage, manager.DiscoveryListTwo.DiscoveriesFrames,
                manager.DiscoveryListTwo.DiscoveryTitles, manager.DiscoveryListTwo.DiscoverySketches);
            Fill(manager.DiscoveryListTwo, manager.DiscoveryListTwo.PageData.RightPage);

            FieldGuideHelp help = Page<FieldGuideHelp>(manager, book, "HelpPage", "Help");
            manager.HelpPage = help;
            // Each tutorial button carries its index as a persistent argument, so Tutorial3's
            // click calls OnTutorialClick(3).
            for (int i = 0; i < 5; i++)
            {
                Button(help.PageData.RightPage, "Tutorial" + i).onClick.AddPersistentListener(help, nameof(FieldGuideHelp.OnTutorialClick), i);
            }
            Button(help.PageData.LeftPage, "DiscordButton", help.OnDiscordClick);
            Button(help.PageData.LeftPage, "ForumButton", help.OnForumClick);

            manager.ChatPage = Page<FieldGuideChat>(manager, book, "ChatPage", "Chat");
            Fill(manager.ChatPage, manager.ChatPage.PageData.RightPage);

            // The true flag is required because the whole tree still sits under the inactive root,
            // and a search of active objects only would find nothing; the array follows hierarchy
            // order, which is the order the pages were created in.
            manager.FieldGuidePages = book.GetComponentsInChildren<FieldGuidePages>(true);
        }

        /// <summary>
        /// A ColorAvatar node with a child Image named Avatar in its Avatar field; Blank builds the
        /// same shape for ColorAvatar fields.
        /// </summary>
        private static ColorAvatar Avatar(Transform parent, string name)
        {
            ColorAvatar avatar = Child<ColorAvatar>(parent, name);
            avatar.Avatar = Child<Image>(avatar.transform, "Avatar");
            return avatar;
        }

        /// <summary>
        /// The news view's item template is the Line view, and that line's announcement template is
        /// its Announcement child.
        /// </summary>
        private static EvoNewsView NewsView(Transform parent)
        {
            EvoNewsView view = Child<EvoNewsView>(parent, "News");
            EvoNewsLineView line = Child<EvoNewsLineView>(view.transform, "Line");
            view.DefaultItem = line;
            EvoNewsAnnouncement announcement = Child<EvoNewsAnnouncement>(line.transform, "Announcement");
            announcement.Parent = view;
            announcement.TitleText = Child<TextMeshProUGUI>(announcement.transform, "Title");
            announcement.gameObject.AddComponent<Button>().onClick.AddPersistentListener(announcement, nameof(EvoNewsAnnouncement.OnSelectClick));
            // AnnounceTemplate is a non-public field, so it is set through reflection; if the
            // field is renamed, GetField returns null and this line throws.
            typeof(EvoNewsLineView).GetField("AnnounceTemplate", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(line, announcement);
            return view;
        }

        /// <summary>
        /// Each button is filled under its own node, so its generated parts stay inside that
        /// button.
        /// </summary>
        private static List<FieldGuideFriendSelectButton> FriendButtons(Transform parent, int count)
        {
            var buttons = new List<FieldGuideFriendSelectButton>();
            for (int i = 0; i < count; i++)
            {
                FieldGuideFriendSelectButton button = Child<FieldGuideFriendSelectButton>(parent, "Friend" + i);
                Fill(button, button.transform);
                buttons.Add(button);
            }
            return buttons;
        }

        /// <summary>
        /// Frames are Discovery0 to Discovery3; WireSocialPages later gives frame i a click that
        /// calls ShowSketch(i).
        /// </summary>
        private static void Discoveries(Transform parent, List<GameObject> frames, List<Image> titles, List<Image> sketches)
        {
            for (int i = 0; i < 4; i++)
            {
                GameObject frame = Node(parent, "Discovery" + i);
                frames.Add(frame);
                titles.Add(Child<Image>(frame.transform, "Title"));
                sketches.Add(Child<Image>(frame.transform, "Sketch"));
            }
        }

        /// <summary>
        /// Needs BuildPages to have run, since it writes the PageTab of pages already on the
        /// manager; each tab button's Image becomes its page's PageTab.
        /// </summary>
        private static void BuildTabs(FieldGuideManager manager, Transform book)
        {
            GameObject go = Node(book, "Tabs");
            FieldGuideTabs tabs = go.AddComponent<FieldGuideTabs>();
            tabs.Manager = manager;
            manager.MainMenu.PageData.PageTab = Button(go.transform, "MainMenuTab", tabs.MainMenuTab).image;
            manager.AccountManagement.PageData.PageTab = Button(go.transform, "AccountTab", tabs.AccountTab).image;
            manager.DiscoveryManagerment.PageData.PageTab = Button(go.transform, "DiscoveryTab", tabs.DiscoveryTab).image;
            // The discovery tab's Image is kept twice, as the page's PageTab and as the tabs'
            // DiscoveryTabButton.
            tabs.DiscoveryTabButton = manager.DiscoveryManagerment.PageData.PageTab;
            manager.FriendsManagement.PageData.PageTab = Button(go.transform, "FriendsTab", tabs.FriendsTab).image;
            manager.HelpPage.PageData.PageTab = Button(go.transform, "HelpTab", tabs.HelpTab).image;
            Button chat = Button(go.transform, "ChatTab", tabs.ChatTab);
            manager.ChatPage.PageData.PageTab = chat.image;
            // The unread badge sits inside the chat tab's button, with its count text inside the
            // badge.
            manager.UnreadBadge = Node(chat.transform, "UnreadBadge");
            manager.UnreadCount = Child<TextMeshProUGUI>(manager.UnreadBadge.transform, "UnreadCount");

        }

        #endregion

        #region Scrolls

        private static CanvasGroup ScrollPage(Transform parent, string name)
        {
            return Node(parent, name).AddComponent<CanvasGroup>();
        }

        /// <summary>
        /// The local scroll holds the main page, with Explore and Challenges under it, and the
        /// quick play page; each links back to the scroll through Parent.
        /// </summary>
        private static void BuildLocalScroll(FieldGuideManager manager, Transform scene)
        {
            GameObject go = Node(scene, "LocalScroll");
            FieldGuideLocalScroll scroll = go.AddComponent<FieldGuideLocalScroll>();
            scroll.Manager = manager;
            // ScrollAnimator also adds OnScreen and a CanvasGroup at alpha 0, so the scroll stays
            // unseen until its ScrollOut clip calls Show.
            scroll.ScrollAnimator = ScrollAnimator(go);
            manager.LocalScroll = scroll;
            // FieldGuideScrollAnimator sits on the Animator's object so that the clips'
            // OnScrollOpenSFX and OnScrollCloseSFX events reach it.
            go.AddComponent<FieldGuideScrollAnimator>().ScrollParent = scroll;
            Button(go.transform, "BackButton", scroll.BackClick);

            FieldGuideLocalMainPage main = ScrollPage(go.transform, "MainPage").gameObject.AddComponent<FieldGuideLocalMainPage>();
            main.Parent = scroll;
            scroll.MainPage = main;
            Button(main.transform, "QuickplayButton", main.OnQuickplayClick);
            Button(main.transform, "CampaignButton", main.OnCampaignClick);

            FieldGuideSinglePlayerExplore explore = ScrollPage(main.transform, "Explore").gameObject.AddComponent<FieldGuideSinglePlayerExplore>();
            explore.Parent = scroll;
            for (int i = 0; i < 5; i++)
            {
                Button(explore.transform, "Tutorial" + i).onClick.AddPersistentListener(explore, nameof(FieldGuideSinglePlayerExplore.OnTutorialClick), i);
            }

            GameObject challenges = Node(main.transform, "Challenges");
            FieldGuideChallenge challenge = challenges.AddComponent<FieldGuideChallenge>();
            challenge.FieldGuideManager = manager;
            challenge.PageData = new FieldGuidePageData { MenuName = "Challenges" };
            // One button per public instance method declared on FieldGuideChallenge itself;
            // inherited methods are left out, and the accessor methods of any public property
            // declared there count as methods too.
            foreach (MethodInfo method in typeof(FieldGuideChallenge).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
            {
                // A name of the form On...Click loses its first 2 and last 5 characters:
                // OnStartClick (12 characters) gives Substring(2, 5), Start; a method named just
                // OnClick gives an empty name, and other methods keep their full name.
                string name = method.Name.StartsWith("On") && method.Name.EndsWith("Click") ? method.Name.Substring(2, method.Name.Length - 7) : method.Name;
                Button(challenges.transform, name).onClick.AddPersistentListener(challenge, method.Name);
            }

            FieldGuideQuickPlay quick = ScrollPage(go.transform, "Quickplay").gameObject.AddComponent<FieldGuideQuickPlay>();
            quick.Parent = scroll;
            scroll.QuickplayScreen = quick;
            quick.SelectGlowMaterial = new Material((Shader)null);
            // The play button starts the single-player game through StartSPGame.
            quick.PlayNowButton = Button(quick.transform, "PlayNowButton", quick.StartSPGame);
            Button(quick.transform, "BackButton", quick.BackClick);
            Button(quick.transform, "LeftButton", quick.OnLeftClick);
            Button(quick.transform, "RightButton", quick.OnRightClick);
            quick.AIContainer = (RectTransform)Node(quick.transform, "AIs").transform;
            // The lists are passed in difficulty order, so EasyPersonalities get the Beginner AIs,
            // Medium the Intermediate, Hard the Advanced and Expert the Expert ones.
            AIDraggables(quick.AIContainer, quick.EasyPersonalities, quick.MediumPersonalities, quick.HardPersonalities, quick.ExpertPersonalities);
            Transform slots = Node(quick.transform, "Players").transform;
            for (int i = 0; i < QuickPlaySlots; i++)
            {
                FieldGuidePlayerDroppable slot = Droppable(slots, "Slot" + (i + 1));
                quick.SelectedPersonalities.Add(slot);
            }
            // The drag avatar starts hidden; DragBox is that same object's RectTransform.
            quick.DragAvatar = Avatar(quick.transform, "DragAvatar");
            quick.DragBox = (RectTransform)quick.DragAvatar.transform;
            quick.DragAvatar.gameObject.SetActive(false);
            Fill(quick, quick.transform);
        }

        /// <summary>
        /// AIDraggables reads these by position: the d-th list passed in takes s_difficulties[d],
        /// and every list gets one AI per personality in this order.
        /// </summary>
        private static readonly AIDifficulty[] s_difficulties = { AIDifficulty.Beginner, AIDifficulty.Intermediate, AIDifficulty.Advanced, AIDifficulty.Expert };
        private static readonly AIPersonality[] s_personalities =
            { AIPersonality.Balanced, AIPersonality.Carnivore, AIPersonality.Defender, AIPersonality.Glutton, AIPersonality.Proliferator, AIPersonality.Scavenger };

        // 4 difficulties x 6 personalities, in the order FieldGuideQuickPlay/FieldGuideMultiplayer give them their personality
        private static void AIDraggables(Transform container, params List<FieldGuideAIDraggable>[] lists)
        {
            // d indexes s_difficulties, so at most four lists can be passed.
            for (int d = 0; d < lists.Length; d++)
            {
                for (int p = 0; p < s_personalities.Length; p++)
                {
                    // Names join difficulty and personality, e.g. Beginner_Balanced for d = 0, p =
                    // 0.
                    FieldGuideAIDraggable ai = Child<FieldGuideAIDraggable>(container, s_difficulties[d] + "_" + s_personalities[p]);
                    ai.gameObject.AddComponent<Animator>();
                    ai.PlayerAvatar = Avatar(ai.transform, "PlayerAvatar");
                    // The click is a runtime listener, while hover enter and exit are persistent
                    // EventTrigger entries.
                    ai.gameObject.AddComponent<Button>().onClick.AddListener(ai.OnClick);
                    EventTrigger trigger = ai.gameObject.AddComponent<EventTrigger>();
                    trigger.triggers.Add(Trigger(EventTriggerType.PointerEnter, ai, nameof(FieldGuideAIDraggable.OnHoverOver)));
                    trigger.triggers.Add(Trigger(EventTriggerType.PointerExit, ai, nameof(FieldGuideAIDraggable.OnHoverOut)));
                    // Fill runs after PlayerAvatar is set, so it makes only the AI's other fields,
                    // among them the ExpandBox that BuildOnlineScroll later parents friend info
                    // under.
                    Fill(ai, ai.transform);
                    lists[d].Add(ai);
                }
            }
        }

        /// <summary>
        /// One EventTrigger entry whose callback holds a persistent call to the target's method.
        /// </summary>
        private static EventTrigger.Entry Trigger(EventTriggerType id, UnityEngine.Object target, string method)
        {
            var entry = new EventTrigger.Entry { eventID = id };
            entry.callback.AddPersistentListener(target, method);
            return entry;
        }

        private static FieldGuidePlayerDroppable Droppable(Transform parent, string name)
        {
            FieldGuidePlayerDroppable slot = Child<FieldGuidePlayerDroppable>(parent, name);
            slot.gameObject.AddComponent<Animator>();
            slot.PlayerAvatar = Avatar(slot.transform, "PlayerAvatar");
            slot.RemoveButton = Button(slot.transform, "RemoveButton", slot.OnRemovePlayer);
            // Fill has to come before the hiding loop, which reads PlayerName, PlayerPaintMask,
            // PlayerBox and Glow, fields that only Fill creates.
            Fill(slot, slot.transform);
            // An empty slot until the roster fills it
            foreach (Component part in new Component[] { slot.PlayerName, slot.PlayerAvatar, slot.PlayerPaintMask, slot.PlayerBox, slot.RemoveButton, slot.Glow })
            {
                part.gameObject.SetActive(false);
            }
            return slot;
        }

        /// <summary>
        /// Builds the online scroll's main page, matchmaker, multiplayer page and private lobby,
        /// each with Parent pointing back at the scroll; most of their listeners are added later by
        /// WireOnlineScroll.
        /// </summary>
        private static void BuildOnlineScroll(FieldGuideManager manager, Transform scene)
        {
            GameObject go = Node(scene, "OnlineScroll");
            FieldGuideOnlineScroll scroll = go.AddComponent<FieldGuideOnlineScroll>();
            scroll.Manager = manager;
            scroll.ScrollAnimator = ScrollAnimator(go);
            manager.OnlineScroll = scroll;
            go.AddComponent<FieldGuideScrollAnimator>().ScrollParent = scroll;

            scroll.MainPage = ScrollPage(go.transform, "MainPage").gameObject.AddComponent<FieldGuideOnlineMainPage>();
            scroll.MainPage.Parent = scroll;
            Fill(scroll.MainPage, scroll.MainPage.transform);
            // MatchmakerButton and MultiplayerButton were made by the Fill above, so these runtime
            // listeners have to come after it.
            scroll.MainPage.MatchmakerButton.onClick.AddListener(scroll.MainPage.OnMatchmakerClick);
            scroll.MainPage.MultiplayerButton.onClick.AddListener(scroll.MainPage.OnMultiplayerClick);

            scroll.Matchmaker = ScrollPage(go.transform, "Matchmaker").gameObject.AddComponent<FieldGuideMatchmaker>();
            scroll.Matchmaker.Parent = scroll;
            for (int i = 0; i < MultiplayerSlots; i++)
            {
                FieldGuideMatchmakerPlayer player = Child<FieldGuideMatchmakerPlayer>(scroll.Matchmaker.transform, "Player" + (i + 2));
                player.gameObject.AddComponent<Animator>();
                player.PlayerAvatar = Avatar(player.transform, "PlayerAvatar");
                Fill(player, player.transform);
                scroll.Matchmaker.FoundPlayers.Add(player);
            }
            // FoundAvatar is set before Fill, so Fill does not make a second one.
            scroll.Matchmaker.FoundAvatar = Avatar(scroll.Matchmaker.transform, "FoundAvatar");
            Fill(scroll.Matchmaker, scroll.Matchmaker.transform);

            FieldGuideMultiplayer multiplayer = ScrollPage(go.transform, "Multiplayer").gameObject.AddComponent<FieldGuideMultiplayer>();
            multiplayer.Parent = scroll;
            scroll.Multiplayer = multiplayer;
            multiplayer.AIContainer = (RectTransform)Node(multiplayer.transform, "AIs").transform;
            AIDraggables(multiplayer.AIContainer, multiplayer.EasyPersonalities, multiplayer.MediumPersonalities, multiplayer.HardPersonalities, multiplayer.ExpertPersonalities);
            Transform slots = Node(multiplayer.transform, "Players").transform;
            for (int i = 0; i < MultiplayerSlots; i++)
            {
                multiplayer.SelectedPersonalities.Add(Droppable(slots, "Slot" + (i + 2)));
            }
            // The friends' grid has six cells, each over one of the first six AIs: a hovered friend's info shows in that AI's expand box
            foreach (FieldGuideAIDraggable cell in multiplayer.EasyPersonalities)
            {
                // Index k in each Friend list belongs to the k-th Beginner AI; its ExpandBox was
                // created by Fill in AIDraggables.
                multiplayer.FriendDividers.Add(Child<Image>(cell.ExpandBox, "FriendDivider"));
                multiplayer.FriendAvatars.Add(Avatar(cell.ExpandBox, "FriendAvatar"));
                multiplayer.FriendNames.Add(Child<TextMeshProUGUI>(cell.ExpandBox, "FriendName"));
                multiplayer.FriendStatusPaints.Add(Child<Image>(cell.ExpandBox, "FriendStatusPaint"));
                multiplayer.FriendStatuses.Add(Child<TextMeshProUGUI>(cell.ExpandBox, "FriendStatus"));
                multiplayer.FriendRanks.Add(Child<TextMeshProUGUI>(cell.ExpandBox, "FriendRank"));
                multiplayer.FriendWins.Add(Child<TextMeshProUGUI>(cell.ExpandBox, "FriendWins"));
                multiplayer.FriendElos.Add(Child<TextMeshProUGUI>(cell.ExpandBox, "FriendElo"));
            }
            // The template node holds one Friend draggable, which WireOnlineScroll finds again
            // through GetComponentInChildren.
            multiplayer.FriendTemplate = Node(multiplayer.transform, "FriendTemplate");
            FieldGuideFriendDraggable friend = Child<FieldGuideFriendDraggable>(multiplayer.FriendTemplate.transform, "Friend");
            friend.gameObject.AddComponent<Animator>();
            friend.PlayerAvatar = Avatar(friend.transform, "PlayerAvatar");
            Fill(friend, friend.transform);
            multiplayer.DragAvatar = Avatar(multiplayer.transform, "DragAvatar");
            multiplayer.DragBox = (RectTransform)multiplayer.DragAvatar.transform;
            multiplayer.DragAvatar.gameObject.SetActive(false);
            Fill(multiplayer, multiplayer.transform);

            scroll.PrivateLobby = ScrollPage(go.transform, "PrivateLobby").gameObject.AddComponent<FieldGuidePrivateLobby>();
            scroll.PrivateLobby.Parent = scroll;
            Transform lobbySlots = Node(scroll.PrivateLobby.transform, "Players").transform;
            for (int i = 0; i < MultiplayerSlots; i++)
            {
                scroll.PrivateLobby.SelectedPersonalities.Add(Droppable(lobbySlots, "Slot" + (i + 2)));
            }
            Fill(scroll.PrivateLobby, scroll.PrivateLobby.transform);
        }

        /// <summary>
        /// Each panel is created inactive and filled; WireAccountPages later reads their
        /// LeftButton, RightButton and TemplateButton fields by reflection.
        /// </summary>
        private static void BuildAvatarPanels(FieldGuideManager manager, Transform scene)
        {
            manager.PlayerAvatar = AvatarPanel<FieldGuidePlayerAvatar>(scene, "PlayerAvatarPanel");
            manager.PlayerColor = AvatarPanel<FieldGuidePlayerColor>(scene, "PlayerColorPanel");
            manager.SpeciesAvatar = AvatarPanel<FieldGuideSpeciesAvatar>(scene, "SpeciesAvatarPanel");
        }

        private static T AvatarPanel<T>(Transform parent, string name) where T : MonoBehaviour
        {
            GameObject go = Node(parent, name, false);
            T panel = go.AddComponent<T>();
            Fill(panel, go.transform);
            return panel;
        }

        #endregion

        #region Settings and alerts

        /// <summary>
        /// The settings object carries the Animator, FieldGuideSettings and OnScreen together, so
        /// the clips' events reach both components.
        /// </summary>
        private static void BuildSettings(Transform root)
        {
            GameObject go = Node(root, "Settings");
            Animator animator = go.AddComponent<Animator>();
            // SettingsMenuUp calls OnMenuOpenStarted and Show at 0 s and OnMenuOpenFinished at its
            // end, 0.5 s; SettingsMenuDown calls OnMenuCloseStarted at 0 s and both Hide and
            // OnMenuCloseFinished at 0.5 s.
            animator.runtimeAnimatorController = new RuntimeAnimatorController
            {
                animationClips = new[]
                {
                    Clip("SettingsMenuUp", 0.5f, (0f, nameof(CommonSettings.OnMenuOpenStarted)), (0f, nameof(OnScreen.Show)), (0.5f, nameof(CommonSettings.OnMenuOpenFinished))),
                    Clip("SettingsMenuDown", 0.5f, (0f, nameof(CommonSettings.OnMenuCloseStarted)), (0.5f, nameof(OnScreen.Hide)), (0.5f, nameof(CommonSettings.OnMenuCloseFinished))),
                },
            };
            FieldGuideSettings settings = go.AddComponent<FieldGuideSettings>();
            settings.MasterMixer = new AudioMixer();
            settings.Feedback = Child<FeedbackForm>(go.transform, "Feedback");
            // The panel slides up on screen with SettingsMenuUp and down off it with SettingsMenuDown
            go.AddComponent<OnScreen>().Group = Node(go.transform, "Panel").AddComponent<CanvasGroup>();
            // The panel starts at alpha 0 and is seen only after SettingsMenuUp calls Show.
            go.GetComponent<OnScreen>().Group.alpha = 0f;
            Transform panel = go.GetComponent<OnScreen>().Group.transform;
            settings.MainTransform = (RectTransform)Node(panel, "Main").transform;
            // Main starts shown and Advanced hidden.
            settings.AdvancedTransform = (RectTransform)Node(panel, "Advanced", false).transform;
            settings.Version = Child<TextMeshProUGUI>(panel, "Version");
            Transform main = settings.MainTransform, advanced = settings.AdvancedTransform;

            settings.MusicSlider = Child<Slider>(main, "MusicSlider");
            settings.MusicSlider.onValueChanged.AddListener(settings.OnMusicChange);
            Button(main, "MusicMinButton", settings.OnMusicMinClick);
            Button(main, "MusicMaxButton", settings.OnMusicMaxClick);
            settings.SFXSlider = Child<Slider>(main, "SFXSlider");
            settings.SFXSlider.onValueChanged.AddListener(settings.OnSFXChange);
            Button(main, "SFXMinButton", settings.OnSFXMinClick);
            Button(main, "SFXMaxButton", settings.OnSFXMaxClick);
            settings.AdvancedButton = Button(main, "AdvancedButton", settings.OnAdvancedClick);
            settings.FeedbackButton = Button(main, "FeedbackButton", settings.OnFeedbackClick);
            settings.MainMenuButton = Button(main, "MainMenuButton", settings.OnMainMenuClick);
            settings.QuitButton = Button(main, "QuitButton", settings.OnQuitClick);
            Button(main, "CloseButton", settings.OnCloseClick);

            // Dropdown indices follow the order given: the zoom options are the AutoZoomProfiles
            // names in declaration order, the quality options the engine's quality level names,
            // and the speed options 0 for 1x and 1 for 1.5x.
            settings.ZoomDropdown = Dropdown(advanced, "ZoomDropdown", Enum.GetNames(typeof(AutoZoomProfiles)), settings.OnZoomChange);
            settings.QualityDropdown = Dropdown(advanced, "QualityDropdown", QualitySettings.names, settings.OnQualityChange);
            settings.SpeedDropdown = Dropdown(advanced, "SpeedDropdown", new[] { "1x", "1.5x" }, settings.OnSpeedChange);
            settings.ReturnButton = Button(advanced, "ReturnButton", settings.OnReturnClick);

            // The leave confirmation and the screen blocker start hidden.
            settings.LeaveConfirm = (RectTransform)Node(go.transform, "LeaveConfirm", false).transform;
            Button(settings.LeaveConfirm, "YesButton", settings.OnLeaveConfirm);
            Button(settings.LeaveConfirm, "NoButton", settings.OnLeaveCancel);
            settings.ScreenBlocker = (RectTransform)Node(go.transform, "ScreenBlocker", false).transform;
            Fill(settings, go.transform);

            // The settings button sits directly under the Canvas root, outside the settings
            // object, and opens the menu through OnSettingsClick.
            SettingsButton button = Child<SettingsButton>(root, "SettingsButton");
            button.SettingsMenu = settings;
            button.gameObject.AddComponent<Button>().onClick.AddListener(button.OnSettingsClick);
        }

        // A scroll rolls out with ScrollOut and back in with ScrollIn; it is seen while out
        private static Animator ScrollAnimator(GameObject scroll)
        {
            // ScrollOut, 0.5 s long, calls Show and OnScrollOpenSFX at 0 s; ScrollIn, 0.25 s long,
            // calls OnScrollCloseSFX at 0 s and Hide at its end.
            Animator animator = scroll.AddComponent<Animator>();
            animator.runtimeAnimatorController = new RuntimeAnimatorController
            {
                animationClips = new[]
                {
                    Clip("ScrollOut", 0.5f, (0f, nameof(OnScreen.Show)), (0f, nameof(FieldGuideScrollAnimator.OnScrollOpenSFX))),
                    Clip("ScrollIn", 0.25f, (0f, nameof(FieldGuideScrollAnimator.OnScrollCloseSFX)), (0.25f, nameof(OnScreen.Hide))),
                },
            };
            // The scroll's own CanvasGroup is OnScreen's group and starts at alpha 0.
            scroll.AddComponent<OnScreen>().Group = scroll.AddComponent<CanvasGroup>();
            scroll.GetComponent<CanvasGroup>().alpha = 0f;
            return animator;
        }

        // An animation clip of the scene: its length and the events it sends, as (time, method) pairs
        private static AnimationClip Clip(string name, float length, params (float time, string method)[] events)
        {
            // Each (time, method) pair becomes an AnimationEvent calling that method name; for
            // example, (0.5f, PlayBookDrop) in the 1.25 s Intro clip fires at 0.5 s.
            var clip = new AnimationClip { name = name, length = length };
            foreach ((float time, string method) in events) clip.AddEvent(new AnimationEvent { time = time, functionName = method });
            return clip;
        }

        // What a clip's position curve does to a panel: on screen (seen) or off it
        internal class OnScreen : MonoBehaviour
        {
            /// <summary>
            /// Show sets this group's alpha to 1 and Hide sets it to 0; nothing else on the group
            /// changes.
            /// </summary>
            public CanvasGroup Group;

            public void Show() => Group.alpha = 1f;
            public void Hide() => Group.alpha = 0f;
        }

        /// <summary>
        /// The caption is a child Label text; RefreshShownValue writes the option at the current
        /// value, index 0, into it, and the listener then receives the index of each choice.
        /// </summary>
        private static Dropdown Dropdown(Transform parent, string name, string[] options, UnityEngine.Events.UnityAction<int> listener)
        {
            Dropdown dropdown = Child<Dropdown>(parent, name);
            dropdown.captionText = Child<Text>(dropdown.transform, "Label");
            dropdown.options.AddRange(options.Select(o => new Dropdown.OptionData { text = o }));
            dropdown.RefreshShownValue();
            dropdown.onValueChanged.AddListener(listener);
            return dropdown;
        }

        /// <summary>
        /// Every alert and dialog is created inactive under one Alerts node; the manager keeps the
        /// alerts and their parts, and its own methods handle their buttons.
        /// </summary>
        private static void BuildAlerts(FieldGuideManager manager, Transform root)
        {
            Transform alerts = Node(root, "Alerts").transform;

            manager.YesNoAlert = Node(alerts, "YesNoAlert", false);
            // Alert texts are I2 Localize components rather than text components.
            manager.YesNoText = Child<I2.Loc.Localize>(manager.YesNoAlert.transform, "Text");
            manager.YesNoButtonNo = Button(manager.YesNoAlert.transform, "NoButton", manager.AlertNoButton);
            manager.YesNoButtonYes = Button(manager.YesNoAlert.transform, "YesButton", manager.AlertYesButton);

            manager.MatchmakerAlert = Node(alerts, "MatchmakerAlert", false);
            manager.MatchmakerAlertMessage = Child<I2.Loc.Localize>(manager.MatchmakerAlert.transform, "Text");
            // The don't-show toggle passes its bool to MatchmakerDontShowToggle through a runtime
            // listener.
            manager.MatchmakerDontShow = Child<Toggle>(manager.MatchmakerAlert.transform, "DontShowToggle");
            manager.MatchmakerDontShow.onValueChanged.AddListener(manager.MatchmakerDontShowToggle);
            Button(manager.MatchmakerAlert.transform, "GotItButton", manager.MatchmakerGotItButton);

            manager.MessageAlert = Node(alerts, "MessageAlert", false);
            manager.MessageAlertText = Child<I2.Loc.Localize>(manager.MessageAlert.transform, "Text");
            manager.MessgaeAlertOk = Button(manager.MessageAlert.transform, "OkButton", manager.AlertOkButton);

            manager.PasswordAlert = Node(alerts, "PasswordAlert", false);
            manager.PasswordText = Child<I2.Loc.Localize>(manager.PasswordAlert.transform, "Text");
            manager.PasswordEmail = Child<TMP_InputField>(manager.PasswordAlert.transform, "Email");
            manager.PasswordNo = Button(manager.PasswordAlert.transform, "NoButton", manager.NoPasswordReset);
            manager.PasswordYes = Button(manager.PasswordAlert.transform, "YesButton", manager.YesPasswordReset);

            manager.DisconnectAlert = Node(alerts, "DisconnectAlert", false);

            // The invitation dialog is a GameInvitationDialog whose own methods handle accepting
            // and declining; Fill makes its remaining fields.
            manager.InviteDialog = Node(alerts, "InviteDialog", false).AddComponent<GameInvitationDialog>();
            manager.InviteDialog.HostNameText = Child<TextMeshProUGUI>(manager.InviteDialog.transform, "HostName");
            manager.InviteDialog.AcceptButton = Button(manager.InviteDialog.transform, "AcceptButton", manager.InviteDialog.OnAcceptClick);
            manager.InviteDialog.DeclineButton = Button(manager.InviteDialog.transform, "DeclineButton", manager.InviteDialog.OnDeclineClick);
            Fill(manager.InviteDialog, manager.InviteDialog.transform);

            manager.AnnouncementAlert = Node(alerts, "AnnouncementAlert", false);
            manager.AnnouncementTitle = Child<TextMeshProUGUI>(manager.AnnouncementAlert.transform, "Title");
            manager.AnnouncementMessage = Child<TextMeshProUGUI>(manager.AnnouncementAlert.transform, "Message");
            Button(manager.AnnouncementAlert.transform, "CloseButton", manager.AnnouncementClose);

            manager.ReviewAlert = Node(alerts, "ReviewAlert", false);
            manager.ReviewYes = Button(manager.ReviewAlert.transform, "YesButton", manager.OnReviewYes);
            Button(manager.ReviewAlert.transform, "NoButton", manager.OnReviewNo);

            // A click anywhere during the book's intro skips it
            manager.OverrideCatch = Button(root, "OverrideCatch", manager.OverrideIntro).gameObject;
        }

        #endregion

        #region Wiring of the pages whose jobs are the accounts' and online play's (the scene's listeners)

        // A button under the parent whose click calls the target's method (a listener kept in the scene file)
        private static Button Click(Transform parent, string name, UnityEngine.Object target, string method)
        {
            // The same node as Button makes, but the click is stored as a persistent call by
            // method name instead of a runtime delegate.
            Button button = Button(parent, name);
            button.onClick.AddPersistentListener(target, method);
            return button;
        }

        // The same listener on an object the scene already holds (a button, or an image made clickable)
        private static void Click(Component on, UnityEngine.Object target, string method)
        {
            // Reuses a Button already on the object, such as one Fill made for a Button field, and
            // otherwise adds one, for instance to an Image.
            Button button = on.GetComponent<Button>() ?? on.gameObject.AddComponent<Button>();
            button.onClick.AddPersistentListener(target, method);
        }

        // A toggle's box, which takes the clicks; its checkmark lies in it and shows while ticked
        private static Button Box(Image checkmark, string name)
        {
            // The new button is created beside the checkmark, under the same parent, and the
            // checkmark is then moved into it, keeping its local values.
            Button box = Button(checkmark.transform.parent, name);
            checkmark.transform.SetParent(box.transform, false);
            return box;
        }

        // An input field whose end of editing hands its text to the target's method
        private static TMP_InputField Edit(Transform parent, string name, UnityEngine.Object target, string method)
        {
            TMP_InputField field = Child<TMP_InputField>(parent, name);
            field.onEndEdit.AddPersistentListener(target, method);
            return field;
        }

        /// <summary>
        /// Runs after Fill has made the account, linked-account and avatar-panel fields it reads; a
        /// field still null here would throw.
        /// </summary>
        private static void WireAccountPages(FieldGuideManager manager)
        {
            FieldGuideAccount account = manager.AccountManagement;
            // Each field reports twice: onValueChanged calls the Updating method on every change,
            // and onEndEdit calls the Update method when editing ends.
            account.DisplayNameField.onValueChanged.AddPersistentListener(account, nameof(FieldGuideAccount.OnUpdatingDisplayName));
            account.DisplayNameField.onEndEdit.AddPersistentListener(account, nameof(FieldGuideAccount.OnUpdateDisplayName));
            account.EmailField.onValueChanged.AddPersistentListener(account, nameof(FieldGuideAccount.OnUpdatingEmail));
            account.EmailField.onEndEdit.AddPersistentListener(account, nameof(FieldGuideAccount.OnUpdateEmail));
            Click(account.SaveButton, account, nameof(FieldGuideAccount.OnUpdateComplete));
            Click(account.CompleteButton, account, nameof(FieldGuideAccount.OnCompleteAccount));
            Click(account.CompletePasswordButton, account, nameof(FieldGuideAccount.OnCompletePasswordVisible));
            Click(account.CompleteConfirmButton, account, nameof(FieldGuideAccount.OnCompleteConfirm));
            Click(account.CompleteCancelButton, account, nameof(FieldGuideAccount.OnCompleteCancel));
            Edit(account.CompleteDialog.transform, "CompleteEmail", account, "set_" + nameof(FieldGuideAccount.EmailComplete));
            // The complete button, which Fill made on the right page, is moved into the
            // CompleteFrame.
            account.CompleteButton.transform.SetParent(account.CompleteFrame.transform, false);
            account.CompletePasswordField.onEndEdit.AddPersistentListener(account, "set_" + nameof(FieldGuideAccount.PasswordComplete));
            Click(account.LinkAccountButton, account, nameof(FieldGuideAccount.OnLinkAccountClick));
            Click(account.ResetPasswordButton, account, nameof(FieldGuideAccount.OnResetPasswordClick));
            Click(account.LogoutButton, account, nameof(FieldGuideAccount.OnLogoutClick));
            // Each checkmark becomes the content of a new toggle box, whose click calls the page's
            // method.
            Click(Box(account.AutoUpdateAvatarCheckmark, "AutoUpdateAvatarToggle"), account, nameof(FieldGuideAccount.OnAutoUpdateAvatarClick));
            Click(Box(account.GoldenSpeciesCheckmark, "GoldenSpeciesToggle"), account, nameof(FieldGuideAccount.OnGoldenSpeciesClick));
            Transform left = account.PageData.LeftPage;
            // The account page's avatar and species image are appended, so index 1 in
            // PlayerAvatarImages and SpeciesAvatarImages is the account page's, after the main
            // menu's at 0; Count - 1 picks the entry just added.
            manager.PlayerAvatarImages.Add(Avatar(left, "PlayerAvatar"));
            Click(manager.PlayerAvatarImages[manager.PlayerAvatarImages.Count - 1], account, nameof(FieldGuideAccount.OnPlayerAvatarClick));
            Click(left, "PlayerColorButton", account, nameof(FieldGuideAccount.OnPlayerColorClick));
            manager.SpeciesAvatarImages.Add(Child<Image>(left, "SpeciesAvatar"));
            Click(manager.SpeciesAvatarImages[manager.SpeciesAvatarImages.Count - 1], account, nameof(FieldGuideAccount.OnSpeciesAvatarClick));
            manager.RankingLabels.Add(Child<TextMeshProUGUI>(left, "Rank"));
            manager.GamesLabels.Add(Child<TextMeshProUGUI>(left, "Games"));

            FieldGuideLinkedAccount linked = manager.LinkedAccounts;
            Click(linked.LinkThis, linked, nameof(FieldGuideLinkedAccount.OnLinkThis));
            Click(linked.LinkFacebook, linked, nameof(FieldGuideLinkedAccount.OnLinkFacebook));
            Click(linked.BackButton, linked, nameof(FieldGuideLinkedAccount.OnBack));
            foreach (string method in new[] { nameof(FieldGuideLinkedAccount.OnUnlinkThis), nameof(FieldGuideLinkedAccount.OnUnlinkFacebook),
                nameof(FieldGuideLinkedAccount.OnUnlinkOtherOne), nameof(FieldGuideLinkedAccount.OnUnlinkOtherTwo) })
            {
                // On its link's background (ThisBackground ...), which the page shows only while that link is there
                var background = (Image)typeof(FieldGuideLinkedAccount).GetField(method.Substring("OnUnlink".Length) + "Background").GetValue(linked);
                // The background field is the method name without OnUnlink plus Background, and
                // the button name the method name without On plus Button: OnUnlinkThis gives
                // ThisBackground and UnlinkThisButton. If no such field exists, GetField returns
                // null and the loop throws.
                Click(background.transform, method.Substring(2) + "Button", linked, method);
            }

            // The three panel types are handled through reflection on shared public field names;
            // each must declare public LeftButton, RightButton and TemplateButton fields, or
            // GetField returns null and the call throws.
            foreach (MonoBehaviour panel in new MonoBehaviour[] { manager.PlayerAvatar, manager.PlayerColor, manager.SpeciesAvatar })
            {
                Type type = panel.GetType();
                Click((Button)type.GetField("LeftButton").GetValue(panel), panel, "OnLeftClick");
                Click((Button)type.GetField("RightButton").GetValue(panel), panel, "OnRightClick");
                Click(panel.transform, "CancelButton", panel, "OnCancel");
                // The template button is its own target, so its click calls the template's
                // OnClick.
                var template = (Component)type.GetField("TemplateButton").GetValue(panel);
                Click(template, template, "OnClick");
            }
        }

        /// <summary>
        /// Like WireAccountPages, this relies on Fill having made every field it reads.
        /// </summary>
        private static void WireSocialPages(FieldGuideManager manager)
        {
            FieldGuideFriends friends = manager.FriendsManagement;
            friends.Searchbox.onEndEdit.AddPersistentListener(friends, nameof(FieldGuideFriends.OnSearchFriendEndEdit));
            Click(friends.SearchButton, friends, nameof(FieldGuideFriends.OnFriendSearch));
            Click(friends.ResultAddFriend, friends, nameof(FieldGuideFriends.OnAddFriend));
            Click(friends.NoResultButton, friends, nameof(FieldGuideFriends.OnSearchAgainClick));
            Click(friends.ReferButton, friends, nameof(FieldGuideFriends.OnReferFriend));
            Click(friends.RightButton, friends, nameof(FieldGuideFriends.OnFrontPageForward));
            Click(friends.InfoChat, friends, nameof(FieldGuideFriends.OnFriendChat));
            Click(friends.InfoDialog.transform, "CloseButton", friends, nameof(FieldGuideFriends.OnFriendClose));
            Click(friends.InfoDialog.transform, "RemoveButton", friends, nameof(FieldGuideFriends.OnRemoveFriend));
            foreach (FieldGuideFriendList list in new[] { manager.FriendListOne, manager.FriendListTwo })
            {
                Click(list.RightButton, list, nameof(FieldGuideFriendList.OnPageForward));
                Click(list.PageData.RightPage, "BackButton", list, nameof(FieldGuideFriendList.OnPageBack));
            }
            // Four buttons from the friends page and eight from each list, twenty in all, each
            // calling its own OnClick.
            foreach (FieldGuideFriendSelectButton button in friends.FriendButtons.Concat(manager.FriendListOne.Buttons).Concat(manager.FriendListTwo.Buttons))
            {
                Click(button, button, nameof(FieldGuideFriendSelectButton.OnClick));
            }

            FieldGuideChat chat = manager.ChatPage;
            chat.ChatMessage.onEndEdit.AddPersistentListener(chat, nameof(FieldGuideChat.OnEndEdit));
            Click(chat.ChatSend, chat, nameof(FieldGuideChat.OnSendGameMessage));
            Click(chat.ChatMute, chat, nameof(FieldGuideChat.OnFriendMute));
            // The chat view gets a ScrollRect on its own object, assigned explicitly.
            chat.ChatView.ScrollRect = chat.ChatView.gameObject.AddComponent<ScrollRect>();
            // Template is a non-public field of the select line view, read from the select view's
            // item template; its click calls its own OnClick.
            var conversation = (Component)typeof(EvoChat.EvoChatSelectLineView).GetField("Template", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(chat.SelectView.DefaultItem);
            Click(conversation, conversation, "OnClick");

            FieldGuideDiscoveries discoveries = manager.DiscoveryManagerment;
            Click(discoveries.NextButton, discoveries, nameof(FieldGuideDiscoveries.OnFrontPageForward));
            Click(discoveries.DialogShare, discoveries, nameof(FieldGuideDiscoveries.OnShareClick));
            Click(discoveries.DialogContainer.transform, "CloseButton", discoveries, nameof(FieldGuideDiscoveries.SketchClose));
            // Frame i calls ShowSketch(i) through a persistent int argument; a Button already on
            // the frame is reused.
            for (int i = 0; i < discoveries.DiscoveriesFrames.Count; i++)
            {
                (discoveries.DiscoveriesFrames[i].GetComponent<Button>() ?? discoveries.DiscoveriesFrames[i].AddComponent<Button>())
                    .onClick.AddPersistentListener(discoveries, nameof(FieldGuideDiscoveries.ShowSketch), i);
            }
            foreach (FieldGuideDiscoveryList list in new[] { manager.DiscoveryListOne, manager.DiscoveryListTwo })
            {
                Click(list.BackButton, list, nameof(FieldGuideDiscoveryList.OnPageBack));
                Click(list.NextButton, list, nameof(FieldGuideDiscoveryList.OnPageForward));
                // List frames always get a new Button, each passing its index to ShowSketch.
                for (int i = 0; i < list.DiscoveriesFrames.Count; i++)
                {
                    list.DiscoveriesFrames[i].AddComponent<Button>().onClick.AddPersistentListener(list, nameof(FieldGuideDiscoveryList.ShowSketch), i);
                }
            }
        }

        /// <summary>
        /// The scroll's BackButton is a new node; the other listeners go on objects that Fill made
        /// during BuildOnlineScroll.
        /// </summary>
        private static void WireOnlineScroll(FieldGuideOnlineScroll scroll)
        {
            Click(scroll.transform, "BackButton", scroll, nameof(FieldGuideOnlineScroll.BackClick));

            FieldGuideMatchmaker matchmaker = scroll.Matchmaker;
            Click(matchmaker.LeaveButton, matchmaker, nameof(FieldGuideMatchmaker.OnLeave));
            Click(matchmaker.AIGameButton, matchmaker, nameof(FieldGuideMatchmaker.OnAIGame));
            matchmaker.ChatMessage.onEndEdit.AddPersistentListener(matchmaker, nameof(FieldGuideMatchmaker.OnEndEdit));
            Click(matchmaker.transform, "ChatSend", matchmaker, nameof(FieldGuideMatchmaker.OnSendGameMessage));

            FieldGuideMultiplayer multiplayer = scroll.Multiplayer;
            // The two tab buttons share OnTabClick: FriendsButton passes false and AIButton true.
            multiplayer.FriendsButton.onClick.AddListener(() => multiplayer.OnTabClick(false));
            multiplayer.AIButton.onClick.AddListener(() => multiplayer.OnTabClick(true));
            Click(multiplayer.AILeftButton, multiplayer, nameof(FieldGuideMultiplayer.OnAILeftClick));
            Click(multiplayer.AIRightButton, multiplayer, nameof(FieldGuideMultiplayer.OnAIRightClick));
            Click(multiplayer.FriendLeftButton, multiplayer, nameof(FieldGuideMultiplayer.OnFriendLeftClick));
            Click(multiplayer.FriendRightButton, multiplayer, nameof(FieldGuideMultiplayer.OnFriendRightClick));
            Click(multiplayer.PlayNowButton, multiplayer, nameof(FieldGuideMultiplayer.PlayNowClick));
            Click(multiplayer.transform, "OptionsButton", multiplayer, nameof(FieldGuideMultiplayer.OpenOptions));
            Click(multiplayer.transform, "BackButton", multiplayer, nameof(FieldGuideMultiplayer.BackClick));
            // The options dialog's buttons are new nodes under the OptionsDialog transform that
            // Fill created.
            Click(multiplayer.OptionsDialog, "CloseButton", multiplayer, nameof(FieldGuideMultiplayer.CloseOptions));
            Click(multiplayer.OptionsDialog, "BiomeLeftButton", multiplayer, nameof(FieldGuideMultiplayer.OnOptionBiomeLeftClick));
            Click(multiplayer.OptionsDialog, "BiomeRightButton", multiplayer, nameof(FieldGuideMultiplayer.OnOptionBiomeRightClick));
            Click(multiplayer.OptionsSimulPlayToggle, multiplayer, nameof(FieldGuideMultiplayer.OnOptionsSimulPlayClick));
            multiplayer.OptionsTime.onValueChanged.AddPersistentListener(multiplayer, nameof(FieldGuideMultiplayer.OnOptionsTurnTimeChanged));
            // The true flag finds the Friend draggable under the template while the tree is still
            // inactive.
            FieldGuideFriendDraggable friend = multiplayer.FriendTemplate.GetComponentInChildren<FieldGuideFriendDraggable>(true);
            Click(friend, friend, nameof(FieldGuideFriendDraggable.OnClick));
            EventTrigger trigger = friend.gameObject.AddComponent<EventTrigger>();
            trigger.triggers.Add(Trigger(EventTriggerType.PointerEnter, friend, nameof(FieldGuideFriendDraggable.OnHoverOver)));
            trigger.triggers.Add(Trigger(EventTriggerType.PointerExit, friend, nameof(FieldGuideFriendDraggable.OnHoverOut)));

            FieldGuidePrivateLobby lobby = scroll.PrivateLobby;
            lobby.ChatMessage.onEndEdit.AddPersistentListener(lobby, nameof(FieldGuidePrivateLobby.OnEndEdit));
            Click(lobby.ChatSend, lobby, nameof(FieldGuidePrivateLobby.OnSendGameMessage));
            Click(lobby.PlayNowButton, lobby, nameof(FieldGuidePrivateLobby.OnPlayNowClick));
            Click(lobby.transform, "CloseButton", lobby, nameof(FieldGuidePrivateLobby.OnCloseClick));
        }

        #endregion

        #region Paywall prefab

        /// <summary>
        /// The prefab root is created inactive and unparented and is returned that way; its three
        /// buttons call the paywall's methods through persistent calls.
        /// </summary>
        public static GameObject BuildPaywall()
        {
            GameObject root = Node(null, "Paywall", false);
            PaywallScreen paywall = root.AddComponent<PaywallScreen>();
            paywall.PaywallCloseButton = Button(root.transform, "CloseButton");
            paywall.PaywallCloseButton.onClick.AddPersistentListener(paywall, nameof(PaywallScreen.OnClose));
            paywall.PaywallBuyButton = Button(root.transform, "BuyButton");
            paywall.PaywallBuyButton.onClick.AddPersistentListener(paywall, nameof(PaywallScreen.OnPayNow));
            paywall.PaywallRestoreButton = Button(root.transform, "RestoreButton");
            paywall.PaywallRestoreButton.onClick.AddPersistentListener(paywall, nameof(PaywallScreen.OnRestorePurchases));
            paywall.RegularText = Child<TextMeshProUGUI>(root.transform, "RegularText");
            // Both price texts start hidden.
            paywall.RegularText.gameObject.SetActive(false);
            paywall.SaleText = Child<TextMeshProUGUI>(root.transform, "SaleText");
            paywall.SaleText.gameObject.SetActive(false);
            // Any asset this Fill needs comes from the shared cache, which BuildPaywall does not
            // clear.
            Fill(paywall, root.transform);
            return root;
        }

        #endregion

        #region Scene objects

        /// <summary>
        /// Every node gets a RectTransform; active is set before parenting, and a null parent
        /// leaves the object at the scene's top level, as for the Canvas and the Paywall root.
        /// </summary>
        private static GameObject Node(Transform parent, string name, bool active = true)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.SetActive(active);
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        private static T Child<T>(Transform parent, string name) where T : Component => Node(parent, name).AddComponent<T>();

        /// <summary>
        /// The Image is added first and made the button's target graphic; without onClick the
        /// button gets no listener here, and callers add a persistent one.
        /// </summary>
        private static Button Button(Transform parent, string name, UnityEngine.Events.UnityAction onClick = null)
        {
            GameObject go = Node(parent, name);
            Image image = go.AddComponent<Image>();
            Button button = go.AddComponent<Button>();
            button.image = image;
            if (onClick != null) button.onClick.AddListener(onClick);
            return button;
        }

        /// <summary>
        /// One instance per type: the first request creates and fills it, and later ones get the
        /// same object. Sprites come from Resources, and a path with no asset adds null to the
        /// list.
        /// </summary>
        private static T Asset<T>() where T : ScriptableObject
        {
            if (s_assets.TryGetValue(typeof(T), out ScriptableObject asset)) return (T)asset;
            T created = ScriptableObject.CreateInstance<T>();
            s_assets[typeof(T)] = created;
            switch (created)
            {
                case PlayerAvatarManager players:
                    for (int i = 0; i < AvatarCount; i++) players.PlayerSprites.Add(Resources.Load<Sprite>("UI/Avatars/Player" + i));
                    for (int i = 0; i < ColorCount; i++) { players.PrimaryColors.Add(Color.white); players.SecondaryColors.Add(Color.black); }
                    // Each of the six personalities gets three variants n = 0 to 2, set for
                    // Beginner difficulty, e.g. UI/Avatars/AI_Balanced0 as variant 0.
                    foreach (AIPersonality personality in s_personalities)
                        for (int n = 0; n < 3; n++)
                            players.SetAIAvatarSprite(AIDifficulty.Beginner, personality, Resources.Load<Sprite>("UI/Avatars/AI_" + personality + n), n);
                    break;
                case CreatureCreatorManager creatures:
                    // The creature count comes from a new CreatureCreatorDatabase; for each
                    // creature i, a sketch, a header and an empty commissioner string go into
                    // three parallel lists at index i.
                    for (int i = 0; i < new CreatureCreatorDatabase().CreatureCount; i++)
                    {
                        creatures.CreatureCreaterImages.Add(Resources.Load<Sprite>("UI/CreatureCreator/Sketch" + i));
                        creatures.CreatureCreaterHeader.Add(Resources.Load<Sprite>("UI/CreatureCreator/Header" + i));
                        creatures.CreatureCreaterCommissioner.Add(string.Empty);
                    }
                    break;
                case SpeciesAvatarManager species:
                    // All nine lists receive the same Avatar0 to Avatar27 sprites.
                    foreach (List<Sprite> sprites in new[] { species.CarnivoreSprites, species.CarnivoreVariantOneSprites, species.CarnivoreVariantTwoSprites,
                        species.CarnivoreVariantThreeSprites, species.OmnivoreSprites, species.OmnivoreVariantOneSprites, species.OmnivoreVariantTwoSprites,
                        species.OmnivoreVariantThreeSprites, species.OutlineSprites })
                        for (int i = 0; i < AvatarCount; i++) sprites.Add(Resources.Load<Sprite>("UI/Species/Avatar" + i));
                    break;
            }
            return created;
        }

        // Gives each field that the scene file sets and that is still empty its object: a blank engine object (a child named
        // after the field), the book's shared asset, the object of that type above it (its manager or parent), or else a
        // child holding that component, filled in turn. Lists keep what the builder put in them.
        private static void Fill(Component component, Transform under) => Fill(component, under, null);

        // The named fields only, with their objects under a panel of the page (a dialog's own parts)
        private static void Fill(Component component, Transform under, params string[] only)
        {
            // Walks from the component's type up through its base types, stopping before
            // MonoBehaviour; DeclaredOnly makes each field appear once, on the class that declares
            // it.
            for (Type type = component.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Of the stand-ins' own components, only a list view's item template and scroll rect are set in the scene
                    if (IsStandIn(type) && field.Name != "DefaultItem" && field.Name != "ScrollRect") continue;
                    // A null list means every field is taken.
                    if (only != null && !only.Contains(field.Name)) continue;
                    // Skips fields that are neither public nor marked SerializeField, fields
                    // marked HideInInspector or NonSerialized, and readonly fields.
                    if (!(field.IsPublic || field.IsDefined(typeof(SerializeField), false)) || field.IsDefined(typeof(HideInInspector), false)
                        || field.IsDefined(typeof(NonSerializedAttribute), false) || field.IsInitOnly) continue;
                    // Only fields of UnityEngine.Object types that are still null are filled,
                    // compared with Unity's null check; lists and plain values are not Object
                    // types, so they are never touched.
                    if (!typeof(UnityEngine.Object).IsAssignableFrom(field.FieldType) || (UnityEngine.Object)field.GetValue(component) != null) continue;
                    object value = Blank(field.FieldType, field.Name, component.transform, under);
                    // When Blank returns null, the field keeps its current value.
                    if (value != null) field.SetValue(component, value);
                }
            }
        }

        private static object Blank(Type type, string name, Transform owner, Transform under)
        {
            // GameObject and Transform fields get a new node named after the field, placed under
            // the given parent.
            if (type == typeof(GameObject)) return Node(under, name);
            if (type == typeof(Transform) || type == typeof(RectTransform)) return Node(under, name).transform;
            // A sprite is loaded from Resources at UI/ plus the field name and stays null if none
            // is there.
            if (type == typeof(Sprite)) return Resources.Load<Sprite>("UI/" + name);
            if (type == typeof(Material)) return new Material((Shader)null);
            // ScriptableObject fields share the one cached asset of their type.
            if (typeof(ScriptableObject).IsAssignableFrom(type)) return AssetOf(type);
            // Any other type that is not a component gets nothing.
            if (!typeof(Component).IsAssignableFrom(type)) return null;
            if (type.IsAbstract && IsStandIn(type))
            {
                // An abstract engine-assembly type is replaced by the first concrete Component
                // subtype in that assembly's GetTypes list, or null if there is none.
                type = type.Assembly.GetTypes().FirstOrDefault(t => !t.IsAbstract && type.IsAssignableFrom(t) && typeof(Component).IsAssignableFrom(t));
            }
            if (type == null || type.IsAbstract) return null;
            if (!IsStandIn(type))
            {
                // Game components are looked up first on the owner's object and then up its
                // ancestors, so a FieldGuideManager field on anything under the Canvas gets the
                // manager on the root.
                for (Transform t = owner; t != null; t = t.parent)
                {
                    Component above = t.gameObject.GetComponent(type);
                    if (above != null) return above;
                }
            }
            // Engine types skip that search and always get a new node of their own, so two Image
            // fields never share one object.
            GameObject go = Node(under, name);
            // A Button or Toggle gets an Image first, and a Button without a target graphic is
            // given that Image.
            if (type == typeof(Button) || type == typeof(Toggle)) go.AddComponent<Image>();
            Component added = go.AddComponent(type);
            if (added is Button button && button.image == null) button.image = go.GetComponent<Image>();
            if (added is ColorAvatar avatar) avatar.Avatar = Child<Image>(go.transform, "Avatar");
            // A new game component is filled under its own node in turn; a field whose type
            // already sits on that node or above it resolves through the search, which keeps types
            // that refer to each other from recursing without end.
            if (!IsStandIn(type)) Fill(added, go.transform);
            return added;
        }

        /// <summary>
        /// True for types declared in the same assembly as MonoBehaviour; Fill sets only their
        /// DefaultItem and ScrollRect fields, and Blank neither searches ancestors for them nor
        /// fills them.
        /// </summary>
        private static bool IsStandIn(Type type) => type.Assembly == typeof(MonoBehaviour).Assembly;

        /// <summary>
        /// Calls Asset&lt;T&gt; by reflection with the runtime type, so Fill's assets come from the
        /// same cache as the manager's PlayerAvatars and SpeciesAvatars.
        /// </summary>
        private static ScriptableObject AssetOf(Type type) =>
            (ScriptableObject)typeof(MainMenuScene).GetMethod(nameof(Asset), BindingFlags.Static | BindingFlags.NonPublic).MakeGenericMethod(type).Invoke(null, null);

        #endregion
    }
}
