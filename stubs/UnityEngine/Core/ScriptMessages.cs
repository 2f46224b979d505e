// Stand-in for the Unity engine: finds a script's message methods (Awake, Start, Update, ...) by name, private ones too,
// as Unity does, and calls methods by name for SendMessage, Invoke and StartCoroutine(string).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal sealed class ScriptMessages
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static readonly Dictionary<Type, ScriptMessages> s_Cache = new Dictionary<Type, ScriptMessages>();

		internal MethodInfo Awake;
		internal MethodInfo OnEnable;
		internal MethodInfo Start;
		internal MethodInfo Update;
		internal MethodInfo FixedUpdate;
		internal MethodInfo LateUpdate;
		internal MethodInfo OnDisable;
		internal MethodInfo OnDestroy;
		internal MethodInfo OnApplicationQuit;

		internal static ScriptMessages For(Type type)
		{
			lock (s_Cache)
			{
				ScriptMessages m;
				if (s_Cache.TryGetValue(type, out m))
					return m;
				m = new ScriptMessages();
				m.Awake = Find(type, "Awake", null);
				m.OnEnable = Find(type, "OnEnable", null);
				m.Start = Find(type, "Start", null);
				m.Update = Find(type, "Update", null);
				m.FixedUpdate = Find(type, "FixedUpdate", null);
				m.LateUpdate = Find(type, "LateUpdate", null);
				m.OnDisable = Find(type, "OnDisable", null);
				m.OnDestroy = Find(type, "OnDestroy", null);
				m.OnApplicationQuit = Find(type, "OnApplicationQuit", null);
				s_Cache[type] = m;
				return m;
			}
		}

		static bool IsEngineBase(Type t)
		{
			return t == null || t == typeof(object) || t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component)
				|| t == typeof(Object) || t == typeof(ScriptableObject);
		}

		// A method of the script (or of a base script) with that name and no parameter, or one parameter of paramType.
		static MethodInfo Find(Type type, string name, Type paramType)
		{
			for (Type t = type; !IsEngineBase(t); t = t.BaseType)
			{
				foreach (MethodInfo mi in t.GetMethods(Flags))
				{
					if (mi.Name != name || mi.IsGenericMethodDefinition)
						continue;
					ParameterInfo[] ps = mi.GetParameters();
					if (ps.Length == 0 || (paramType != null && ps.Length == 1 && ps[0].ParameterType == paramType))
						return mi;
				}
			}
			return null;
		}

		// The method SendMessage, Invoke or StartCoroutine(string) would call: that name, no parameter or one that takes value.
		static MethodInfo FindByName(Type type, string name, object value, bool allowParam)
		{
			MethodInfo noParam = null;
			for (Type t = type; !IsEngineBase(t); t = t.BaseType)
			{
				foreach (MethodInfo mi in t.GetMethods(Flags))
				{
					if (mi.Name != name || mi.IsGenericMethodDefinition)
						continue;
					ParameterInfo[] ps = mi.GetParameters();
					if (ps.Length == 0)
					{
						if (noParam == null)
							noParam = mi;
						if (value == null || !allowParam)
							return mi;
					}
					else if (allowParam && ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType || Nullable.GetUnderlyingType(ps[0].ParameterType) != null : ps[0].ParameterType.IsInstanceOfType(value)))
						return mi;
				}
			}
			return noParam;
		}

		internal static bool HasMethod(Type type, string name, object value)
		{
			return FindByName(type, name, value, true) != null;
		}

		internal static bool HasMethod(Type type, string name)
		{
			return FindByName(type, name, null, false) != null;
		}

		/// <summary>
		/// Calls the method by name; an exception it throws is logged. Answers what the method returned.
		/// </summary>
		internal static object InvokeByName(object target, string name, object value, bool allowParam)
		{
			MethodInfo mi = FindByName(target.GetType(), name, value, allowParam);
			if (mi == null)
				return null;
			object[] args = mi.GetParameters().Length == 0 ? null : new object[] { value };
			return Call(target, mi, args);
		}

		internal static object Call(object target, MethodInfo mi, object[] args)
		{
			try
			{
				return mi.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return null;
			}
		}

		internal static Action MakeAction(object target, MethodInfo mi)
		{
			if (mi == null)
				return null;
			if (mi.ReturnType == typeof(void))
				return (Action)Delegate.CreateDelegate(typeof(Action), target, mi);
			return delegate { mi.Invoke(target, null); };
		}
	}
}
