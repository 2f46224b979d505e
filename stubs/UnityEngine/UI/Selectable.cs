// Stand-in for the Unity engine: Selectable (interactable state, keyboard/gamepad navigation between selectables), Navigation, Button (onClick on click or submit) and ScrollRect (positions kept as state).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public struct Navigation
	{
		[Flags]
		public enum Mode
		{
			None = 0,
			Horizontal = 1,
			Vertical = 2,
			Automatic = 3,
			Explicit = 4
		}

		public Mode mode;
		public Selectable selectOnUp;
		public Selectable selectOnDown;
		public Selectable selectOnLeft;
		public Selectable selectOnRight;

		public static Navigation defaultNavigation
		{
			get
			{
				Navigation n = new Navigation();
				n.mode = Mode.Automatic;
				return n;
			}
		}
	}

	public class Selectable : UIBehaviour, IMoveHandler
	{
		public enum Transition
		{
			ColorTint = 1,
			Animation = 3
		}

		static readonly List<Selectable> selectables = new List<Selectable>();

		public Navigation navigation = Navigation.defaultNavigation;
		public Transition transition = Transition.ColorTint;
		public bool interactable = true;

		protected override void OnEnable()
		{
			base.OnEnable();
			selectables.Add(this);
		}

		protected override void OnDisable()
		{
			selectables.Remove(this);
			base.OnDisable();
		}

		/// <summary>Interactable itself and not switched off by a CanvasGroup above it.</summary>
		public bool IsInteractable()
		{
			if (!interactable)
				return false;
			Transform t = transform;
			while (t != null)
			{
				CanvasGroup[] groups = t.GetComponents<CanvasGroup>();
				bool ignoreParents = false;
				for (int i = 0; i < groups.Length; i++)
				{
					if (!groups[i].enabled)
						continue;
					if (!groups[i].interactable)
						return false;
					if (groups[i].ignoreParentGroups)
						ignoreParents = true;
				}
				if (ignoreParents)
					break;
				t = t.parent;
			}
			return true;
		}

		public void Select()
		{
			// Unlike Unity, which also returns while the event system is already selecting, this
			// stub checks only for a missing event system.
			if (EventSystem.current == null)
				return;
			EventSystem.current.SetSelectedGameObject(gameObject);
		}

		// The best-placed interactable selectable in that world direction: most in line and nearest.
		Selectable FindSelectable(Vector3 dir)
		{
			dir = dir.normalized;
			// Distances run from this transform's position to each candidate's, unlike Unity,
			// which measures from the edge of this rect toward the centre of each candidate's
			// rect.
			Vector3 pos = transform.position;
			float maxScore = float.NegativeInfinity;
			Selectable best = null;
			for (int i = 0; i < selectables.Count; i++)
			{
				Selectable sel = selectables[i];
				if (sel == this || sel == null || !sel.IsInteractable() || sel.navigation.mode == Navigation.Mode.None)
					continue;
				Vector3 toSel = sel.transform.position - pos;
				float dot = Vector3.Dot(dir, toSel);
				if (dot <= 0f)
					continue;
				float score = dot / toSel.sqrMagnitude;
				if (score > maxScore)
				{
					maxScore = score;
					best = sel;
				}
			}
			return best;
		}

		Selectable FindSelectableOn(MoveDirection direction)
		{
			Navigation.Mode mode = navigation.mode;
			if (mode == Navigation.Mode.Explicit)
			{
				switch (direction)
				{
					case MoveDirection.Left: return navigation.selectOnLeft;
					case MoveDirection.Right: return navigation.selectOnRight;
					case MoveDirection.Up: return navigation.selectOnUp;
					case MoveDirection.Down: return navigation.selectOnDown;
				}
				return null;
			}
			bool horizontal = direction == MoveDirection.Left || direction == MoveDirection.Right;
			if (horizontal && (mode & Navigation.Mode.Horizontal) == 0)
				return null;
			if (!horizontal && (mode & Navigation.Mode.Vertical) == 0)
				return null;
			Quaternion rot = transform.rotation;
			switch (direction)
			{
				case MoveDirection.Left: return FindSelectable(rot * Vector3.left);
				case MoveDirection.Right: return FindSelectable(rot * Vector3.right);
				case MoveDirection.Up: return FindSelectable(rot * Vector3.up);
				case MoveDirection.Down: return FindSelectable(rot * Vector3.down);
			}
			return null;
		}

		/// <summary>Moves the selection to the selectable in the move's direction, if there is one.</summary>
		public virtual void OnMove(AxisEventData eventData)
		{
			Selectable next = FindSelectableOn(eventData.moveDir);
			if (next != null && next.IsActive())
			{
				eventData.Use();
				eventData.selectedObject = next.gameObject;
			}
		}
	}

	public class Button : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		public ButtonClickedEvent onClick = new ButtonClickedEvent();

		void Press()
		{
			if (!IsActive() || !IsInteractable())
				return;
			onClick.Invoke();
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;
			Press();
		}

		/// <summary>
		/// Unity also plays the pressed transition after Press; this stub only invokes onClick.
		/// </summary>
		public virtual void OnSubmit(BaseEventData eventData)
		{
			Press();
		}
	}

	public class ScrollRect : UIBehaviour, IBeginDragHandler
	{
		public enum MovementType
		{
			Elastic = 1,
			Clamped = 2
		}

		public RectTransform content;
		public RectTransform viewport;
		public bool horizontal = true;
		public bool vertical = true;
		public MovementType movementType = MovementType.Elastic;
		public Vector2 velocity;

		Vector2 m_NormalizedPosition;

		/// <summary>
		/// Setting this only stores the value and leaves content in place, unlike Unity, which
		/// moves content to match and reads the position back from it.
		/// </summary>
		public Vector2 normalizedPosition
		{
			get { return m_NormalizedPosition; }
			set { m_NormalizedPosition = value; }
		}

		public float horizontalNormalizedPosition
		{
			get { return m_NormalizedPosition.x; }
			set { m_NormalizedPosition.x = value; }
		}

		public float verticalNormalizedPosition
		{
			get { return m_NormalizedPosition.y; }
			set { m_NormalizedPosition.y = value; }
		}

		/// <summary>A drag stops the scroll's own motion.</summary>
		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;
			velocity = Vector2.zero;
		}
	}
}
