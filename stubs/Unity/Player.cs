// Stand-in for the Unity player: the scene's objects, the lifecycle messages (found by name, private ones too),
// the frame loop, coroutines, delayed destruction, the event system's pointer input, and a console that stands
// in for mouse, keyboard and screen. One console command a line, then one frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Player
    {
        public const float FrameTime = 0.05f;

        internal static readonly List<GameObject> roots = new List<GameObject>();
        private static readonly List<Behaviour> behaviours = new List<Behaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly HashSet<Graphic> dirtyGraphics = new HashSet<Graphic>();
        private static readonly List<(Object obj, float time)> pendingDestroys = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static List<GameObject> hovered = new List<GameObject>();

        /// <summary>
        /// Set by Application.Quit; the console loop ends.
        /// </summary>
        public static bool HasQuit { get; internal set; }

        #region Scene and lifecycle
        /// <summary>
        /// Destroys every object and starts a new empty scene at time zero.
        /// </summary>
        public static void NewScene()
        {
            foreach (var root in roots.ToArray())
            {
                DestroyNow(root);
            }

            roots.Clear();
            behaviours.Clear();
            coroutines.Clear();
            dirtyGraphics.Clear();
            pendingDestroys.Clear();
            hovered.Clear();
            Input.held.Clear();
            Input.scrollWheel = 0;
            Input.mousePosition = Vector3.zero;
            Time.time = 0;
            Time.frameCount = 0;
            HasQuit = false;
        }

        private static MethodInfo Message(Type type, string name)
        {
            if (!messages.TryGetValue((type, name), out var method))
            {
                for (var t = type; t != null && t != typeof(Behaviour) && method == null; t = t.BaseType)
                {
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }

                messages[(type, name)] = method;
            }

            return method;
        }

        private static void Send(Behaviour behaviour, string name)
        {
            var method = Message(behaviour.GetType(), name);
            if (method != null)
            {
                Try(() => method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null));
            }
        }

        /// <summary>
        /// An exception thrown by a script is printed and the program goes on, as in Unity.
        /// </summary>
        internal static void Try(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception: " + e);
            }
        }

        internal static void Wake(Behaviour behaviour)
        {
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                behaviours.Add(behaviour);
                Send(behaviour, "Awake");
            }

            if (behaviour.enabled && !behaviour.enableCalled && !behaviour.destroyed && behaviour.gameObject.activeInHierarchy)
            {
                behaviour.enableCalled = true;
                Send(behaviour, "OnEnable");
            }
        }

        /// <summary>
        /// Wakes what is active in the hierarchy when the activation begins, parents first: a script that
        /// deactivates its object in Awake does not keep the objects below it from waking, as on a scene load;
        /// OnEnable reaches only what is still active.
        /// </summary>
        internal static void Activate(GameObject go)
        {
            var active = new List<GameObject>();
            CollectActive(go, active);
            foreach (var each in active)
            {
                foreach (var component in each.components.ToArray())
                {
                    if (component is Behaviour behaviour && !behaviour.destroyed)
                    {
                        Wake(behaviour);
                    }
                }
            }
        }

        private static void CollectActive(GameObject go, List<GameObject> active)
        {
            active.Add(go);
            foreach (var child in go.transform.children)
            {
                if (child.gameObject.activeSelf)
                {
                    CollectActive(child.gameObject, active);
                }
            }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var component in go.components.ToArray())
            {
                if (component is Behaviour behaviour && behaviour.enableCalled)
                {
                    behaviour.enableCalled = false;
                    Send(behaviour, "OnDisable");
                }
            }

            foreach (var child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    Deactivate(child.gameObject);
                }
            }
        }

        internal static void UpdateEnabled(Behaviour behaviour)
        {
            if (behaviour.enabled && behaviour.gameObject.activeInHierarchy)
            {
                Wake(behaviour);
            }
            else if (!behaviour.enabled && behaviour.enableCalled)
            {
                behaviour.enableCalled = false;
                Send(behaviour, "OnDisable");
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj)
            {
                pendingDestroys.Add((obj, Time.time + delay));
            }
        }

        private static void DestroyNow(Object obj)
        {
            if (!obj)
            {
                return;
            }

            if (obj is GameObject go)
            {
                if (go.activeInHierarchy)
                {
                    Deactivate(go);
                }

                go.transform.Detach();
                DestroyTree(go);
            }
            else if (obj is Component component)
            {
                if (component is Behaviour behaviour)
                {
                    DestroyBehaviour(behaviour);
                }

                component.destroyed = true;
                component.gameObject.components.Remove(component);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (var child in go.transform.children.ToArray())
            {
                DestroyTree(child.gameObject);
            }

            foreach (var component in go.components)
            {
                if (component is Behaviour behaviour)
                {
                    DestroyBehaviour(behaviour);
                }

                component.destroyed = true;
            }

            go.destroyed = true;
        }

        private static void DestroyBehaviour(Behaviour behaviour)
        {
            if (behaviour.enableCalled)
            {
                behaviour.enableCalled = false;
                Send(behaviour, "OnDisable");
            }

            if (behaviour.awoken)
            {
                Send(behaviour, "OnDestroy");
            }
        }

        internal static void MarkDirty(Graphic graphic) => dirtyGraphics.Add(graphic);
        #endregion

        #region Coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner, routine = routine };
            Step(coroutine);
            if (!coroutine.done)
            {
                coroutines.Add(coroutine);
            }

            return coroutine;
        }

        private static void Step(Coroutine coroutine)
        {
            coroutine.lastFrame = Time.frameCount;
            coroutine.waitingFor = null;
            coroutine.resumeAt = 0;
            try
            {
                if (!coroutine.routine.MoveNext())
                {
                    coroutine.done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception: " + e);
                coroutine.done = true;
                return;
            }

            switch (coroutine.routine.Current)
            {
                case WaitForSeconds wait:
                    coroutine.resumeAt = Time.time + wait.seconds;
                    break;
                case Coroutine other:
                    coroutine.waitingFor = other;
                    break;
                case IEnumerator nested:
                    coroutine.waitingFor = StartCoroutine(coroutine.owner, nested);
                    break;
            }
        }

        private static void StepCoroutines()
        {
            foreach (var coroutine in coroutines.ToArray())
            {
                if (!coroutine.done && (!coroutine.owner || !coroutine.owner.gameObject.activeInHierarchy))
                {
                    coroutine.done = true;
                }

                if (coroutine.done)
                {
                    coroutines.Remove(coroutine);
                    continue;
                }

                if (coroutine.lastFrame == Time.frameCount || (coroutine.waitingFor != null && !coroutine.waitingFor.done) || Time.time < coroutine.resumeAt)
                {
                    continue;
                }

                Step(coroutine);
            }
        }
        #endregion

        #region Frame
        /// <summary>
        /// One frame: Start, Update, coroutines, LateUpdate, layout, mesh rebuilds, OnGUI, due destructions, then time moves on.
        /// </summary>
        public static void Frame()
        {
            // The event system raycasts the pointer every frame, so what opens or closes under it enters or exits.
            MovePointer(Input.mousePosition);
            var active = behaviours.ToArray();
            foreach (var behaviour in active)
            {
                if (!behaviour.started && behaviour.isActiveAndEnabled)
                {
                    behaviour.started = true;
                    // A Start declared as IEnumerator is only invoked here, which creates the
                    // iterator and drops it, so its body never runs; Unity starts such a Start as
                    // a coroutine.
                    Send(behaviour, "Start");
                }
            }

            foreach (var behaviour in active)
            {
                if (behaviour.started && behaviour.isActiveAndEnabled)
                {
                    Send(behaviour, "Update");
                }
            }

            StepCoroutines();

            foreach (var behaviour in active)
            {
                if (behaviour.started && behaviour.isActiveAndEnabled)
                {
                    Send(behaviour, "LateUpdate");
                }
            }

            foreach (var behaviour in behaviours.ToArray())
            {
                // Only VerticalLayoutGroup gets a layout pass here; Unity also lays out horizontal
                // and grid layout groups, content size fitters and other layout controllers.
                if (behaviour is VerticalLayoutGroup layout && layout.isActiveAndEnabled)
                {
                    Try(layout.Layout);
                }
            }

            foreach (var graphic in dirtyGraphics.ToArray())
            {
                dirtyGraphics.Remove(graphic);
                if (graphic.isActiveAndEnabled)
                {
                    Try(graphic.Rebuild);
                }
            }

            foreach (var behaviour in behaviours.ToArray())
            {
                if (behaviour.isActiveAndEnabled)
                {
                    // OnGUI is sent once a frame here, whereas Unity calls it several times a
                    // frame, once for each GUI event such as layout, repaint and input.
                    Send(behaviour, "OnGUI");
                }
            }

            foreach (var pending in pendingDestroys.ToArray())
            {
                if (pending.time <= Time.time)
                {
                    pendingDestroys.Remove(pending);
                    DestroyNow(pending.obj);
                }
            }

            behaviours.RemoveAll(b => b.destroyed);
            Input.held.Clear();
            Input.scrollWheel = 0;
            // Time advances by the fixed FrameTime of 0.05 seconds each frame, so 20 frames make
            // one second, whereas Unity advances by the measured duration of the frame.
            Time.time += FrameTime;
            Time.frameCount++;
        }
        #endregion

        #region Pointer input
        private static bool Hits(Graphic graphic, Vector2 point)
        {
            if (!graphic.raycastTarget || !graphic.isActiveAndEnabled)
            {
                return false;
            }

            for (var t = graphic.transform; t != null; t = t.parent)
            {
                var rect = (RectTransform)t;
                // Only RectMask2D and the graphic's own rect clip the hit test; Unity's raycast
                // also respects Mask components and CanvasGroup blocksRaycasts, neither of which
                // is checked here.
                var mask = t == graphic.transform || t.GetComponent<RectMask2D>() is { isActiveAndEnabled: true };
                if (mask && !(RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, point, null, out var local) && rect.rect.Contains(local)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Objects with a graphic under the point, in drawing order: later siblings and deeper children last.
        /// </summary>
        internal static void CollectHits(GameObject go, Vector2 point, List<GameObject> hits)
        {
            if (!go.activeInHierarchy)
            {
                return;
            }

            if (go.components.Any(c => c is Graphic g && Hits(g, point)))
            {
                hits.Add(go);
            }

            foreach (var child in go.transform.children.ToArray())
            {
                CollectHits(child.gameObject, point, hits);
            }
        }

        private static GameObject TopmostAt(Vector2 point)
        {
            var hits = new List<GameObject>();
            foreach (var root in roots.ToArray())
            {
                CollectHits(root, point, hits);
            }

            // The last hit in hierarchy order across the roots wins, whereas Unity's graphic
            // raycaster orders hits by canvas sorting order and graphic depth.
            return hits.LastOrDefault();
        }

        private static IEnumerable<T> Handlers<T>(GameObject go) => go.components.OfType<T>().Where(h => h is Behaviour { isActiveAndEnabled: true }).ToArray();

        /// <summary>
        /// The first object up the parent chain that handles T.
        /// </summary>
        private static GameObject FindHandler<T>(GameObject go)
        {
            for (var t = go?.transform; t != null; t = t.parent)
            {
                if (Handlers<T>(t.gameObject).Any())
                {
                    return t.gameObject;
                }
            }

            return null;
        }

        /// <summary>
        /// Every handler of T on the object gets the event.
        /// </summary>
        private static void Execute<T>(GameObject go, Action<T> action)
        {
            if (go == null)
            {
                return;
            }

            foreach (var handler in Handlers<T>(go))
            {
                Try(() => action(handler));
            }
        }

        private static void MovePointer(Vector2 point)
        {
            Input.mousePosition = point;
            var eventData = new PointerEventData { position = point };
            var chain = new List<GameObject>();
            for (var t = TopmostAt(point)?.transform; t != null; t = t.parent)
            {
                chain.Add(t.gameObject);
            }

            foreach (var go in hovered.Where(go => go && !chain.Contains(go)).ToArray())
            {
                Execute<IPointerExitHandler>(go, h => h.OnPointerExit(eventData));
            }

            var entered = chain.Where(go => !hovered.Contains(go)).Reverse().ToArray();
            hovered = chain;
            foreach (var go in entered)
            {
                Execute<IPointerEnterHandler>(go, h => h.OnPointerEnter(eventData));
            }
        }

        /// <summary>
        /// Down, up and click: the press goes to the first object up the chain that takes it; pointer up on that
        /// same object clicks it.
        /// </summary>
        public static void Press(Vector2 point, PointerEventData.InputButton button)
        {
            MovePointer(point);
            var hit = TopmostAt(point);
            var eventData = new PointerEventData { button = button, position = point };
            var pressed = FindHandler<IPointerDownHandler>(hit);
            // No pointer-up event is sent here, so IPointerUpHandler gets nothing, while Unity
            // sends OnPointerUp to the pressed object before it decides on the click.
            Execute<IPointerDownHandler>(pressed, h => h.OnPointerDown(eventData));
            pressed ??= FindHandler<IPointerClickHandler>(hit);
            if (pressed != null && FindHandler<IPointerClickHandler>(TopmostAt(point)) == pressed)
            {
                Execute<IPointerClickHandler>(pressed, h => h.OnPointerClick(eventData));
            }
        }

        /// <summary>
        /// Down at the start, then begin-drag, drag steps and end-drag on the object that takes drags, then up at
        /// the end. A drag does not click.
        /// </summary>
        public static void Drag(Vector2 from, Vector2 to, PointerEventData.InputButton button)
        {
            MovePointer(from);
            var hit = TopmostAt(from);
            var eventData = new PointerEventData { button = button, position = from };
            Execute<IPointerDownHandler>(FindHandler<IPointerDownHandler>(hit), h => h.OnPointerDown(eventData));
            // The drag starts at once, with no drag threshold, and no initialize-potential-drag,
            // drop or pointer-up events are sent, although Unity's input module sends all of
            // these. The drag is split into four equal steps, so dragging from (0,0) to (100,0)
            // gives four deltas of 25.
            var dragged = FindHandler<IDragHandler>(hit);
            if (dragged != null)
            {
                Execute<IBeginDragHandler>(dragged, h => h.OnBeginDrag(eventData));
                const int steps = 4;
                for (int i = 1; i <= steps; i++)
                {
                    var point = Vector2.Lerp(from, to, i / (float)steps);
                    eventData.delta = point - eventData.position;
                    eventData.position = point;
                    Input.mousePosition = point;
                    Execute<IDragHandler>(dragged, h => h.OnDrag(eventData));
                }

                Execute<IEndDragHandler>(dragged, h => h.OnEndDrag(eventData));
            }

            MovePointer(to);
        }
        #endregion

        #region Console
        /// <summary>
        /// Runs the console: one command a line from the reader, each followed by one frame, until the input ends
        /// or the program quits. File dialogs of the file-browser stand-in read their answers from Console.In.
        /// </summary>
        public static void Run(TextReader input)
        {
            if (Time.frameCount == 0)
            {
                Frame();
            }

            string line;
            while (!HasQuit && (line = input.ReadLine()) != null)
            {
                Execute(line);
            }
        }

        public static void Execute(string line)
        {
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }

            var frames = 1;
            try
            {
                switch (words[0])
                {
                    case "click":
                        Click(string.Join(' ', words.Skip(1)));
                        break;
                    case "type":
                        TypeInto(words[1], string.Join(' ', words.Skip(2)));
                        break;
                    case "press":
                        HoldKeys(words.Skip(4));
                        Press(Point(words, 1), ParseButton(words, 3));
                        break;
                    case "drag":
                        HoldKeys(words.Skip(6));
                        Drag(Point(words, 1), Point(words, 3), ParseButton(words, 5));
                        break;
                    case "mouse":
                        MovePointer(Point(words, 1));
                        break;
                    case "key":
                        HoldKeys(words.Skip(1));
                        break;
                    case "scroll":
                        Input.scrollWheel = float.Parse(words[1], CultureInfo.InvariantCulture);
                        break;
                    case "wait":
                        frames = Math.Max(1, (int)Math.Round(float.Parse(words[1], CultureInfo.InvariantCulture) / FrameTime));
                        break;
                    case "show":
                        Show();
                        break;
                    case "quit":
                        Application.Quit();
                        break;
                    default:
                        Console.WriteLine($"Unknown command '{words[0]}'. Commands: click NAME, type NAME TEXT, press X Y [left|right|middle] [KEY...], drag X1 Y1 X2 Y2 [left|right|middle] [KEY...], mouse X Y, key KEY..., scroll D, wait SECONDS, show, quit");
                        break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception: " + e);
            }

            for (int i = 0; i < frames; i++)
            {
                Frame();
            }
        }

        private static Vector2 Point(string[] words, int index) =>
            new Vector2(float.Parse(words[index], CultureInfo.InvariantCulture), float.Parse(words[index + 1], CultureInfo.InvariantCulture));

        private static PointerEventData.InputButton ParseButton(string[] words, int index) =>
            words.Length > index ? Enum.Parse<PointerEventData.InputButton>(words[index], true) : PointerEventData.InputButton.Left;

        private static void HoldKeys(IEnumerable<string> keys)
        {
            foreach (var key in keys)
            {
                Input.held.Add(Enum.Parse<KeyCode>(key, true));
            }
        }

        /// <summary>
        /// Active objects depth first; "NAME#N" picks the N-th match.
        /// </summary>
        private static T Find<T>(string name, Func<GameObject, T> match) where T : class
        {
            var index = 1;
            var hash = name.LastIndexOf('#');
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), out var n))
            {
                index = n;
                name = name.Substring(0, hash);
            }

            foreach (var go in Walk())
            {
                var found = match(go);
                if (found != null && (go.name == name || go.GetComponentInChildren<TextMeshProUGUI>()?.text == name) && --index == 0)
                {
                    return found;
                }
            }

            throw new ArgumentException($"Nothing named '{name}' is shown");
        }

        private static IEnumerable<GameObject> Walk()
        {
            var stack = new Stack<GameObject>(roots.Where(r => r.activeSelf).Reverse());
            while (stack.Count > 0)
            {
                var go = stack.Pop();
                yield return go;
                foreach (var child in go.transform.children.Where(c => c.gameObject.activeSelf).Reverse())
                {
                    stack.Push(child.gameObject);
                }
            }
        }

        private static void Click(string name)
        {
            var selectable = Find<Selectable>(name, go => go.components.FirstOrDefault(c => c is Button or Toggle && ((Behaviour)c).isActiveAndEnabled) as Selectable);
            var rect = ScreenRect(selectable.transform as RectTransform);
            Press(new Vector2(rect.x + rect.width / 2, rect.y + rect.height / 2), PointerEventData.InputButton.Left);
        }

        private static void TypeInto(string name, string text)
        {
            var selectable = Find<Selectable>(name, go => go.components.FirstOrDefault(c => c is TMP_InputField or TMP_Dropdown or Slider && ((Behaviour)c).isActiveAndEnabled) as Selectable);
            switch (selectable)
            {
                case TMP_InputField input:
                    input.text = text;
                    break;
                case TMP_Dropdown dropdown:
                    dropdown.value = int.Parse(text, CultureInfo.InvariantCulture);
                    break;
                case Slider slider:
                    slider.value = float.Parse(text, CultureInfo.InvariantCulture);
                    break;
            }
        }

        private static Rect ScreenRect(RectTransform t)
        {
            var min = t.TransformPoint(t.rect.min);
            var max = t.TransformPoint(t.rect.max);
            return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
        }

        /// <summary>
        /// Prints each active object that shows something: indented name, screen rect, its text, value or state.
        /// </summary>
        public static void Show()
        {
            foreach (var root in roots.ToArray())
            {
                Show(root, 0);
            }
        }

        private static void Show(GameObject go, int depth)
        {
            if (!go.activeSelf)
            {
                return;
            }

            var rect = ScreenRect((RectTransform)go.transform);
            if (rect.width == 0 || rect.height == 0)
            {
                return;
            }

            var parts = new List<string>();
            foreach (var component in go.components)
            {
                switch (component)
                {
                    case Button button:
                        parts.Add("button" + (button.interactable ? "" : " (not interactable)") + (button.colors.colorMultiplier != 1 ? $" glow x{button.colors.colorMultiplier:0.0}" : ""));
                        break;
                    case Toggle toggle:
                        parts.Add(toggle.isOn ? "toggle on" : "toggle off");
                        break;
                    case TMP_InputField input:
                        parts.Add($"input \"{input.text}\"");
                        break;
                    case TMP_Dropdown dropdown:
                        parts.Add($"dropdown {dropdown.value}" + (dropdown.value < dropdown.options.Count ? $" ({dropdown.options[dropdown.value]})" : ""));
                        break;
                    case Slider slider:
                        parts.Add($"slider {slider.value:0.##}");
                        break;
                    case TextMeshProUGUI text:
                        parts.Add($"\"{text.text.Replace("\n", " / ")}\"");
                        break;
                    case RawImage image:
                        parts.Add(image.texture != null ? $"image {image.texture.name}" : "");
                        break;
                    case Graphic graphic:
                        parts.Add(graphic.mesh != null ? $"mesh {graphic.mesh.currentVertCount} vertices" : "");
                        break;
                    case Outline outline:
                        parts.Add($"outline {outline.effectColor}");
                        break;
                }
            }

            if (parts.Count > 0 && go.components.Any(c => c is Graphic or Selectable))
            {
                Console.WriteLine($"{new string(' ', depth * 2)}{go.name} [{rect.x:0},{rect.y:0} {rect.width:0}x{rect.height:0}] {string.Join(' ', parts.Where(p => p.Length > 0))}".TrimEnd());
            }

            foreach (var child in go.transform.children.ToArray())
            {
                Show(child.gameObject, depth + 1);
            }
        }
        #endregion
    }
}
