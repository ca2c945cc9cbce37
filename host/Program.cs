// The program's start: options, the frame loop and the input commands; prints what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Evolution.Host
{
    /// <summary>
    /// Drives the game without a window. Start loads the scenes, Run reads one command per line,
    /// and each command becomes simulated input followed by engine frames of FrameTime seconds.
    /// Screen prints the active objects and the table as text.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// Every frame steps the engine by this fixed time. "wait" turns seconds into whole frames
        /// by rounding up.
        /// </summary>
        public const float FrameTime = 1f / 30f;

        /// <summary>
        /// Start runs before the first command is read, so the Boot scene, and any --scene, are
        /// loaded before input is read.
        /// </summary>
        public static int Main(string[] args)
        {
            string input = Option(args, "--input");
            Start(args, Console.Out);
            // Commands come from the --input file when one is given, otherwise from standard
            // input. The using disposes whichever reader was chosen once Run returns.
            using (TextReader reader = input != null ? new StreamReader(input) : Console.In)
                return Run(reader, Console.Out);
        }

        // Options: --data DIR, --seed N, --scene NAME (started after Boot, as a scene opened in the editor).
        public static void Start(string[] args, TextWriter output = null)
        {
            string data = Option(args, "--data");
            // Relative directories are made full against the current directory now, so the
            // environment variable holds an absolute path.
            if (data != null) Environment.SetEnvironmentVariable("EVOLUTION_DATA_DIR", Path.GetFullPath(data));
            string server = Option(args, "--server");
            // Setting this variable turns on Live, which makes Pace and NextLine keep frames in
            // step with the wall clock.
            if (server != null) Environment.SetEnvironmentVariable("EVOLUTION_SERVER_DIR", Path.GetFullPath(server));
            string seed = Option(args, "--seed");
            // A seed fixes UnityEngine.Random's sequence before any scene loads. A value that is
            // not a number throws here, before Boot loads.
            if (seed != null) UnityEngine.Random.InitState(int.Parse(seed, CultureInfo.InvariantCulture));
            // Every scene load is reported as a "[scene NAME]" line, Boot's included.
            if (output != null) SceneManager.sceneLoaded += (scene, mode) => output.WriteLine("[scene " + scene.name + "]");
            Scenes.Register();
            SceneManager.LoadScene(Scenes.Boot);
            string scene = Option(args, "--scene");
            // The --scene scene loads after Boot. Naming Boot itself does not load it a second
            // time.
            if (scene != null && scene != Scenes.Boot) SceneManager.LoadScene(scene);
            // One frame is stepped so the game can act on the queued scene loads before the first
            // command runs.
            Frames(1);
        }

        // Reads one command a line until the input ends or the game quits; returns the exit code.
        public static int Run(TextReader input, TextWriter output)
        {
            string line;
            // A quit is checked before each read, so commands left after "quit" are never run.
            while (!Application.QuitRequested && (line = NextLine(input)) != null)
            {
                // Blank lines and lines starting with '#' are skipped without being echoed.
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
                output.WriteLine("> " + line.Trim());
                // A failing command prints "error: " and its message, and the run goes on with the
                // next line.
                try { Execute(line.Trim(), output); }
                catch (Exception e) { output.WriteLine("error: " + e.Message); }
            }
            // Shutdown runs whether the input ended or the game quit.
            EngineLoop.Shutdown();
            return Application.ExitCode;
        }

        public static void Execute(string line, TextWriter output)
        {
            // The line splits at the first space only, so rest keeps all later spaces, such as a
            // typed value's.
            string[] words = line.Split(new[] { ' ' }, 2);
            string rest = words.Length > 1 ? words[1].Trim() : string.Empty;
            switch (words[0])
            {
                case "click": Click(Find(rest)); break;
                // "drag A B" takes the first two words. With only one word, indexing [1] throws,
                // and Run reports it as an error.
                case "drag": Drag(Find(rest.Split(' ')[0]), Find(rest.Split(' ')[1])); break;
                case "hover": PlaySpaceTable.Hover(Find(rest), Frames); break;
                // The first word names the object and the rest of the line is the value, which may
                // hold spaces. A missing value becomes the empty string.
                case "type": Type(Find(rest.Split(new[] { ' ' }, 2)[0]), rest.Split(new[] { ' ' }, 2).ElementAtOrDefault(1) ?? string.Empty); break;
                // "wait 0.1" gives CeilToInt(0.1 / FrameTime), about 3 frames. These commands step
                // their own frames, or need none, so they return before the extra frame.
                case "wait": Frames(Mathf.CeilToInt(float.Parse(rest, CultureInfo.InvariantCulture) / FrameTime)); return;
                case "frames": Frames(int.Parse(rest, CultureInfo.InvariantCulture)); return;
                case "key": Key(rest); return;
                case "screen": output.Write(Screen()); return;
                case "quit": Application.Quit(); return;
                // Sets PlayFabStandIn.Offline from the word. Anything other than "offline" counts
                // as online.
                case "backend": PlayFab.PlayFabStandIn.Offline = rest == "offline"; output.WriteLine("backend " + (PlayFab.PlayFabStandIn.Offline ? "offline" : "online")); return;
                default: output.WriteLine("unknown command: " + words[0]); return;
            }
            // click, drag, hover and type get one more frame so the game reacts before the next
            // command.
            Frames(1);
        }

        public static void Frames(int count)
        {
            // Stops stepping as soon as a quit is requested, so a long wait ends early.
            for (int i = 0; i < count && !Application.QuitRequested; i++)
            {
                EngineLoop.Step(FrameTime);
                Pace();
            }
        }

        // With a shared server (--server, EVOLUTION_SERVER_DIR) the program is one of the server's live clients: frames
        // keep to the clock (a wait of 5 s takes 5 s) and go on while the next command is awaited.
        private static readonly global::System.Diagnostics.Stopwatch s_clock = global::System.Diagnostics.Stopwatch.StartNew();
        /// <summary>
        /// Game time in seconds, advanced by FrameTime for each live frame.
        /// </summary>
        private static double s_gameTime;
        /// <summary>
        /// The read started on a worker thread. It is held while frames run and cleared when
        /// NextLine returns.
        /// </summary>
        private static global::System.Threading.Tasks.Task<string> s_pending;

        private static bool Live => !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("EVOLUTION_SERVER_DIR"));

        private static void Pace()
        {
            if (!Live) return;
            // The game clock never lags the wall clock by more than one second. With the clock at
            // 10.0 and game time at 8.0, game time becomes max(8.033, 9.0) = 9.0, and no sleep
            // happens while catching up.
            s_gameTime = Math.Max(s_gameTime + FrameTime, s_clock.Elapsed.TotalSeconds - 1);
            double ahead = s_gameTime - s_clock.Elapsed.TotalSeconds;
            // If the game runs ahead, the thread sleeps the difference. Game time 5.033 against a
            // clock of 5.0 sleeps about 0.033 s.
            if (ahead > 0) global::System.Threading.Thread.Sleep(TimeSpan.FromSeconds(ahead));
        }

        private static string NextLine(TextReader input)
        {
            // Without a server, the read blocks, and no frames run while waiting for input.
            if (!Live) return input.ReadLine();
            s_pending = s_pending ?? global::System.Threading.Tasks.Task.Run(() => input.ReadLine());
            while (!s_pending.IsCompleted && !Application.QuitRequested) Frames(1);
            // A quit ends the wait without a line. The null then ends Run's loop.
            string line = s_pending.IsCompleted ? s_pending.Result : null;
            s_pending = null;
            return line;
        }

        // The active objects' texts, terms, buttons and sliders, in hierarchy order.
        public static string Screen()
        {
            var text = new StringBuilder("scene: " + SceneManager.GetActiveScene().name + "\n");
            Core.API.EvoApi api = Evo.EvoManager.Instance.EvoAPI;
            // The game's line while a game's scene (its GameController) is loaded: the game's state outlives it
            if (api != null && Evo.EvoManager.Instance.IsGameInitialized && UnityEngine.Object.FindObjectOfType<Evo.GameController>() != null)
                text.Append("game: round " + api.CurrentRound + ", phase " + api.ActivePhase + ", players "
                    + string.Join(", ", api.Players.Select(p => p.PlayerName)) + "\n");
            // Names that occur on more than one active object. Numbered adds "#N" only for these,
            // and it skips Matches for unique names.
            s_repeated = new HashSet<string>(Roots().SelectMany(Tree).GroupBy(t => t.name).Where(g => g.Count() > 1).Select(g => g.Key));
            foreach (Transform root in Roots())
                Print(root, root.name, text);
            // The table's lines follow the object lines, and Hides has left the table's own
            // objects out of those.
            PlaySpaceTable.Describe(text);
            return text.ToString();
        }

        private static void Print(Transform t, string path, StringBuilder text)
        {
            // An inactive object is skipped together with its whole subtree.
            if (!t.gameObject.activeInHierarchy) return;
            // A CanvasGroup faded to zero alpha hides its subtree, as an inactive object would.
            if (t.GetComponent<CanvasGroup>() is CanvasGroup group && group.alpha <= 0f) return;
            // Hidden play-space objects skip their children too.
            if (PlaySpaceTable.Hides(t)) return;
            var shown = new List<string>();
            foreach (Component c in t.GetComponents<Component>())
            {
                switch (c)
                {
                    case Text label: shown.Add("\"" + label.text + "\""); break;
                    case TMP_Text label: shown.Add("\"" + label.text + "\""); break;
                    case TMP_InputField field when !string.IsNullOrEmpty(field.text): shown.Add("field \"" + field.text + "\""); break;
                    case InputField field when !string.IsNullOrEmpty(field.text): shown.Add("field \"" + field.text + "\""); break;
                    case I2.Loc.Localize term when !string.IsNullOrEmpty(term.Term): shown.Add("term " + term.Term); break;
                    // A button counts only while its target graphic is drawn, or while it has
                    // none.
                    case Button button when button.targetGraphic == null || button.targetGraphic.enabled: shown.Add(button.interactable ? "[button]" : "[button, disabled]"); break;
                    // An image on an object whose name ends in "Checkmark" shows that its toggle
                    // is on.
                    case Image _ when t.name.EndsWith("Checkmark"): shown.Add("[ticked]"); break;
                    case Slider slider: shown.Add("slider " + slider.value.ToString("0.##", CultureInfo.InvariantCulture)); break;
                    case CampaignMapInteractableObject place: shown.Add(place.CampaignMapInteractableObjectType + " " + place.CampaignMapInteractableObjectState); break;
                }
            }
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == t.gameObject) shown.Add("[selected]");
            // Only non-UI objects with an enabled renderer get a place. While the table is shown,
            // places are left out.
            if (!(t is RectTransform) && t.GetComponent<Renderer>() is Renderer shape && shape.enabled && !PlaySpaceTable.IsShown) shown.Add(Place(t));
            if (PlaySpaceTable.IsShown) shown.RemoveAll(s => s == "\"\"");
            // An object with nothing to show gets no line of its own, but its children are still
            // printed.
            if (shown.Count > 0) text.Append(Numbered(t, path)).Append(": ").Append(string.Join(" ", shown)).Append('\n');
            for (int i = 0; i < t.childCount; i++) Print(t.GetChild(i), path + "/" + t.GetChild(i).name, text);
        }

        // A world object's place: position, and rotation and scale where they differ from none.
        private static string Place(Transform t)
        {
            string place = "at " + Vec(t.position);
            if (t.rotation != Quaternion.identity) place += " rot " + Vec(t.eulerAngles, true);
            if (t.lossyScale != Vector3.one) place += " scale " + Vec(t.lossyScale);
            return place;
        }

        /// <summary>
        /// Angles map into (-180, 180], so 270 prints as -90. Values under 0.005 print as 0, and at
        /// most two decimals are kept, so 1.256 prints as 1.26.
        /// </summary>
        private static string Vec(Vector3 v, bool angles = false) => "(" + string.Join(", ", new[] { v.x, v.y, v.z }
            .Select(f => !angles ? f : Mathf.Repeat(f, 360f) > 180.005f ? Mathf.Repeat(f, 360f) - 360f : Mathf.Repeat(f, 360f))
            .Select(f => (Mathf.Abs(f) < 0.005f ? 0f : f).ToString("0.##", CultureInfo.InvariantCulture))) + ")";

        // Presses a key for one frame, holding Shift (or another key) where the name says so: "w", "alpha1", "shift+tab".
        private static void Key(string name)
        {
            // "shift" means LeftShift, and other names are KeyCode names in any case. IsDefined
            // rejects numbers that parse but name no key. An unknown name throws, and Run reports
            // it.
            KeyCode[] keys = name.Split('+').Select(k => k.Trim().ToLowerInvariant() == "shift" ? KeyCode.LeftShift
                : Enum.TryParse(k.Trim(), true, out KeyCode code) && Enum.IsDefined(typeof(KeyCode), code) ? code
                : throw new ArgumentException("unknown key " + k)).ToArray();
            // Every key is held during the frame, but only the last one is reported as pressed.
            // "shift+tab" holds LeftShift and Tab, and presses Tab.
            foreach (KeyCode key in keys) Input.KeysHeld.Add(key);
            Input.KeysDown.Add(keys[keys.Length - 1]);
            Frames(1);
            // Held keys are released after the single frame.
            foreach (KeyCode key in keys) Input.KeysHeld.Remove(key);
        }

        private static GameObject Find(string path)
        {
            // Play-space short names are tried first. Paths with '#' go through Matches, and any
            // other path goes to GameObject.Find.
            GameObject go = PlaySpaceTable.Resolve(path) ?? (path.Contains('#') ? Matches(path).Select(t => t.gameObject).FirstOrDefault() : GameObject.Find(path));
            if (go == null) throw new ArgumentException("no active object " + path);
            return go;
        }

        private static IEnumerable<Transform> Roots() => UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null);

        // The object and its active children's trees, in hierarchy order (the order of screen's lines).
        private static IEnumerable<Transform> Tree(Transform t)
        {
            // An inactive object yields neither itself nor its children.
            if (!t.gameObject.activeInHierarchy) yield break;
            yield return t;
            for (int i = 0; i < t.childCount; i++)
                foreach (Transform child in Tree(t.GetChild(i))) yield return child;
        }

        // The active objects a path finds, in hierarchy order: its first name anywhere (at the top where the path starts
        // with '/'), each next name among the children of those found; "name#N" keeps the Nth of those found so far.
        private static List<Transform> Matches(string path)
        {
            List<Transform> found = null;
            foreach (string part in path.TrimStart('/').Split('/'))
            {
                // "Button#2" gives the name Button and n = 2. A leading '#' or a non-number suffix
                // leaves the whole part as the name.
                int at = part.LastIndexOf('#');
                int n = at > 0 && int.TryParse(part.Substring(at + 1), out int nth) ? nth : 0;
                string name = n > 0 ? part.Substring(0, at) : part;
                // The first part is searched among roots only when the path starts with '/',
                // otherwise at any depth. Later parts look among the direct active children of the
                // objects found so far.
                found = found == null
                    ? (path.StartsWith("/") ? Roots().Where(t => t.gameObject.activeInHierarchy) : Roots().SelectMany(Tree)).Where(t => t.name == name).ToList()
                    : found.SelectMany(t => Enumerable.Range(0, t.childCount).Select(t.GetChild)).Where(t => t.name == name && t.gameObject.activeInHierarchy).ToList();
                // An N beyond the count leaves the list empty, so no later part finds anything.
                if (n > 0) found = found.Skip(n - 1).Take(1).ToList();
            }
            return found;
        }

        // A screen line's path, with "#N" where the path finds more than one object: this one is the Nth.
        private static string Numbered(Transform t, string path)
        {
            if (!s_repeated.Contains(t.name)) return path;
            // The "#N" suffix applies to the last part, so the printed "path#N", when passed to
            // click, finds the same object through Matches.
            List<Transform> same = Matches(path);
            return same.Count > 1 ? path + "#" + (same.IndexOf(t) + 1) : path;
        }

        /// <summary>
        /// Rebuilt by every Screen call before Print reads it.
        /// </summary>
        private static HashSet<string> s_repeated = new HashSet<string>();

        /// <summary>
        /// One target serves as press, enter and drag object for the simulated pointer events.
        /// </summary>
        private static PointerEventData Pointer(GameObject target) =>
            new PointerEventData(EventSystem.current) { pointerPress = target, pointerEnter = target, pointerDrag = target };

        private static void Click(GameObject go)
        {
            // World objects on the table take the full mouse sequence from PlaySpaceTable, with
            // its frames.
            if (PlaySpaceTable.IsWorldObject(go))
            {
                PlaySpaceTable.Click(go, Frames);
                return;
            }
            PointerEventData data = Pointer(go);
            // A selectable is selected before the click handlers run, so it prints as "[selected]"
            // afterwards.
            if (EventSystem.current != null && go.GetComponent<Selectable>() != null) EventSystem.current.SetSelectedGameObject(go);
            foreach (IPointerClickHandler handler in go.GetComponents<Component>().OfType<IPointerClickHandler>().ToArray())
                handler.OnPointerClick(data);
            // Objects that listen for Unity's mouse messages get the click as well.
            go.SendMessage("OnMouseUpAsButton", null, SendMessageOptions.DontRequireReceiver);
            // A world object takes the click as the mouse gives it, at the camera's projection of the object
            if (go.GetComponent<Collider>() != null && Camera.main != null)
            {
                // The object's pivot is projected here, not its collider's top, as
                // PlaySpaceTable's path does.
                Vector3 screen = Camera.main.WorldToScreenPoint(go.transform.position);
                Input.mousePosition = screen;
                IT_Gesture.Mouse1Down(screen);
                IT_Gesture.Mouse1Up(screen);
            }
        }

        private static void Drag(GameObject from, GameObject to)
        {
            if (PlaySpaceTable.IsWorldObject(from))
            {
                PlaySpaceTable.Drag(from, to, Frames);
                return;
            }
            // The handlers run in a drag's order: enter, begin, drag, drop on the target, then end
            // on the source. No frames pass between these calls.
            PointerEventData data = Pointer(from);
            foreach (IPointerEnterHandler h in from.GetComponents<Component>().OfType<IPointerEnterHandler>().ToArray()) h.OnPointerEnter(data);
            foreach (IBeginDragHandler h in from.GetComponents<Component>().OfType<IBeginDragHandler>().ToArray()) h.OnBeginDrag(data);
            foreach (IDragHandler h in from.GetComponents<Component>().OfType<IDragHandler>().ToArray()) h.OnDrag(data);
            // The drop handlers see the target as the entered object.
            data.pointerEnter = to;
            foreach (IDropHandler h in to.GetComponents<Component>().OfType<IDropHandler>().ToArray()) h.OnDrop(data);
            foreach (IEndDragHandler h in from.GetComponents<Component>().OfType<IEndDragHandler>().ToArray()) h.OnEndDrag(data);
        }

        private static void Type(GameObject go, string value)
        {
            // The first kind of field found wins. Text fields get onEndEdit, as if editing ended,
            // while sliders and dropdowns take a parsed number as their value.
            if (go.GetComponent<InputField>() is InputField field) { field.text = value; field.onEndEdit.Invoke(value); }
            else if (go.GetComponent<TMP_InputField>() is TMP_InputField tmp) { tmp.text = value; tmp.onEndEdit.Invoke(value); }
            else if (go.GetComponent<Slider>() is Slider slider) slider.value = float.Parse(value, CultureInfo.InvariantCulture);
            else if (go.GetComponent<Dropdown>() is Dropdown dropdown) dropdown.value = int.Parse(value, CultureInfo.InvariantCulture);
            else if (go.GetComponent<TMP_Dropdown>() is TMP_Dropdown tmpDropdown) tmpDropdown.value = int.Parse(value, CultureInfo.InvariantCulture);
            else throw new ArgumentException("no input field on " + go.name);
        }

        private static string Option(string[] args, string name)
        {
            int i = Array.IndexOf(args, name);
            // Takes the first occurrence of the flag. A flag given as the last argument has no
            // value and yields null.
            return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
        }
    }
}
