// The developer tools' scenes: each test script of the first commit in a scene of its own, with only what it touches.
// One builder per scene in host/<Name>ToolScene.cs; placeholder art is a MeshRenderer on an object named after it.
using UnityEngine;
using UnityEngine.UI;

namespace Evolution.Host
{
    public static partial class ToolScenes
    {
        public const string CardDealing = "CardDealing", CardFanning = "CardFanning", Badges = "Badges",
            BadgeMovement = "BadgeMovement", BadgePreviewer = "BadgePreviewer", Plants = "Plants",
            WateringHoleCards = "WateringHoleCards", CardTester = "CardTester", Trailer = "Trailer", Admin = "Admin";

        private static void Camera()
        {
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
        }

        // A world object with placeholder art.
        private static GameObject Mesh(string name, Transform parent, Vector3 localPosition)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            return go;
        }

        private static GameObject Empty(string name, Transform parent, Vector3 localPosition)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;
            return go;
        }

        // Prefabs live under an inactive root: their copies are active, as a prefab asset's are.
        private static Transform Prefabs()
        {
            var root = new GameObject("Prefabs");
            root.SetActive(false);
            return root.transform;
        }

        private static Transform Canvas(string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.AddComponent<Canvas>();
            return go.transform;
        }

        private static T Ui<T>(string name, Transform parent) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }

        // A button with its label, its click wired as a listener set in the scene.
        private static Button Button(string name, Transform parent, string label, UnityEngine.Events.UnityAction onClick)
        {
            Button button = Ui<Button>(name, parent);
            Ui<Text>("Label", button.transform).text = label;
            if (onClick != null) button.onClick.AddListener(onClick);
            return button;
        }

        // A form's fields in tab order (their navigation down and up), and UITabBehavior on the form to follow it.
        internal static void TabBetween(Component form, params Selectable[] fields)
        {
            for (int i = 0; i < fields.Length; i++)
            {
                fields[i].navigation = new Navigation
                {
                    selectOnUp = i > 0 ? fields[i - 1] : null,
                    selectOnDown = i + 1 < fields.Length ? fields[i + 1] : null
                };
            }
            if (form.GetComponent<UITabBehavior>() == null) form.gameObject.AddComponent<UITabBehavior>();
        }

        private static Vector3[] Row(int count, float spacing, float z = 0f)
        {
            var positions = new Vector3[count];
            for (int i = 0; i < count; i++) positions[i] = new Vector3((i - (count - 1) / 2f) * spacing, 0f, z);
            return positions;
        }
    }
}
