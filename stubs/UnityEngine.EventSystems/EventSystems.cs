// Stand-in for UnityEngine.EventSystems (com.unity.ugui): the EventSystem, event data, raycast results, the
// handler interfaces, ExecuteEvents, and PointerInput: what the input module does when the host clicks, hovers,
// drags or types (there is no screen: the object "under the pointer" is the one the host last pointed at).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

    /// <summary>Base of the UI components: a MonoBehaviour with overridable lifecycle methods.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public abstract class AbstractEventData
    {
        protected bool m_Used;
        public virtual bool used => m_Used;
        public virtual void Use() => m_Used = true;
        public virtual void Reset() => m_Used = false;
    }

    public class BaseEventData : AbstractEventData
    {
        readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
        public GameObject selectedObject
        {
            get => m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null;
            set { if (m_EventSystem != null) m_EventSystem.SetSelectedGameObject(value, this); }
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public GameObject pointerEnter { get; set; }
        public GameObject lastPress { get; private set; }
        public GameObject rawPointerPress { get; set; }
        GameObject m_PointerPress;
        public GameObject pointerPress { get => m_PointerPress; set { if (m_PointerPress != value) { lastPress = m_PointerPress; m_PointerPress = value; } } }
        public GameObject pointerClick { get; set; }
        public GameObject pointerDrag { get; set; }
        public List<GameObject> hovered = new List<GameObject>();
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public bool eligibleForClick { get; set; }
        public int pointerId { get; set; } = -1;
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public float clickTime { get; set; }
        public int clickCount { get; set; }
        public Vector2 scrollDelta { get; set; }
        public bool useDragThreshold { get; set; } = true;
        public bool dragging { get; set; }
        public InputButton button { get; set; }
        public Camera pressEventCamera => pointerPressRaycast.module != null ? pointerPressRaycast.module.eventCamera : null;
        public override string ToString() => $"<b>Position</b>: {position}\n<b>delta</b>: {delta}\n<b>button</b>: {button}\n<b>pointerEnter</b>: {pointerEnter}\n<b>pointerPress</b>: {pointerPress}";
    }

    public struct RaycastResult
    {
        GameObject m_GameObject;
        public GameObject gameObject { get => m_GameObject; set => m_GameObject = value; }
        public BaseRaycaster module;
        public float distance;
        public float index;
        public int depth;
        public int sortingOrder;
        public Vector3 worldPosition;
        public Vector2 screenPosition;
        public void Clear() { this = default; }
        public override string ToString() => gameObject != null ? $"Name: {gameObject.name}" : "";
    }

    /// <summary>A component that finds what is under the pointer (GraphicRaycaster is the UI one).</summary>
    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
        public abstract Camera eventCamera { get; }
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        static EventSystem fallback;
        [SerializeField] GameObject m_FirstSelected;
        GameObject m_CurrentSelected;
        bool m_SelectionGuard;

        /// <summary>The active EventSystem. The host's scenes should hold one; if none is live, one is made on demand
        /// (Unity would answer null and the scripts that use it would throw).</summary>
        public static EventSystem current
        {
            get
            {
                var live = systems.LastOrDefault(s => s != null && s.isActiveAndEnabled);
                if (live != null) return live;
                if (fallback == null)
                {
                    var go = new GameObject("EventSystem");
                    DontDestroyOnLoad(go);
                    fallback = go.AddComponent<EventSystem>();
                }
                return fallback;
            }
            set { if (value != null) { systems.Remove(value); systems.Add(value); } }
        }
        /// <summary>The live EventSystem, without making one.</summary>
        internal static EventSystem currentOrNull => systems.LastOrDefault(s => s != null && s.isActiveAndEnabled) ?? (fallback != null ? fallback : null);

        public GameObject currentSelectedGameObject => m_CurrentSelected;
        public bool alreadySelecting => m_SelectionGuard;
        public bool isFocused => true;

        protected override void OnEnable() { systems.Remove(this); systems.Add(this); }
        protected override void OnDisable() { systems.Remove(this); }
        protected override void Start() { if (m_FirstSelected != null && m_CurrentSelected == null) SetSelectedGameObject(m_FirstSelected); }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            try
            {
                if (selected == m_CurrentSelected) return;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
                m_CurrentSelected = selected;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            }
            finally { m_SelectionGuard = false; }
        }

        /// <summary>True while the pointer is over a UI object that takes raycasts (the one the host last pointed at).</summary>
        public bool IsPointerOverGameObject() => IsPointerOverGameObject(-1);
        public bool IsPointerOverGameObject(int pointerId) => PointerInput.RaycastHits().Count > 0;

        /// <summary>The UI objects under the pointer, topmost first. Without layout the pointer's position is not
        /// used: the hit is the object the host last pointed at, and every ancestor whose graphic takes raycasts.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            raycastResults.AddRange(PointerInput.RaycastHits());
        }

        public override string ToString() => "<b>Selected:</b>" + currentSelectedGameObject;
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);
        public static T ValidateEventData<T>(BaseEventData data) where T : class
        {
            if (data is not T t) throw new ArgumentException($"Invalid type: {data?.GetType()} passed to event expecting {typeof(T)}");
            return t;
        }

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, d) => h.OnPointerEnter(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, d) => h.OnPointerExit(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IInitializePotentialDragHandler> initializePotentialDrag { get; } = (h, d) => h.OnInitializePotentialDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (h, d) => h.OnBeginDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IDragHandler> dragHandler { get; } = (h, d) => h.OnDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IEndDragHandler> endDragHandler { get; } = (h, d) => h.OnEndDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IDropHandler> dropHandler { get; } = (h, d) => h.OnDrop(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IScrollHandler> scrollHandler { get; } = (h, d) => h.OnScroll(ValidateEventData<PointerEventData>(d));
        public static EventFunction<ISelectHandler> selectHandler { get; } = (h, d) => h.OnSelect(d);
        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, d) => h.OnDeselect(d);

        static List<T> Handlers<T>(GameObject go) where T : IEventSystemHandler
        {
            var list = new List<T>();
            if (go == null || !go.activeInHierarchy) return list;
            foreach (var c in go.GetComponents<Component>())
                if (c is T h && (c is not Behaviour b || b.isActiveAndEnabled)) list.Add(h);
            return list;
        }

        /// <summary>Calls the handler on every active component of the object that implements it.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = Handlers<T>(target);
            foreach (var h in handlers)
            {
                try { functor(h, eventData); }
                catch (Exception ex) { EngineLoop.Exceptions.Add(ex); Debug.LogException(ex); }
            }
            return handlers.Count > 0;
        }

        /// <summary>Executes on the object or the nearest ancestor that handles the event; returns that object.</summary>
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
                if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
            return null;
        }

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler => Handlers<T>(go).Count > 0;

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            return null;
        }
    }

    /// <summary>
    /// Host-facing pointer and keyboard input for the UI, doing what Unity's input module does for a mouse:
    /// Hover sends pointer exit/enter along the hierarchy, Click sends enter, down (and selection), up and click
    /// to the handlers on the object or its nearest handling ancestor, Drag and Scroll send the drag and scroll events,
    /// Slide moves a slider between pointer down and up,
    /// TypeText types into an input field char by char, Choose picks a dropdown option. The last object pointed at
    /// stays "under the pointer" (Hovered) for RaycastAll and IsPointerOverGameObject.
    /// </summary>
    public static class PointerInput
    {
        static GameObject hoveredObject;
        static readonly List<GameObject> hoveredChain = new List<GameObject>();
        static float lastClickTime = -10f;
        static GameObject lastClickObject;
        static int clickCount;

        /// <summary>The object under the pointer (the last one hovered or clicked), or null.</summary>
        public static GameObject Hovered => hoveredObject != null && hoveredObject.activeInHierarchy ? hoveredObject : null;
        /// <summary>Screen position given to the events (nothing is laid out, so it only matters to scripts that read it).</summary>
        public static Vector2 Position { get; set; }

        static PointerEventData NewData(GameObject target)
        {
            var data = new PointerEventData(EventSystem.current) { pointerId = -1, position = Position, button = PointerEventData.InputButton.Left };
            var hits = RaycastHits();
            data.pointerCurrentRaycast = hits.Count > 0 ? hits[0] : new RaycastResult { gameObject = target, screenPosition = Position };
            data.pointerEnter = hoveredObject;
            data.hovered.AddRange(hoveredChain.Where(g => g != null));
            return data;
        }

        /// <summary>Moves the pointer onto the object: pointer exit to what it leaves, enter to it and its ancestors.</summary>
        public static void Hover(GameObject go)
        {
            if (go == hoveredObject && go != null) return;
            var data = new PointerEventData(EventSystem.current) { pointerId = -1, position = Position };
            Transform common = null;
            if (go != null && hoveredObject != null)
                for (var t = go.transform; t != null && common == null; t = t.parent)
                    if (hoveredChain.Contains(t.gameObject)) common = t;
            data.pointerEnter = hoveredObject;
            foreach (var old in hoveredChain.ToList())
            {
                if (common != null && old == common.gameObject) break;
                if (old != null) ExecuteEvents.Execute(old, data, ExecuteEvents.pointerExitHandler);
                hoveredChain.Remove(old);
            }
            hoveredObject = go;
            if (go == null) return;
            data.pointerEnter = go;
            var entered = new List<GameObject>();
            for (var t = go.transform; t != null && t != common; t = t.parent) entered.Add(t.gameObject);
            foreach (var g in entered) ExecuteEvents.Execute(g, data, ExecuteEvents.pointerEnterHandler);
            hoveredChain.InsertRange(0, entered);
        }

        /// <summary>Moves the pointer off the object (pointer exit to it and its hovered ancestors).</summary>
        public static void Exit(GameObject go)
        {
            if (go == null || hoveredObject == null) return;
            if (go == hoveredObject || hoveredObject.transform.IsChildOf(go.transform)) Hover(null);
        }

        /// <summary>A click (left unless another button is given) on the object, as the input module delivers a mouse press and release over it.</summary>
        public static void Click(GameObject go, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            if (go == null || !go.activeInHierarchy) return;
            Hover(go);
            var es = EventSystem.current;
            var data = NewData(go);
            data.button = button;
            data.eligibleForClick = true;
            data.delta = Vector2.zero;
            data.dragging = false;
            data.useDragThreshold = true;
            data.pressPosition = data.position;
            data.pointerPressRaycast = data.pointerCurrentRaycast;

            // Press: deselect if the selection changes, then pointer down on the nearest handler.
            var selectHandler = ExecuteEvents.GetEventHandler<ISelectHandler>(go);
            if (selectHandler != es.currentSelectedGameObject) es.SetSelectedGameObject(null, data);
            var newPressed = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
            var newClick = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
            if (newPressed == null) newPressed = newClick;
            float time = Time.unscaledTime;
            if (newPressed == lastClickObject && time - lastClickTime < 0.3f) clickCount++; else clickCount = 1;
            lastClickTime = time;
            lastClickObject = newPressed;
            data.clickCount = clickCount;
            data.clickTime = time;
            data.pointerPress = newPressed;
            data.rawPointerPress = go;
            data.pointerClick = newClick;
            data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(go);
            if (data.pointerDrag != null) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);

            // Release: pointer up on what was pressed, click if released over the same click handler.
            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            var clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
            if (data.pointerClick != null && data.pointerClick == clickHandler && data.eligibleForClick)
                ExecuteEvents.Execute(data.pointerClick, data, ExecuteEvents.pointerClickHandler);
            data.eligibleForClick = false;
            data.pointerPress = null;
            data.rawPointerPress = null;
            data.pointerClick = null;
        }

        /// <summary>A left-button drag that starts on the object and moves the pointer by each delta in turn.</summary>
        public static void Drag(GameObject go, params Vector2[] deltas)
        {
            if (go == null || !go.activeInHierarchy) return;
            Hover(go);
            var data = NewData(go);
            data.pressPosition = data.position;
            data.pointerPressRaycast = data.pointerCurrentRaycast;
            data.eligibleForClick = true;
            var es = EventSystem.current;
            var selectHandler = ExecuteEvents.GetEventHandler<ISelectHandler>(go);
            if (selectHandler != es.currentSelectedGameObject) es.SetSelectedGameObject(null, data);
            data.pointerPress = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
            data.rawPointerPress = go;
            data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(go);
            if (data.pointerDrag != null) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);
            foreach (var d in deltas)
            {
                data.delta = d;
                data.position += d;
                Position = data.position;
                if (data.pointerDrag == null) continue;
                if (!data.dragging)
                {
                    ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
                    data.dragging = true;
                    data.eligibleForClick = false;
                    if (data.pointerPress != data.pointerDrag) { ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler); data.pointerPress = null; }
                }
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
            }
            data.delta = Vector2.zero;
            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            if (data.pointerDrag != null && data.dragging)
            {
                ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.dropHandler);
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
            }
            data.dragging = false;
        }

        /// <summary>Drags the slider on the object to the value: pointer down on it, the value, pointer up.</summary>
        public static void Slide(GameObject go, float value)
        {
            if (go == null || !go.activeInHierarchy) return;
            var data = new PointerEventData(EventSystem.current) { pointerId = -1, position = Position };
            ExecuteEvents.Execute(go, data, ExecuteEvents.pointerDownHandler);
            go.GetComponent<Slider>().value = value;
            ExecuteEvents.Execute(go, data, ExecuteEvents.pointerUpHandler);
        }

        /// <summary>A mouse-wheel scroll over the object (to the nearest IScrollHandler).</summary>
        public static void Scroll(GameObject go, Vector2 scrollDelta)
        {
            if (go == null || !go.activeInHierarchy) return;
            Hover(go);
            var data = NewData(go);
            data.scrollDelta = scrollDelta;
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.scrollHandler);
        }

        /// <summary>Clicks the input field on (or above/below) the object, which selects and focuses it, then types the
        /// text: the old text is cleared first (select all, delete), each char goes through onValidateInput / validation /
        /// characterLimit and raises onValueChanged, then Enter submits (onSubmit, then onEndEdit). False if nothing takes text.</summary>
        public static bool TypeText(GameObject go, string text)
        {
            if (go == null || !go.activeInHierarchy) return false;
            var target = go.GetComponentInParent<ITextInput>() ?? go.GetComponentInChildren<ITextInput>();
            if (target == null) return false;
            Click(((Component)target).gameObject);
            return target.TypeChars(text ?? "", true);
        }

        /// <summary>Picks the option with that text (or index, if the text is a number not matching any option) in a
        /// dropdown on the object, as a user choosing it from the opened list. Returns false if there is none.</summary>
        public static bool Choose(GameObject go, string option)
        {
            if (go == null || !go.activeInHierarchy) return false;
            var target = go.GetComponentInParent<IOptionChooser>() ?? go.GetComponentInChildren<IOptionChooser>();
            if (target == null) return false;
            Click(((Component)target).gameObject);
            return target.ChooseOption(option);
        }

        /// <summary>The raycast hits under the pointer, topmost first.</summary>
        public static List<RaycastResult> RaycastHits()
        {
            var list = new List<RaycastResult>();
            var go = Hovered;
            if (go == null) return list;
            int depth = 0;
            for (var t = go.transform; t != null; t = t.parent, depth++)
            {
                var g = t.gameObject.GetComponent<Graphic>();
                if (g == null || !g.raycastTarget || !g.isActiveAndEnabled || !Graphic.RaycastAllowed(t.gameObject)) continue;
                var canvas = t.gameObject.GetComponentInParent<Canvas>();
                var raycaster = canvas != null ? canvas.GetComponent<BaseRaycaster>() : null;
                list.Add(new RaycastResult { gameObject = t.gameObject, module = raycaster, depth = 1000 - depth, index = list.Count, screenPosition = Position, worldPosition = t.position, sortingOrder = canvas != null ? canvas.sortingOrder : 0 });
            }
            return list;
        }

        /// <summary>Forgets the pointer state (tests start from a clean engine).</summary>
        public static void Reset()
        {
            hoveredObject = null;
            hoveredChain.Clear();
            lastClickObject = null;
            clickCount = 0;
            Position = Vector2.zero;
        }
    }

    /// <summary>A component that takes typed text (the input fields).</summary>
    internal interface ITextInput
    {
        bool TypeChars(string text, bool submit);
    }

    /// <summary>A component offering options to choose from (the dropdowns).</summary>
    internal interface IOptionChooser
    {
        bool ChooseOption(string option);
    }
}
