// What a level's SequenceController reaches in the play space: the prefabs that PlaySpaceUI.InitializeSequence loads
// (ScriptedSequence/UI/SequenceIntro, SequenceFade, SequenceHost: the intro pages, the fader and the guide with its
// bubble and next button) and the sequence parts of the WorldSpaceUI (hint card, telestrator marks, tooltip, completion).
using EvoSequence;
using Evo.PlaySpace;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Evolution.Host
{
    /// <summary>
    /// Each builder creates UI objects that all carry a RectTransform, and wires the buttons by
    /// method name through Listener components.
    /// </summary>
    public static class SequenceUI
    {
        /// <summary>
        /// The builder methods themselves are passed, not their results, so nothing is built here.
        /// </summary>
        public static void Register()
        {
            Resources.RegisterPrefab("ScriptedSequence/UI/SequenceIntro", BuildIntro);
            Resources.RegisterPrefab("ScriptedSequence/UI/SequenceFade", BuildFade);
            Resources.RegisterPrefab("ScriptedSequence/UI/SequenceHost", BuildGuide);
        }

        private static GameObject BuildIntro()
        {
            GameObject root = Root("SequenceIntro");
            var intro = root.AddComponent<SequenceIntroUI>();
            // The cast holds because Node creates every object with a RectTransform.
            intro.BubbleTransform = (RectTransform)Node(root, "Bubble").transform;
            intro.SequenceText = Node(intro.BubbleTransform.gameObject, "Text").AddComponent<TextMeshProUGUI>();
            intro.CardImage = Node(root, "Card").AddComponent<Image>();
            // Listener looks the handler up by name when clicked: with HasArgument false on a
            // Button it needs a method with no parameters, and it throws MissingMethodException
            // otherwise; nameof keeps the name in step with the method.
            Button(root, "NextButton", intro, nameof(SequenceIntroUI.OnAdvanceClick));
            Button(root, "SkipButton", intro, nameof(SequenceIntroUI.OnSkipClick));
            return root;
        }

        private static GameObject BuildFade()
        {
            GameObject root = Root("SequenceFade");
            // The fader Image sits on the root itself, so it covers the root's own rect.
            root.AddComponent<SequenceFadeUI>().Fader = root.AddComponent<Image>();
            return root;
        }

        // The guide: its parchment with the text, its head with the expression, the next (fast-forward) and retry buttons.
        private static GameObject BuildGuide()
        {
            GameObject root = Root("SequenceHost");
            var guide = root.AddComponent<SequenceGuideUI>();
            // The Animator is added without a controller, and SequenceGuideExpressions is a blank
            // instance.
            guide.Animator = root.AddComponent<Animator>();
            guide.GuideTransform = (RectTransform)root.transform;
            guide.SequenceGuideExpressions = ScriptableObject.CreateInstance<SequenceGuide>();
            GameObject parchment = Node(root, "Parchment");
            guide.ParchmentTransform = (RectTransform)parchment.transform;
            guide.SequenceText = Node(parchment, "Text").AddComponent<TextMeshProUGUI>();
            GameObject panel = Node(root, "Panel");
            guide.PanelTransform = (RectTransform)panel.transform;
            GameObject head = Node(panel, "Head");
            guide.HeadTransform = (RectTransform)head.transform;
            guide.SequenceExpression = head.AddComponent<Image>();
            GameObject buttons = Node(root, "Buttons");
            guide.FFButtonTransform = (RectTransform)buttons.transform;
            guide.FastForwardButton = Button(buttons, "NextButton", guide, nameof(SequenceGuideUI.OnSequenceNext)).image;
            // The next and retry buttons both call OnSequenceNext; the guide stores the Image of
            // each, not the Button.
            guide.FailureButton = Button(buttons, "RetryButton", guide, nameof(SequenceGuideUI.OnSequenceNext)).image;
            return root;
        }

        // The WorldSpaceUI's sequence parts, hidden until a step shows them.
        public static void BuildWorldSpaceParts(WorldSpaceUI ui)
        {
            GameObject root = ui.gameObject;
            ui.SequenceCardAnimator = Node(root, "SequenceCard").AddComponent<Animator>();
            ui.TelestratorArrow = (RectTransform)Node(root, "TelestratorArrow").transform;
            ui.TelestratorCircle = (RectTransform)Node(root, "TelestratorCircle").transform;
            ui.TelestratorCrossOut = (RectTransform)Node(root, "TelestratorCrossOut").transform;
            ui.SequenceTooltip = Node(root, "SequenceTooltip");
            ui.SequenceTooltipBox = (RectTransform)Node(ui.SequenceTooltip, "Box").transform;
            ui.SequenceTooltipArrow = (RectTransform)Node(ui.SequenceTooltip, "Arrow").transform;
            // The text and the Localize share one object, and the field holds the Localize
            // component.
            ui.SequenceTooltipText = Node(ui.SequenceTooltipBox.gameObject, "Text").AddComponent<TextMeshProUGUI>().gameObject.AddComponent<Localize>();
            ui.SequenceCompletion = Node(root, "SequenceCompletion");
            Node(ui.SequenceCompletion, "Text").AddComponent<TextMeshProUGUI>().text = "Level complete!";
            ui.SequenceCompletion.SetActive(false);
        }

        /// <summary>
        /// The root starts inactive, so Awake on every component added under it, including each
        /// Listener, waits until it is activated or copied.
        /// </summary>
        private static GameObject Root(string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.SetActive(false);
            return go;
        }

        /// <summary>
        /// Passing false keeps the new child's default local position, rotation and scale under its
        /// parent.
        /// </summary>
        private static GameObject Node(GameObject parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>
        /// Listener.Awake subscribes to the Button on its own object, so all three components must
        /// sit on the same object.
        /// </summary>
        private static Button Button(GameObject parent, string name, Component target, string method)
        {
            GameObject go = Node(parent, name);
            go.AddComponent<Image>();
            var button = go.AddComponent<Button>();
            var listener = go.AddComponent<Listener>();
            listener.Target = target;
            listener.Method = method;
            return button;
        }
    }
}
