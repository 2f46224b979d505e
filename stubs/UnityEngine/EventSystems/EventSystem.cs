// Stand-in for the Unity engine: UnityEngine.EventSystems (UIBehaviour, the EventSystem with its selection, event data, the handler interfaces, ExecuteEvents, and the standalone input module's navigation and submit from Input; no pointer raycasting).
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void OnEnable()
		{
		}

		protected virtual void OnDisable()
		{
		}

		public virtual bool IsActive()
		{
			return isActiveAndEnabled;
		}
	}

	public enum MoveDirection
	{
		Left = 0,
		Up = 1,
		Right = 2,
		Down = 3,
		None = 4
	}

	public class BaseEventData
	{
		readonly EventSystem m_EventSystem;

		public BaseEventData(EventSystem eventSystem)
		{
			m_EventSystem = eventSystem;
		}

		public bool used { get; private set; }

		public void Use()
		{
			used = true;
		}

		public void Reset()
		{
			used = false;
		}

		public GameObject selectedObject
		{
			get { return m_EventSystem.currentSelectedGameObject; }
			set { m_EventSystem.SetSelectedGameObject(value, this); }
		}
	}

	public class AxisEventData : BaseEventData
	{
		public AxisEventData(EventSystem eventSystem) : base(eventSystem)
		{
			moveVector = Vector2.zero;
			moveDir = MoveDirection.None;
		}

		public Vector2 moveVector { get; set; }
		public MoveDirection moveDir { get; set; }
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton
		{
			Left = 0
		}

		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}

		public InputButton button { get; set; }
	}

	public interface IEventSystemHandler
	{
	}

	public interface IPointerExitHandler : IEventSystemHandler
	{
		void OnPointerExit(PointerEventData eventData);
	}

	public interface IPointerDownHandler : IEventSystemHandler
	{
		void OnPointerDown(PointerEventData eventData);
	}

	public interface IPointerUpHandler : IEventSystemHandler
	{
		void OnPointerUp(PointerEventData eventData);
	}

	public interface IPointerClickHandler : IEventSystemHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}

	public interface IBeginDragHandler : IEventSystemHandler
	{
	}

	public interface ISelectHandler : IEventSystemHandler
	{
		void OnSelect(BaseEventData eventData);
	}

	public interface IDeselectHandler : IEventSystemHandler
	{
		void OnDeselect(BaseEventData eventData);
	}

	public interface IMoveHandler : IEventSystemHandler
	{
		void OnMove(AxisEventData eventData);
	}

	public interface ISubmitHandler : IEventSystemHandler
	{
		void OnSubmit(BaseEventData eventData);
	}

	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static T ValidateEventData<T>(BaseEventData data) where T : class
		{
			T result = data as T;
			if (result == null)
				throw new ArgumentException("This event needs " + typeof(T).Name + " data.");
			return result;
		}

		public static EventFunction<IPointerExitHandler> pointerExitHandler
		{
			get { return delegate (IPointerExitHandler h, BaseEventData d) { h.OnPointerExit(ValidateEventData<PointerEventData>(d)); }; }
		}

		public static EventFunction<ISelectHandler> selectHandler
		{
			get { return delegate (ISelectHandler h, BaseEventData d) { h.OnSelect(d); }; }
		}

		public static EventFunction<IDeselectHandler> deselectHandler
		{
			get { return delegate (IDeselectHandler h, BaseEventData d) { h.OnDeselect(d); }; }
		}

		public static EventFunction<IMoveHandler> moveHandler
		{
			get { return delegate (IMoveHandler h, BaseEventData d) { h.OnMove(ValidateEventData<AxisEventData>(d)); }; }
		}

		public static EventFunction<ISubmitHandler> submitHandler
		{
			get { return delegate (ISubmitHandler h, BaseEventData d) { h.OnSubmit(d); }; }
		}

		/// <summary>Calls the function on each component of the target that handles T and is active and enabled; true if there was one.</summary>
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			if (target == null)
				return false;
			Component[] components = target.GetComponents<Component>();
			List<T> handlers = new List<T>();
			for (int i = 0; i < components.Length; i++)
			{
				if (!(components[i] is T))
					continue;
				Behaviour behaviour = components[i] as Behaviour;
				if (behaviour != null && !behaviour.isActiveAndEnabled)
					continue;
				handlers.Add((T)(object)components[i]);
			}
			for (int i = 0; i < handlers.Count; i++)
				functor(handlers[i], eventData);
			return handlers.Count > 0;
		}
	}

	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> systems = new List<EventSystem>();

		GameObject m_CurrentSelected;
		bool selectionGuard;

		public bool sendNavigationEvents = true;

		/// <summary>The first enabled event system.</summary>
		public static EventSystem current
		{
			get { return systems.Count > 0 ? systems[0] : null; }
		}

		public GameObject currentSelectedGameObject
		{
			get { return m_CurrentSelected; }
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			systems.Add(this);
		}

		protected override void OnDisable()
		{
			systems.Remove(this);
			base.OnDisable();
		}

		/// <summary>Moves the selection: the old object gets a deselect event, the new one a select event.</summary>
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			// A selection made from inside a select or deselect handler is dropped silently here;
			// Unity drops it too but logs an error.
			if (selectionGuard)
				return;
			if (selected == m_CurrentSelected)
				return;
			selectionGuard = true;
			try
			{
				ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
				m_CurrentSelected = selected;
				ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
			}
			finally
			{
				selectionGuard = false;
			}
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			SetSelectedGameObject(selected, new BaseEventData(this));
		}

		/// <summary>No pointer is ever over the UI: there are no pointers and no UI raycasts.</summary>
		public bool IsPointerOverGameObject(int pointerId)
		{
			return false;
		}

		// Each frame the current system lets its first active input module process input.
		void Update()
		{
			if (current != this)
				return;
			BaseInputModule[] modules = GetComponents<BaseInputModule>();
			for (int i = 0; i < modules.Length; i++)
			{
				// The first active module runs, unlike Unity, which also asks each module whether
				// it is supported and should activate before choosing one.
				if (modules[i].IsActive())
				{
					modules[i].Process();
					break;
				}
			}
		}
	}

	[RequireComponent(typeof(EventSystem))]
	public abstract class BaseInputModule : UIBehaviour
	{
		AxisEventData m_AxisEventData;
		BaseEventData m_BaseEventData;

		protected EventSystem eventSystem
		{
			get { return GetComponent<EventSystem>(); }
		}

		public abstract void Process();

		protected static MoveDirection DetermineMoveDirection(float x, float y, float deadZone)
		{
			if (new Vector2(x, y).sqrMagnitude < deadZone * deadZone)
				return MoveDirection.None;
			if (Math.Abs(x) > Math.Abs(y))
				return x > 0 ? MoveDirection.Right : MoveDirection.Left;
			return y > 0 ? MoveDirection.Up : MoveDirection.Down;
		}

		protected virtual AxisEventData GetAxisEventData(float x, float y, float moveDeadZone)
		{
			if (m_AxisEventData == null)
				m_AxisEventData = new AxisEventData(eventSystem);
			m_AxisEventData.Reset();
			m_AxisEventData.moveVector = new Vector2(x, y);
			m_AxisEventData.moveDir = DetermineMoveDirection(x, y, moveDeadZone);
			return m_AxisEventData;
		}

		protected virtual BaseEventData GetBaseEventData()
		{
			if (m_BaseEventData == null)
				m_BaseEventData = new BaseEventData(eventSystem);
			m_BaseEventData.Reset();
			return m_BaseEventData;
		}
	}

	/// <summary>Moves the selection with the horizontal and vertical axes and submits with the submit button, read from Input; there is no pointer or touch processing.</summary>
	public class StandaloneInputModule : BaseInputModule
	{
		MoveDirection lastMove = MoveDirection.None;
		float nextMoveTime;

		public string horizontalAxis = "Horizontal";
		public string verticalAxis = "Vertical";
		public string submitButton = "Submit";
		public float inputActionsPerSecond = 10f;
		public float repeatDelay = 0.5f;

		public override void Process()
		{
			if (!eventSystem.sendNavigationEvents)
				return;
			if (!Move())
				Submit();
		}

		// The selected object gets a move event; a direction held on repeats after repeatDelay, then inputActionsPerSecond times a second.
		bool Move()
		{
			AxisEventData data = GetAxisEventData(Input.GetAxisRaw(horizontalAxis), Input.GetAxisRaw(verticalAxis), 0.6f);
			if (data.moveDir == MoveDirection.None)
			{
				lastMove = MoveDirection.None;
				return false;
			}
			float now = Time.unscaledTime;
			bool held = data.moveDir == lastMove;
			if (held && now < nextMoveTime)
				return false;
			nextMoveTime = now + (held ? 1f / inputActionsPerSecond : repeatDelay);
			lastMove = data.moveDir;
			ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.moveHandler);
			return data.used;
		}

		bool Submit()
		{
			GameObject selected = eventSystem.currentSelectedGameObject;
			if (selected == null)
				return false;
			BaseEventData data = GetBaseEventData();
			// Only the submit button is read; Unity's module also sends a cancel event when its
			// cancel button is pressed.
			if (!string.IsNullOrEmpty(submitButton) && Input.GetButtonDown(submitButton))
				ExecuteEvents.Execute(selected, data, ExecuteEvents.submitHandler);
			return data.used;
		}
	}
}
