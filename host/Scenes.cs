// The scenes the game's code expects, built as a scene file would hold them: only what the jobs' code touches,
// with the game's own references wired as the editor's inspector would.
using System;
using Evo;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Evolution.Host
{
    /// <summary>
    /// Scenes are built in code rather than loaded from files: Register pairs each scene name with
    /// the builder that creates that scene's objects and assigns the references its components
    /// read.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// The names the main scenes are registered under; the tool scenes' names come from
        /// ToolScenes.
        /// </summary>
        public const string Boot = "Boot", Loading = "Loading", MainMenu = "MainMenu", PlaySpace = "PlaySpace";

        // Boot is registered first: it is the first scene of the build (build index 0).
        public static void Register()
        {
            SceneManager.RegisterScene(Boot, BuildBoot);
            SceneManager.RegisterScene(Loading, BuildLoading);
            SceneManager.RegisterScene(MainMenu, MainMenuScene.Build);
            // The paywall is registered with Resources as a prefab at MainMenuScene.PaywallPath,
            // not as a scene.
            Resources.RegisterPrefab(MainMenuScene.PaywallPath, MainMenuScene.BuildPaywall, false);
            SceneManager.RegisterScene(PlaySpace, PlaySpaceScene.Build);
            SceneManager.RegisterScene(ToolScenes.CardDealing, ToolScenes.BuildCardDealing);
            SceneManager.RegisterScene(ToolScenes.CardFanning, ToolScenes.BuildCardFanning);
            SceneManager.RegisterScene(ToolScenes.Badges, ToolScenes.BuildBadges);
            SceneManager.RegisterScene(ToolScenes.BadgeMovement, ToolScenes.BuildBadgeMovement);
            SceneManager.RegisterScene(ToolScenes.BadgePreviewer, ToolScenes.BuildBadgePreviewer);
            SceneManager.RegisterScene(ToolScenes.Plants, ToolScenes.BuildPlants);
            SceneManager.RegisterScene(ToolScenes.WateringHoleCards, ToolScenes.BuildWateringHoleCards);
            SceneManager.RegisterScene(ToolScenes.CardTester, ToolScenes.BuildCardTester);
            SceneManager.RegisterScene(ToolScenes.Trailer, ToolScenes.BuildTrailer);
            SceneManager.RegisterScene(ToolScenes.Admin, ToolScenes.BuildAdmin);
            // CampaignMapScene does its own registration.
            CampaignMapScene.Register();
        }

        /// <summary>
        /// Boot holds nothing but a PlatformManager on an object of its own.
        /// </summary>
        private static void BuildBoot()
        {
            new GameObject("PlatformManager").AddComponent<PlatformManager>();
        }

        /// <summary>
        /// The canvas root is created inactive, every LoadingScreen field is assigned, and the root
        /// is activated last, so LoadingScreen's Awake and OnEnable run with their references
        /// already set; activating earlier would run them against unassigned fields.
        /// </summary>
        private static void BuildLoading()
        {
            Camera();
            GameObject root = Inactive("LoadingCanvas");
            root.AddComponent<Canvas>();
            LoadingScreen screen = root.AddComponent<LoadingScreen>();
            screen.RatioController = Child<AspectRatioFitter>(root, "Ratio");
            // The sequence guide is a fresh ScriptableObject instance made at run time, not an
            // asset.
            screen.SequenceGuideExpression = ScriptableObject.CreateInstance<EvoSequence.SequenceGuide>();

            // Each of the three panels (normal, tutorial, trait tablet) is created inactive by
            // Panel, so it stays hidden until LoadingScreen activates it.
            GameObject normal = Panel(root, "NormalLoading");
            screen.NormalLoading = (RectTransform)normal.transform;
            screen.NormalLoadingSlider = Child<Slider>(normal, "Slider");
            // The normal panel's continue button is not stored on the screen; only its click is
            // wired.
            ContinueButton(normal, screen);

            GameObject tutorial = Panel(root, "TutorialLoading");
            screen.TutorialLoading = (RectTransform)tutorial.transform;
            screen.TutorialLoadingExpression = Child<Image>(tutorial, "Expression");
            screen.TutorialLoadingDescription = Child<TextMeshProUGUI>(tutorial, "Description");
            screen.TutorialLoadingImage = Child<Image>(tutorial, "Image");
            screen.TutorialLoadingSlider = Child<Slider>(tutorial, "Slider");
            screen.TutorialLoadingText = Child<TextMeshProUGUI>(tutorial, "Text");
            screen.TutorialLoadingButton = ContinueButton(tutorial, screen);

            GameObject tablet = Panel(root, "TraitTablet");
            screen.TraitTabletLoading = (RectTransform)tablet.transform;
            screen.TraitTabletTraitImage = Child<Image>(tablet, "TraitImage");
            // The hint and observation boxes are nested inactive panels inside the tablet, each
            // with its own title, description, slider and continue button.
            GameObject hint = Panel(tablet, "HintBox");
            screen.TraitTabletHintBox = (RectTransform)hint.transform;
            screen.TraitTabletHintTitle = Child<Image>(hint, "Title");
            screen.TraitTabletHintDescription = Child<I2.Loc.Localize>(hint, "Description");
            screen.TraitTabletHintSlider = Child<Slider>(hint, "Slider");
            screen.TraitTabletHintButton = ContinueButton(hint, screen);
            GameObject observation = Panel(tablet, "ObservationBox");
            screen.TraitTabletObservationBox = (RectTransform)observation.transform;
            screen.TraitTabletObservationTitle = Child<Image>(observation, "Title");
            screen.TraitTabletObservationDescription = Child<I2.Loc.Localize>(observation, "Description");
            screen.TraitTabletObservationSlider = Child<Slider>(observation, "Slider");
            screen.TraitTabletObservationButton = ContinueButton(observation, screen);
            root.SetActive(true);
        }

        /// <summary>
        /// The MainCamera tag is what Unity's Camera.main looks up.
        /// </summary>
        private static void Camera()
        {
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
        }

        /// <summary>
        /// The RectTransform lets the object sit under a Canvas; deactivating it at once delays
        /// Awake of components added later until activation.
        /// </summary>
        private static GameObject Inactive(string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.SetActive(false);
            return go;
        }

        /// <summary>
        /// worldPositionStays false keeps the local layout instead of compensating for the parent's
        /// transform; the panel stays inactive under its parent.
        /// </summary>
        private static GameObject Panel(GameObject parent, string name)
        {
            GameObject go = Inactive(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>
        /// The child itself is active but stays inactive in the hierarchy while any ancestor is.
        /// </summary>
        private static T Child<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        // The loading screen's continue button: its click calls LoadingScreen.OnContinue (a listener set in the scene).
        private static Image ContinueButton(GameObject parent, LoadingScreen screen)
        {
            // The Image is returned rather than the Button, because LoadingScreen's
            // continue-button fields hold the Image.
            Image image = Child<Image>(parent, "ContinueButton");
            image.gameObject.AddComponent<Button>().onClick.AddListener(screen.OnContinue);
            return image;
        }
    }
}
