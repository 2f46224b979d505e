/*
 * Parses JSON messages, via MiniJSON, into notifications, popups and actions, and keeps a static
 * registry of live notifications keyed by id. A Message holds Action objects. Each Action picks a
 * handler from its "type" field when it is built and runs it on Invoke. The handlers open a URL,
 * call a registered deeplink handler, update XPromo, add or remove a notification, or build a
 * Popup for showPopup subscribers. Notification and Popup parse their own fields and turn nested
 * action dictionaries into Action delegates. The static constructor deletes two cached message
 * directories on first use of the class.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using MiniJSON;
using UnityEngine;

public class DraranorMessages
{
	/// <summary>
	/// Icon description shared by notifications and popups.
	/// </summary>
	public struct ImageInfo
	{
		public string url;
		public bool sdf;
		public Color color;

		/// <summary>
		/// Color is reset to white first, so a missing or unparsable color stays white, and input
		/// that is not a dictionary gets only that reset. sdf is true whenever the key exists,
		/// whatever its value.
		/// </summary>
		public void Parse(object obj)
		{
			color = Color.white;
			Dictionary<string, object> dict = obj as Dictionary<string, object>;
			if (dict == null)
			{
				return;
			}
			object value;
			if (dict.TryGetValue("url", out value))
			{
				url = value as string;
			}
			sdf = dict.ContainsKey("sdf");
			if (dict.TryGetValue("color", out value) && value.GetType() == typeof(string))
			{
				try
				{
					string hex = value as string;
					// Eight hex digits are read as RRGGBBAA, any other length as RRGGBB with full
					// alpha: "FF000080" gives r=1, g=0, b=0, a=128/255, and "00FF00" gives opaque
					// green. A parse failure throws before any channel changes and is swallowed.
					int i = int.Parse(hex, NumberStyles.HexNumber);
					if (hex.Length == 8)
					{
						color.r = ((i >> 24) & 0xff) / 255.0f;
						color.g = ((i >> 16) & 0xff) / 255.0f;
						color.b = ((i >> 8) & 0xff) / 255.0f;
						color.a = ((i >> 0) & 0xff) / 255.0f;
					}
					else
					{
						color.r = ((i >> 16) & 0xff) / 255.0f;
						color.g = ((i >> 8) & 0xff) / 255.0f;
						color.b = ((i >> 0) & 0xff) / 255.0f;
						color.a = 1;
					}
				}
				catch {}
			}
		}
	}

	/// <summary>
	/// A notification entry; nested onTap and onDismiss objects become Action delegates.
	/// </summary>
	public class Notification
	{
		public string id;
		public System.Action onTap;
		public System.Action onDismiss;

		/// <summary>
		/// Raised through OnRemove when DraranorMessages.RemoveNotification drops this entry.
		/// </summary>
		public event System.Action onRemove;

		public bool autoCancel;
		public bool persist;

		public string title;
		public string sub;
		public ImageInfo icon;

		public System.Action onShown;

		/// <summary>
		/// Returns false for invalid JSON, a root that is not an object, or any exception during
		/// parsing, including a missing "id" key, whose indexer lookup throws.
		/// </summary>
		public bool Parse(string json)
		{
			try
			{
				return Parse(Json.Deserialize(json) as Dictionary<string, object>);
			}
			catch {}
			return false;
		}

		/// <summary>
		/// Requires a non-empty "id". autoCancel and persist are true when their keys are present
		/// at all. Fields absent from the dictionary keep their previous values.
		/// </summary>
		public bool Parse(Dictionary<string, object> dict)
		{
			if (dict == null)
			{
				return false;
			}
			id = dict["id"] as string;
			if (string.IsNullOrEmpty(id))
			{
				return false;
			}
			object obj;
			if (dict.TryGetValue("title", out obj))
			{
				title = obj as string;
			}
			if (dict.TryGetValue("sub", out obj))
			{
				sub = obj as string;
			}
			if (dict.TryGetValue("icon", out obj))
			{
				icon.Parse(obj);
			}
			// Exact type check: only a JSON object becomes an action; any other value leaves onTap
			// unchanged.
			if (dict.TryGetValue("onTap", out obj) && obj.GetType() == typeof(Dictionary<string, object>))
			{
				onTap = new System.Action(new Action(obj as Dictionary<string, object>).Invoke);
			}
			if (dict.TryGetValue("onDismiss", out obj) && obj.GetType() == typeof(Dictionary<string, object>))
			{
				onDismiss = new System.Action(new Action(obj as Dictionary<string, object>).Invoke);
			}
			autoCancel = dict.ContainsKey("autoCancel");
			persist = dict.ContainsKey("persist");
			return true;
		}

		public void OnRemove()
		{
			if (onRemove != null) onRemove.Invoke();
		}

		/// <summary>
		/// Title and subtitle are passed through Translation.Str on each read, not at parse time.
		/// </summary>
		public string GetTitle()
		{
			return Translation.Str(title);
		}

		public string GetSubTitle()
		{
			return Translation.Str(sub);
		}
	}

	/// <summary>
	/// Popup with head, body, icon and parallel arrays of button labels and actions.
	/// </summary>
	public class Popup
	{
		public string head;
		public string body;
		public ImageInfo icon;
		public string[] buttonLabels;
		public System.Action[] buttonActions;
		public int defaultBtn;

		public System.Action onAbort;
		public System.Action onClose;

		public bool Parse(string json)
		{
			try
			{
				return Parse(Json.Deserialize(json) as Dictionary<string, object>);
			}
			catch {}
			return false;
		}

		/// <summary>
		/// Returns true for any non-null dictionary.
		/// </summary>
		public bool Parse(Dictionary<string, object> dict)
		{
			if (dict == null)
			{
				return false;
			}
			object obj;
			if (dict.TryGetValue("head", out obj))
			{
				head = obj as string;
			}
			if (dict.TryGetValue("body", out obj))
			{
				body = obj as string;
			}
			if (dict.TryGetValue("icon", out obj))
			{
				icon.Parse(obj);
			}
			if (dict.TryGetValue("buttons", out obj) && obj.GetType() == typeof(List<object>))
			{
				List<object> btns = obj as List<object>;
				// Both arrays match the list length. Entries whose item is not an object, or that
				// lack a label or action, stay null.
				buttonLabels = new string[btns.Count];
				buttonActions = new System.Action[btns.Count];
				for (int i = 0; i < btns.Count; i++)
				{
					Dictionary<string, object> btn = btns[i] as Dictionary<string, object>;
					if (btn == null) continue;
					if (btn.TryGetValue("label", out obj))
					{
						buttonLabels[i] = obj as string;
					}
					if (btn.TryGetValue("action", out obj) && obj.GetType() == typeof(Dictionary<string, object>))
					{
						buttonActions[i] = new System.Action(new Action(obj as Dictionary<string, object>).Invoke);
					}
				}
			}
			// -1 means no default button. Convert.ToInt32 accepts MiniJSON's long or double
			// numbers, rounding a double.
			defaultBtn = -1;
			if (dict.TryGetValue("defaultBtn", out obj))
			{
				defaultBtn = Convert.ToInt32(obj);
			}
			if (dict.TryGetValue("onAbort", out obj) && obj.GetType() == typeof(Dictionary<string, object>))
			{
				onAbort = new System.Action(new Action(obj as Dictionary<string, object>).Invoke);
			}
			if (dict.TryGetValue("onClose", out obj) && obj.GetType() == typeof(Dictionary<string, object>))
			{
				onClose = new System.Action(new Action(obj as Dictionary<string, object>).Invoke);
			}
			return true;
		}

		public string GetHead()
		{
			return Translation.Str(head);
		}

		public string GetBody()
		{
			return Translation.Str(body);
		}

		/// <summary>
		/// Indexes buttonLabels directly, so i must be below the parsed button count.
		/// </summary>
		public string GetButtonLabel(int i)
		{
			return Translation.Str(buttonLabels[i]);
		}
	}

	public class Action
	{
		private System.Action<Action> actionDelegate;
		
		private Dictionary<string, object> data;
		
		/// <summary>
		/// The dictionary is kept as is and read again when the action runs. Without a "type" key,
		/// or with a type not listed below, actionDelegate stays null and Invoke does nothing.
		/// </summary>
		public Action(Dictionary<string, object> dict)
		{
			data = dict;
			
			if (dict.ContainsKey("type"))
			{
				Dictionary<string, System.Action<Action>> dictionary = new Dictionary<string, System.Action<Action>>();
				dictionary.Add("link", OpenLink);
				dictionary.Add("deeplink", Deeplink);
				dictionary.Add("xPromo", xPromo);
				dictionary.Add("notification.add", AddNotification);
				dictionary.Add("notification.remove", RemoveNotification);
				dictionary.Add("popup", ShowPopup);
				string type = dict["type"] as string;
				dictionary.TryGetValue(type, out actionDelegate);
			}
		}

		public void Invoke()
		{
			if (actionDelegate != null) actionDelegate(this);
		}

		/// <summary>
		/// Reads the key "URL" with exactly that capitalization.
		/// </summary>
		void OpenLink(Action sender)
		{
			string URL = sender.data["URL"] as string;
			UnityEngine.Application.OpenURL(URL);
		}

		/// <summary>
		/// The deeplink handlers by command; each is handed the link's command, path and args.
		/// </summary>
		static Dictionary<string, System.Action<string, string, Dictionary<string, object>>> deeplinks = new Dictionary<string, System.Action<string, string, Dictionary<string, object>>>();

		/// <summary>
		/// A later registration for the same command replaces the earlier one.
		/// </summary>
		public static void RegisterDeeplink(string command, System.Action<string, string, Dictionary<string, object>> handler)
		{
			deeplinks[command] = handler;
		}

		/// <summary>
		/// "path" and "args" are optional and passed as null when absent. Commands with no
		/// registered handler are ignored.
		/// </summary>
		void Deeplink(Action sender)
		{
			string com = sender.data["command"] as string;
			string path = null;
			Dictionary<string, object> args = null;
			if (sender.data.ContainsKey("path"))
			{
				path = sender.data["path"] as string;
			}
			if (sender.data.ContainsKey("args"))
			{
				args = sender.data["args"] as Dictionary<string, object>;
			}
			System.Action<string, string, Dictionary<string, object>> handler;
			if (deeplinks.TryGetValue(com, out handler))
			{
				handler(com, path, args);
			}
		}

		/// <summary>
		/// The cache is cleared before the new data is applied and saved.
		/// </summary>
		void xPromo(Action sender)
		{
			XPromo.instance.ClearCache();
			XPromo.instance.Set(sender.data);
			XPromo.instance.SaveToCache(sender.data);
		}

		/// <summary>
		/// The action's own dictionary is parsed as the notification, so "id", "title" and the rest
		/// sit at its top level beside "type". Parse's result is not checked.
		/// </summary>
		void AddNotification(Action sender)
		{
			Notification notification = new Notification();
			notification.Parse(data);
			DraranorMessages.AddNotification(notification);
		}

		void RemoveNotification(Action sender)
		{
			DraranorMessages.RemoveNotification(sender.data["id"] as string);
		}

		void ShowPopup(Action sender)
		{
			// Without showPopup subscribers, no Popup is built.
			if (showPopup == null) return;
			Popup popup = new Popup();
			popup.Parse(data);
			showPopup(popup);
		}

		/// <summary>
		/// Builds one Action per list item, in order; Message.InvokeActions later runs them in that
		/// same order.
		/// </summary>
		public static Action[] ParseArray(List<object> items)
		{
			Action[] array = new Action[items.Count];
			for (int i = 0; i < items.Count; i++) {
				array[i] = new Action(items[i] as Dictionary<string, object>);
			}
			return array;
		}
	}

	/// <summary>
	/// Keeps the raw dictionary with its parsed actions; the actions run only when InvokeActions is
	/// called.
	/// </summary>
	public class Message
	{
		Action[] actions;
		public Dictionary<string, object> data;
		
		public void InvokeActions()
		{
			if (actions != null) {
				foreach (DraranorMessages.Action a in actions) {
					a.Invoke();
				}
			}
		}

		public static Message Parse(string js)
		{
			return Parse(Json.Deserialize(js) as Dictionary<string, object>);
		}
		
		/// <summary>
		/// "actions" must be a JSON array. A message without it has no actions, and InvokeActions
		/// does nothing.
		/// </summary>
		public static Message Parse(Dictionary<string, object> dict)
		{
			Message message = new Message();
			message.data = dict;
			if (dict.ContainsKey("actions"))
			{
				message.actions = Action.ParseArray(dict["actions"] as List<object>);
			}
			return message;
		}
		
		/// <summary>
		/// The JSON root must be an array of message objects.
		/// </summary>
		public static Message[] ParseArray(string json)
		{
			List<object> items = Json.Deserialize(json) as List<object>;
			Message[] array = new Message[items.Count];
			for (int i = 0; i < items.Count; i++) {
				array[i] = Parse(items[i] as Dictionary<string, object>);
			}
			return array;
		}
	}
	
	
	public static DownloadCache imageCache = new DownloadCache("images", false, 100, false);
	
	/// <summary>
	/// Created by the first AddNotification; until then GetNotifications and GetNotification return
	/// null.
	/// </summary>
	static Dictionary<string, Notification> notifications;
	public static event System.Action<Notification> notificationAdded;
	public static event System.Action<Popup> showPopup;
	
	/// <summary>
	/// Runs once, on first use of the class, and deletes both directories recursively; any IO error
	/// is ignored.
	/// </summary>
	static DraranorMessages()
	{
		try {
			string cache = DownloadCache.GetTemporaryCacheDirectory();
			string cachedImages = cache + "/messages_images";
			string cachedNotes = cache+"/messages";
			if (Directory.Exists(cachedImages)) Directory.Delete(cachedImages, true);
			if (Directory.Exists(cachedNotes)) Directory.Delete(cachedNotes, true);
		} catch {}
	}
	
	/// <summary>
	/// Returns a new array, so later changes to the registry don't alter it.
	/// </summary>
	public static Notification[] GetNotifications()
	{
		if (notifications == null) return null;
		Notification[] array = new Notification[notifications.Count];
		notifications.Values.CopyTo(array, 0);
		return array;
	}
	
	/// <summary>
	/// An existing id is replaced, and notificationAdded still fires for the new note.
	/// </summary>
	public static void AddNotification(Notification note)
	{
		if (notifications == null) notifications = new Dictionary<string, Notification>();
		notifications[note.id] = note;
		if (notificationAdded != null) notificationAdded(note);
	}
	
	/// <summary>
	/// The note's onRemove handlers run before it leaves the registry; an unknown id does nothing.
	/// </summary>
	public static void RemoveNotification(string id)
	{
		if (notifications != null) {
			Notification note;
			if (notifications.TryGetValue(id, out note)) note.OnRemove();
			notifications.Remove(id);
		}
	}
	
	public static Notification GetNotification(string id)
	{
		if (notifications == null) return null;
		return notifications[id];
	}

	/// <summary>
	/// Does nothing when there are no subscribers.
	/// </summary>
	public static void ShowPopup(Popup popup)
	{
		if (showPopup != null) showPopup(popup);
	}
}
