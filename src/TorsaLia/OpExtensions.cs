using System;

namespace TorsaLia {
	/// <summary>
	/// Op4Type picks the member of a typed opcode group (B_, I_, F_, S_, O_, A_, V_) for a type.
	/// </summary>
	public static class OpExtensions {
		/// <summary>
		/// Called on the group's B_ member. The groups follow the order of ValueType Bool..Var, so
		/// Bool gives the member itself and each later type the next member.
		/// </summary>
		public static Op Op4Type(this Op op, ValueType type) {
			if (type == ValueType.Void || type >= ValueType.Count)
				throw new Exception("No " + op.ToString() + " opcode for type " + type.ToString() + ".");
			return (Op)((int)op + (int)type - 1);
		}
	}
}
