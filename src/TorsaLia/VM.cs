using System;
using System.Globalization;

namespace TorsaLia {
	/// <summary>
	/// The TorsaLia virtual machine: one stack per value type, frames per call, the opcode loop.
	/// </summary>
	public class VM {
		public const int StackSize = 1024;

		public ValueSet stack = new ValueSet(StackSize);

		/// <summary>
		/// Index of the top element of each typed stack; -1 when the stack is empty.
		/// </summary>
		public int spb = -1, spi = -1, spf = -1, sps = -1, spo = -1, spa = -1, spv = -1;

		/// <summary>
		/// Where the current frame's locals start on each typed stack, indexed by ValueType.
		/// </summary>
		public int[] bp = new int[(int)ValueType.Count];

		/// <summary>
		/// root is the function whose locals the root frame holds (the module), or null for a VM
		/// with empty stacks.
		/// </summary>
		public VM(Function root) {
			if (root == null || root.localCounts == null)
				return;
			for (int t = 1; t < (int)ValueType.Count; ++t) {
				ValueType type = (ValueType)t;
				ClearSlots(type, 0, root.localCounts[t - 1] - 1);
				SetSp(type, root.localCounts[t - 1] - 1);
			}
		}

		public int GetSp(ValueType type) {
			switch (type) {
			case ValueType.Bool: return this.spb;
			case ValueType.Int: return this.spi;
			case ValueType.Float: return this.spf;
			case ValueType.String: return this.sps;
			case ValueType.Object: return this.spo;
			case ValueType.Array: return this.spa;
			case ValueType.Var: return this.spv;
			}
			throw new Exception("No stack for type " + type.ToString() + ".");
		}

		void SetSp(ValueType type, int sp) {
			switch (type) {
			case ValueType.Bool: this.spb = sp; break;
			case ValueType.Int: this.spi = sp; break;
			case ValueType.Float: this.spf = sp; break;
			case ValueType.String: this.sps = sp; break;
			case ValueType.Object: this.spo = sp; break;
			case ValueType.Array: this.spa = sp; break;
			case ValueType.Var: this.spv = sp; break;
			default: throw new Exception("No stack for type " + type.ToString() + ".");
			}
		}

		/// <summary>
		/// Drops the top value of a type's stack; Void has no stack and drops nothing.
		/// </summary>
		public void StackPop(ValueType type) {
			if (type != ValueType.Void)
				SetSp(type, GetSp(type) - 1);
		}

		/// <summary>
		/// Sets slots from..to (inclusive) to the type's default: false, 0, "" or null.
		/// </summary>
		void ClearSlots(ValueType type, int from, int to) {
			if (to < from)
				return;
			Array.Clear(this.stack.Slots(type), from, to - from + 1);
			if (type == ValueType.String) {
				for (int k = from; k <= to; ++k)
					this.stack.s[k] = "";
			}
		}

		/// <summary>
		/// Arguments are the last values on their typed stacks and become the callee's first locals.
		/// Afterwards the frame is gone and the result, if any, is on top of its type's stack.
		/// </summary>
		void Call(Function func) {
			if (func.op == null)
				throw new Exception("Function '" + func.name + "' has no code.");

			int[] callerBp = this.bp;
			this.bp = new int[(int)ValueType.Count];
			for (int t = 1; t < (int)ValueType.Count; ++t) {
				ValueType type = (ValueType)t;
				int args = 0;
				for (int k = 0; k < func.arguments.Length; ++k) {
					if (func.arguments[k] == type)
						++args;
				}
				int sp = GetSp(type);
				this.bp[t] = sp - args + 1;
				int top = this.bp[t] + func.localCounts[t - 1] - 1;
				ClearSlots(type, sp + 1, top);
				SetSp(type, top);
			}

			Execute(func.op, func.consts, func.functions);

			// Code that ends without RETURN gives the type's default unless its last statement
			// left a value of the result type.
			ValueType result = func.resultType;
			if (result != ValueType.Void) {
				int r = (int)result;
				int top = GetSp(result);
				if (top > this.bp[r] + func.localCounts[r - 1] - 1) {
					Array slots = this.stack.Slots(result);
					Array.Copy(slots, top, slots, this.bp[r], 1);
				} else {
					ClearSlots(result, this.bp[r], this.bp[r]);
				}
			}
			for (int t = 1; t < (int)ValueType.Count; ++t)
				SetSp((ValueType)t, this.bp[t] - 1);
			if (result != ValueType.Void)
				SetSp(result, this.bp[(int)result]);

			this.bp = callerBp;
		}

		/// <summary>
		/// Runs code on the current stacks until RETURN or the end of the code.
		/// </summary>
		public void Execute(byte[] code, ValueSet consts, Function[] functions) {
			ValueSet st = this.stack;
			int pc = 0;
			while (pc < code.Length) {
				Op op = (Op)code[pc++];
				switch (op) {
				case Op.NOP:
					break;

				case Op.B_NOT:
					st.b[spb] = !st.b[spb];
					break;
				case Op.B_AND: {
						bool y = st.b[spb--];
						st.b[spb] = st.b[spb] & y;
						break;
					}
				case Op.B_OR: {
						bool y = st.b[spb--];
						st.b[spb] = st.b[spb] | y;
						break;
					}
				case Op.B_XOR: {
						bool y = st.b[spb--];
						st.b[spb] = st.b[spb] ^ y;
						break;
					}

				case Op.I_MUL: {
						int y = st.i[spi--];
						st.i[spi] = st.i[spi] * y;
						break;
					}
				case Op.I_DIV: {
						int y = st.i[spi--];
						st.i[spi] = st.i[spi] / y;
						break;
					}
				case Op.I_ADD: {
						int y = st.i[spi--];
						st.i[spi] = st.i[spi] + y;
						break;
					}
				case Op.I_SUB: {
						int y = st.i[spi--];
						st.i[spi] = st.i[spi] - y;
						break;
					}
				case Op.I_NEG:
					st.i[spi] = -st.i[spi];
					break;

				case Op.F_MUL: {
						float y = st.f[spf--];
						st.f[spf] = st.f[spf] * y;
						break;
					}
				case Op.F_DIV: {
						float y = st.f[spf--];
						st.f[spf] = st.f[spf] / y;
						break;
					}
				case Op.F_ADD: {
						float y = st.f[spf--];
						st.f[spf] = st.f[spf] + y;
						break;
					}
				case Op.F_SUB: {
						float y = st.f[spf--];
						st.f[spf] = st.f[spf] - y;
						break;
					}
				case Op.F_NEG:
					st.f[spf] = -st.f[spf];
					break;

				case Op.S_ADD: {
						string y = st.s[sps--];
						st.s[sps] = st.s[sps] + y;
						break;
					}

				case Op.B_EQ: {
						bool y = st.b[spb--];
						st.b[spb] = st.b[spb] == y;
						break;
					}
				case Op.I_EQ: {
						int y = st.i[spi--];
						int x = st.i[spi--];
						st.b[++spb] = x == y;
						break;
					}
				case Op.I_LT: {
						int y = st.i[spi--];
						int x = st.i[spi--];
						st.b[++spb] = x < y;
						break;
					}
				case Op.I_GT: {
						int y = st.i[spi--];
						int x = st.i[spi--];
						st.b[++spb] = x > y;
						break;
					}
				case Op.F_EQ: {
						float y = st.f[spf--];
						float x = st.f[spf--];
						st.b[++spb] = x == y;
						break;
					}
				case Op.F_LT: {
						float y = st.f[spf--];
						float x = st.f[spf--];
						st.b[++spb] = x < y;
						break;
					}
				case Op.F_GT: {
						float y = st.f[spf--];
						float x = st.f[spf--];
						st.b[++spb] = x > y;
						break;
					}
				case Op.S_EQ: {
						string y = st.s[sps--];
						string x = st.s[sps--];
						st.b[++spb] = string.Equals(x, y, StringComparison.Ordinal);
						break;
					}

				case Op.S_LEN:
					st.i[++spi] = st.s[sps--].Length;
					break;
				case Op.S_SUB: {
						int start = st.i[spi--];
						st.s[sps] = st.s[sps].Substring(start);
						break;
					}
				case Op.S_TOLOWER:
					st.s[sps] = st.s[sps].ToLowerInvariant();
					break;
				case Op.S_TOUPPER:
					st.s[sps] = st.s[sps].ToUpperInvariant();
					break;
				case Op.S_STARTSWITH: {
						string y = st.s[sps--];
						string x = st.s[sps--];
						st.b[++spb] = x.StartsWith(y, StringComparison.Ordinal);
						break;
					}
				case Op.S_ENDSWITH: {
						string y = st.s[sps--];
						string x = st.s[sps--];
						st.b[++spb] = x.EndsWith(y, StringComparison.Ordinal);
						break;
					}

				case Op.B_TRUE:
					st.b[++spb] = true;
					break;
				case Op.B_FALSE:
					st.b[++spb] = false;
					break;
				case Op.V_NULL:
					st.v[++spv] = null;
					break;
				case Op.I_U8:
					st.i[++spi] = code[pc++];
					break;
				case Op.I_CONST:
					st.i[++spi] = consts.i[code[pc++]];
					break;
				case Op.F_CONST:
					st.f[++spf] = consts.f[code[pc++]];
					break;
				case Op.S_CONST:
					st.s[++sps] = consts.s[code[pc++]];
					break;

				// Jump arguments count from the next instruction: IF and ELSE store the size of
				// the code they skip minus one, CONTINUE the distance back to the loop condition.
				case Op.CALL:
					Call(functions[code[pc++]]);
					break;
				case Op.RETURN:
					return;
				case Op.IF: {
						int skip = code[pc++];
						if (!st.b[spb--])
							pc += skip + 1;
						break;
					}
				case Op.ELSE: {
						int skip = code[pc++];
						pc += skip + 1;
						break;
					}
				case Op.CONTINUE: {
						int back = code[pc++];
						pc -= back;
						break;
					}
				case Op.LONG_IF: {
						int skip = (short)(code[pc] | code[pc + 1] << 8);
						pc += 2;
						if (!st.b[spb--])
							pc += skip + 1;
						break;
					}
				case Op.LONG_JUMP: {
						int skip = (short)(code[pc] | code[pc + 1] << 8);
						pc += 2 + skip + 1;
						break;
					}

				case Op.B_LOAD:
					st.b[++spb] = st.b[bp[(int)ValueType.Bool] + code[pc++]];
					break;
				case Op.I_LOAD:
					st.i[++spi] = st.i[bp[(int)ValueType.Int] + code[pc++]];
					break;
				case Op.F_LOAD:
					st.f[++spf] = st.f[bp[(int)ValueType.Float] + code[pc++]];
					break;
				case Op.S_LOAD:
					st.s[++sps] = st.s[bp[(int)ValueType.String] + code[pc++]];
					break;
				case Op.O_LOAD:
					st.o[++spo] = st.o[bp[(int)ValueType.Object] + code[pc++]];
					break;
				case Op.A_LOAD:
					st.a[++spa] = st.a[bp[(int)ValueType.Array] + code[pc++]];
					break;
				case Op.V_LOAD:
					st.v[++spv] = st.v[bp[(int)ValueType.Var] + code[pc++]];
					break;

				case Op.B_STORE:
					st.b[bp[(int)ValueType.Bool] + code[pc++]] = st.b[spb--];
					break;
				case Op.I_STORE:
					st.i[bp[(int)ValueType.Int] + code[pc++]] = st.i[spi--];
					break;
				case Op.F_STORE:
					st.f[bp[(int)ValueType.Float] + code[pc++]] = st.f[spf--];
					break;
				case Op.S_STORE:
					st.s[bp[(int)ValueType.String] + code[pc++]] = st.s[sps--];
					break;
				case Op.O_STORE:
					st.o[bp[(int)ValueType.Object] + code[pc++]] = st.o[spo--];
					break;
				case Op.A_STORE:
					st.a[bp[(int)ValueType.Array] + code[pc++]] = st.a[spa--];
					break;
				case Op.V_STORE:
					st.v[bp[(int)ValueType.Var] + code[pc++]] = st.v[spv--];
					break;

				case Op.B_POP: --spb; break;
				case Op.I_POP: --spi; break;
				case Op.F_POP: --spf; break;
				case Op.S_POP: --sps; break;
				case Op.O_POP: --spo; break;
				case Op.A_POP: --spa; break;
				case Op.V_POP: --spv; break;

				case Op.B_DUP: st.b[spb + 1] = st.b[spb]; ++spb; break;
				case Op.I_DUP: st.i[spi + 1] = st.i[spi]; ++spi; break;
				case Op.F_DUP: st.f[spf + 1] = st.f[spf]; ++spf; break;
				case Op.S_DUP: st.s[sps + 1] = st.s[sps]; ++sps; break;
				case Op.O_DUP: st.o[spo + 1] = st.o[spo]; ++spo; break;
				case Op.A_DUP: st.a[spa + 1] = st.a[spa]; ++spa; break;
				case Op.V_DUP: st.v[spv + 1] = st.v[spv]; ++spv; break;

				case Op.B_TO_V: st.v[++spv] = st.b[spb--]; break;
				case Op.I_TO_V: st.v[++spv] = st.i[spi--]; break;
				case Op.F_TO_V: st.v[++spv] = st.f[spf--]; break;
				case Op.S_TO_V: st.v[++spv] = st.s[sps--]; break;
				case Op.O_TO_V: st.v[++spv] = st.o[spo--]; break;
				case Op.A_TO_V: st.v[++spv] = st.a[spa--]; break;

				case Op.V_TO_B: st.b[++spb] = ToBool(st.v[spv--]); break;
				case Op.V_TO_I: st.i[++spi] = ToInt(st.v[spv--]); break;
				case Op.V_TO_F: st.f[++spf] = ToFloat(st.v[spv--]); break;
				case Op.V_TO_S: st.s[++sps] = ToStr(st.v[spv--]); break;
				case Op.V_TO_O: st.o[++spo] = ToObject(st.v[spv--]); break;
				case Op.V_TO_A: st.a[++spa] = ToArray(st.v[spv--]); break;

				case Op.O_NEW: {
						int n = code[pc++];
						VMObject obj = new VMObject();
						for (int k = 0; k < n; ++k)
							obj.Set(st.s[sps - n + 1 + k], st.v[spv - n + 1 + k]);
						sps -= n;
						spv -= n;
						st.o[++spo] = obj;
						break;
					}
				case Op.O_GET: {
						string key = st.s[sps--];
						VMObject obj = NotNull(st.o[spo--]);
						st.v[++spv] = obj.Get(key);
						break;
					}
				case Op.O_SET: {
						object value = st.v[spv--];
						string key = st.s[sps--];
						NotNull(st.o[spo--]).Set(key, value);
						break;
					}
				case Op.O_HAS: {
						string key = st.s[sps--];
						st.i[++spi] = NotNull(st.o[spo--]).Has(key) ? 1 : 0;
						break;
					}
				case Op.O_DEL: {
						string key = st.s[sps--];
						NotNull(st.o[spo--]).Remove(key);
						break;
					}
				case Op.O_KEYS: {
						VMObject obj = NotNull(st.o[spo--]);
						VMArray keys = new VMArray();
						for (int k = 0; k < obj.keys.Count; ++k)
							keys.Add(obj.keys[k]);
						st.a[++spa] = keys;
						break;
					}

				case Op.A_NEW: {
						int n = code[pc++];
						VMArray arr = new VMArray();
						for (int k = 0; k < n; ++k)
							arr.Add(st.v[spv - n + 1 + k]);
						spv -= n;
						st.a[++spa] = arr;
						break;
					}
				case Op.A_LEN:
					st.i[++spi] = NotNull(st.a[spa--]).Count;
					break;
				case Op.A_GET: {
						int index = st.i[spi--];
						st.v[++spv] = NotNull(st.a[spa--])[index];
						break;
					}
				case Op.A_SET: {
						object value = st.v[spv--];
						int index = st.i[spi--];
						NotNull(st.a[spa--])[index] = value;
						break;
					}
				case Op.A_PUSH_V: {
						object value = st.v[spv--];
						NotNull(st.a[spa--]).Add(value);
						break;
					}
				case Op.A_POP_V: {
						VMArray arr = NotNull(st.a[spa--]);
						st.v[++spv] = arr[arr.Count - 1];
						arr.RemoveAt(arr.Count - 1);
						break;
					}
				case Op.A_SLICE: {
						int end = st.i[spi--];
						int start = st.i[spi--];
						st.a[spa] = new VMArray(NotNull(st.a[spa]).GetRange(start, end - start));
						break;
					}
				case Op.A_REMOVE_AT:
					NotNull(st.a[spa]).RemoveAt(st.i[spi--]);
					break;
				case Op.A_INSERT_AT: {
						object value = st.v[spv--];
						int index = st.i[spi--];
						NotNull(st.a[spa]).Insert(index, value);
						break;
					}

				case Op.V_TO_JSON:
					st.s[++sps] = VMJson.Write(st.v[spv--]);
					break;
				case Op.S_PARSE_JSON:
					st.v[++spv] = VMJson.Parse(st.s[sps--]);
					break;

				default:
					throw new Exception("VM: can't execute " + op.ToString() + " at " + (pc - 1) + ".");
				}
			}
		}

		static VMObject NotNull(VMObject obj) {
			if (obj == null)
				throw new Exception("VM: the object is null.");
			return obj;
		}

		static VMArray NotNull(VMArray arr) {
			if (arr == null)
				throw new Exception("VM: the array is null.");
			return arr;
		}

		static Exception CantConvert(object value, string type) {
			return new Exception("VM: can't convert " + VMJson.Write(value) + " to " + type + ".");
		}

		/// <summary>
		/// Numbers are true when not zero, strings only when "true".
		/// </summary>
		public static bool ToBool(object value) {
			if (value == null)
				return false;
			if (value is bool)
				return (bool)value;
			if (value is int)
				return (int)value != 0;
			if (value is float)
				return (float)value != 0f;
			if (value is string)
				return (string)value == "true";
			throw CantConvert(value, "bool");
		}

		public static int ToInt(object value) {
			if (value == null)
				return 0;
			if (value is int)
				return (int)value;
			if (value is float)
				return (int)(float)value;
			if (value is bool)
				return (bool)value ? 1 : 0;
			if (value is string) {
				int i;
				if (int.TryParse((string)value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
					return i;
				return (int)ToFloat(value);
			}
			throw CantConvert(value, "int");
		}

		public static float ToFloat(object value) {
			if (value == null)
				return 0f;
			if (value is float)
				return (float)value;
			if (value is int)
				return (int)value;
			if (value is bool)
				return (bool)value ? 1f : 0f;
			if (value is string) {
				float f;
				if (float.TryParse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
					return f;
			}
			throw CantConvert(value, "float");
		}

		public static string ToStr(object value) {
			if (value == null)
				return "";
			if (value is string)
				return (string)value;
			if (value is bool)
				return (bool)value ? "true" : "false";
			if (value is int)
				return ((int)value).ToString(CultureInfo.InvariantCulture);
			if (value is float)
				return ((float)value).ToString("R", CultureInfo.InvariantCulture);
			throw CantConvert(value, "string");
		}

		public static VMObject ToObject(object value) {
			if (value == null || value is VMObject)
				return (VMObject)value;
			throw CantConvert(value, "object");
		}

		public static VMArray ToArray(object value) {
			if (value == null || value is VMArray)
				return (VMArray)value;
			throw CantConvert(value, "array");
		}
	}
}
