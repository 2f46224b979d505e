namespace TorsaLia {
	/// <summary>
	/// A compiled TorsaLia function: its signature, frame size, code, and constant and call tables.
	/// </summary>
	public class Function {
		public string name;
		public ValueType resultType;
		public ValueType[] arguments;
		/// <summary>
		/// Slots per type in the function's frame, parameters included, indexed by the type's number
		/// minus one. The same array as the function's Scope.localCounts.
		/// </summary>
		public int[] localCounts;
		public byte[] op;
		/// <summary>
		/// The int, float and string constants the code indexes; null when it uses none.
		/// </summary>
		public ValueSet consts;
		/// <summary>
		/// The functions CALL indexes; null when the code calls none.
		/// </summary>
		public Function[] functions;
	}
}
