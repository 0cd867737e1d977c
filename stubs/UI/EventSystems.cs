// Stand-in for UnityEngine.EventSystems: the EventSystem's selection, which calls OnSelect / OnDeselect on the
// ISelectHandler / IDeselectHandler components of the objects concerned as the engine does; the event data and
// the handler interfaces the scripts implement. There is no pointer: a host calls the handlers itself.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems {
    public interface IEventSystemHandler { }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }

    public partial class BaseEventData {
        protected readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
    }

    public partial class PointerEventData : BaseEventData {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        public int clickCount { get; set; }
        public GameObject pointerDrag { get; set; }
    }

    public partial class UIBehaviour : MonoBehaviour {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public partial class EventSystem : UIBehaviour {
        static readonly List<EventSystem> systems = new List<EventSystem>();

        GameObject m_CurrentSelected;
        bool m_SelectionGuard;

        /// <summary>The first enabled EventSystem.</summary>
        public static EventSystem current {
            get => systems.Count > 0 ? systems[0] : null;
            // An EventSystem that is not in the enabled list, even null, is inserted at the front
            // here; Unity instead logs an error and leaves the list unchanged.
            set { systems.Remove(value); systems.Insert(0, value); }
        }

        public GameObject currentSelectedGameObject => m_CurrentSelected;
        public bool alreadySelecting => m_SelectionGuard;

        protected virtual void OnEnable() => systems.Add(this);
        protected virtual void OnDisable() => systems.Remove(this);

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) {
            if (m_SelectionGuard) {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            if (selected == m_CurrentSelected) { m_SelectionGuard = false; return; }
            ExecuteEvents.Execute<IDeselectHandler>(m_CurrentSelected, pointer, (h, e) => h.OnDeselect(e));
            m_CurrentSelected = selected;
            ExecuteEvents.Execute<ISelectHandler>(m_CurrentSelected, pointer, (h, e) => h.OnSelect(e));
            m_SelectionGuard = false;
        }

        /// <summary>There is no pointer here, so it is never over the UI.</summary>
        public bool IsPointerOverGameObject() => false;
    }

    public static partial class ExecuteEvents {
        public delegate void EventFunction<T>(T handler, BaseEventData eventData);

        /// <summary>Calls the function on each active and enabled component of the object that handles T.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler {
            if (target == null) return false;
            var handlers = target.GetComponents<Component>().OfType<T>()
                .Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToList();
            foreach (var h in handlers) {
                try { functor(h, eventData); } catch (System.Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }
    }
}
