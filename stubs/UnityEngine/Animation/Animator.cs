// Stand-in for the Unity engine: Animator (parameters and the last played state kept as state; no animation is evaluated) and RuntimeAnimatorController.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<int, float> floats = new Dictionary<int, float>();
		readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
		readonly HashSet<int> triggers = new HashSet<int>();
		int stateHash;
		int stateLayer;
		float stateNormalizedTime;

		public RuntimeAnimatorController runtimeAnimatorController;
		public float speed = 1f;

		/// <summary>The CRC-32 of the name, the same number for the same name every time.</summary>
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFFu;
			byte[] bytes = Encoding.UTF8.GetBytes(name ?? "");
			for (int i = 0; i < bytes.Length; i++)
			{
				crc ^= bytes[i];
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
			}
			return (int)~crc;
		}

		public void SetTrigger(int id)
		{
			triggers.Add(id);
		}

		public void SetTrigger(string name)
		{
			SetTrigger(StringToHash(name));
		}

		public void ResetTrigger(int id)
		{
			triggers.Remove(id);
		}

		public void ResetTrigger(string name)
		{
			ResetTrigger(StringToHash(name));
		}

		public void SetBool(int id, bool value)
		{
			bools[id] = value;
		}

		public void SetFloat(int id, float value)
		{
			floats[id] = value;
		}

		public void SetFloat(string name, float value)
		{
			SetFloat(StringToHash(name), value);
		}

		/// <summary>Makes the named state current at the given normalized time (layer -1: the first layer; time -infinity: from its start).</summary>
		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			stateHash = StringToHash(stateName);
			stateLayer = layer < 0 ? 0 : layer;
			stateNormalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
		}
	}
}
