using System.Collections.Generic;

namespace TorsaLia {
	/// <summary>
	/// TorsaLia's runtime object, which the O_ opcodes work on: a string-keyed map of var values that
	/// keeps its keys in insertion order (for O_KEYS and JSON).
	/// </summary>
	public class VMObject {
		public List<string> keys = new List<string>();
		Dictionary<string, object> values = new Dictionary<string, object>();

		/// <summary>
		/// A missing key gives null.
		/// </summary>
		public object Get(string key) {
			object value;
			this.values.TryGetValue(key, out value);
			return value;
		}

		public void Set(string key, object value) {
			if (!this.values.ContainsKey(key))
				this.keys.Add(key);
			this.values[key] = value;
		}

		public bool Has(string key) {
			return this.values.ContainsKey(key);
		}

		public void Remove(string key) {
			if (this.values.Remove(key))
				this.keys.Remove(key);
		}
	}

	/// <summary>
	/// TorsaLia's runtime array, which the A_ opcodes work on: an ordered list of var values.
	/// </summary>
	public class VMArray : List<object> {
		public VMArray() {
		}

		public VMArray(IEnumerable<object> values) : base(values) {
		}
	}
}
