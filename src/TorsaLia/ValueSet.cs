using System;

namespace TorsaLia {
	/// <summary>
	/// One array per value type: the constant tables of a Function and the typed stacks of the VM.
	/// </summary>
	public class ValueSet {
		public bool[] b;
		public int[] i;
		public float[] f;
		public string[] s;
		public VMObject[] o;
		public VMArray[] a;
		/// <summary>
		/// Var values: null, a boxed bool, int or float, a string, a VMObject or a VMArray.
		/// </summary>
		public object[] v;

		public ValueSet() {
		}

		/// <summary>
		/// Allocates every array with the same length, as the VM's stacks.
		/// </summary>
		public ValueSet(int size) {
			this.b = new bool[size];
			this.i = new int[size];
			this.f = new float[size];
			this.s = new string[size];
			this.o = new VMObject[size];
			this.a = new VMArray[size];
			this.v = new object[size];
		}

		public Array Slots(ValueType type) {
			switch (type) {
			case ValueType.Bool: return this.b;
			case ValueType.Int: return this.i;
			case ValueType.Float: return this.f;
			case ValueType.String: return this.s;
			case ValueType.Object: return this.o;
			case ValueType.Array: return this.a;
			case ValueType.Var: return this.v;
			}
			throw new Exception("No values of type " + type.ToString() + ".");
		}
	}
}
