/*
 * Turns a parsed expression tree into bytecode in two passes. Optimize walks the tree with a
 * scratch VM. It pushes constant operands onto the VM's typed stacks, runs single ops on them, and
 * rewrites each folded node in place into a constant leaf; it also resolves member access and
 * prunes branches whose condition is constant. Compiler then walks the rewritten tree and emits
 * postfix bytecode, with one-byte branch sizes and per-function pools of deduplicated constants.
 * FromSource runs both passes over each nested function that has a body, and folding must come
 * first because compiling reads the rewritten nodes.
 */
using System;
using System.Collections.Generic;

namespace TorsaLia {
	/// <summary>
	/// A node is a constant leaf when op is NOP, and its value sits in whichever of b, i, f or s
	/// matches resultType. Other nodes keep their operands in sub, where a ternary stores its
	/// condition last, at index 2.
	/// </summary>
	public class AstNode {
		public ValueType resultType;
		public Op op;
		public bool b;
		public int i;
		public float f;
		public string s;
		public AstNode[] sub;
		public AstNode lhs { get { return sub[0]; } }
		public AstNode rhs { get { return sub[1]; } }
		public AstNode cond { get { return sub[2]; } }

		public bool IsReference() {
			return op == Op.AST_SYMBOL || op == Op.AST_ELEMENT;
		}

		/// <summary>
		/// Shallow copy: the child nodes in sub are shared with that node, so a later in-place
		/// rewrite of a child shows through both.
		/// </summary>
		public void Copy(AstNode that) {
			this.resultType = that.resultType;
			this.op = that.op;
			this.b = that.b;
			this.i = that.i;
			this.f = that.f;
			this.s = that.s;
			this.sub = that.sub;
		}

		/// <summary>
		/// Turns the node into an empty Void constant, for which Eval pushes nothing and EmitCode
		/// emits nothing.
		/// </summary>
		public void Clear() {
			this.resultType = ValueType.Void;
			this.op = Op.NOP;
			this.s = null;
			this.sub = null;
		}

		public static AstNode Bool(bool value) {
			return new AstNode { resultType = ValueType.Bool, b = value };
		}

		public static AstNode Int(int value) {
			return new AstNode { resultType = ValueType.Int, i = value };
		}

		public static AstNode Float(float value) {
			return new AstNode { resultType = ValueType.Float, f = value };
		}

		public static AstNode String(string value) {
			return new AstNode { resultType = ValueType.String, s = value };
		}

		public static AstNode Simple(Op op) {
			return new AstNode { resultType = ValueType.Void, op = op, sub = null };
		}

		public static AstNode Unary(ValueType resultType, Op op, AstNode arg) {
			return new AstNode {
				resultType = resultType,
				op = op,
				sub = new AstNode[] { arg },
			};
		}

		public static AstNode Binary(ValueType resultType, Op op, AstNode lhs, AstNode rhs) {
			return new AstNode {
				resultType = resultType,
				op = op,
				sub = new AstNode[] { lhs, rhs } 
			};
		}

		public static AstNode Ternary(ValueType resultType, Op op, AstNode cond, AstNode lhs, AstNode rhs) {
			return new AstNode {
				resultType = resultType,
				op = op,
				sub = new AstNode[] { lhs, rhs, cond }
			};
		}

		public static AstNode SymbolRef(ValueType resultType, string name) {
			return new AstNode { op = Op.AST_SYMBOL, resultType = resultType, s = name };
		}

		public void ExpectResult(ValueType expected) {
			if (expected != this.resultType) {
				throw new Exception(string.Format("TypeError: expected {0}, not {1}", expected.ToString(), this.resultType.ToString()));
			}
		}

		/// <summary>
		/// Folds the tree in place; the fresh VM holds only the intermediate values of this one
		/// fold.
		/// </summary>
		public void Optimize(Scope scope) {
			VM vm = new VM(null);
			if (this.Eval(vm, scope, foldChildren: true))
				this.PopFold(vm);
		}

		/// <summary>
		/// Returns true only when this node's value has been pushed onto the vm stack for its type
		/// (nothing for Void), so the caller must then PopFold the node or pop the value. False
		/// means nothing was left pushed and any foldable children have already been rewritten.
		/// </summary>
		bool Eval(VM vm, Scope scope, bool foldChildren) {

			if (this.op == Op.NOP) {
				switch (this.resultType) {
				case ValueType.Void:
					break;
				case ValueType.Bool:
					vm.stack.b[++vm.spb] = this.b;
					break;
				case ValueType.Int:
					vm.stack.i[++vm.spi] = this.i;
					break;
				case ValueType.Float:
					vm.stack.f[++vm.spf] = this.f;
					break;
				case ValueType.String:
					vm.stack.s[++vm.sps] = this.s;
					break;
				case ValueType.Var:
					vm.stack.v[++vm.spv] = null;
					break;
				}
				return true;
			}

			if (this.op == Op.IF) {
				if (this.cond.Eval(vm, scope, foldChildren))
					this.cond.PopFold(vm);

				// Once the condition folds to a constant, this node replaces itself with the taken
				// branch, or with an empty Void constant when the condition is false and there is
				// no else, and is evaluated again; if (true) x else y becomes x.
				if (this.cond.op == Op.NOP) {
					if (this.cond.resultType != ValueType.Bool) {
						throw new Exception("can't branch on non boolean value");
					} else if (this.cond.b) {
						this.Copy(this.lhs);
					} else if (this.rhs != null) {
						this.Copy(this.rhs);
					} else {
						this.Clear();
					}
					return Eval(vm, scope, foldChildren);
				}
			}

			// These nodes never fold themselves. Each child is folded on its own, and its pushed
			// value is turned into a constant right away, so nothing stays on the stack.
			if (this.op == Op.AST_BLOCK ||
					this.op == Op.AST_FOR ||
					this.op == Op.IF ||
					this.op == Op.CALL ||
					this.op == Op.O_NEW ||
					this.op == Op.A_NEW ||
					this.op == Op.AST_ELEMENT) {
				for (int i = 0; i < this.sub.Length; ++i) {
					if (this.sub[i] != null && this.sub[i].Eval(vm, scope, foldChildren))
						this.sub[i].PopFold(vm);
				}

				return false;
			}

			// The dictionary indexer throws KeyNotFoundException for a name not in scope. A const
			// symbol evaluates its stored expression, so the caller's PopFold makes this node that
			// constant; a function symbol only takes its function's result type.
			if (this.op == Op.AST_SYMBOL) {
				Symbol symbol = scope.symbols[this.s];
				if (symbol.isConst)
					return symbol.ast.Eval(vm, scope, foldChildren);
				else if (symbol.func != null)
					this.resultType = symbol.func.resultType;

				return false;
			}

			// Member access is resolved by the left operand's type: on an object it becomes a Var
			// element lookup keyed by rhs, and on an array only the name "length" is rewritten to
			// an int A_LEN. Other names and types stay unresolved.
			if (this.op == Op.AST_MEMBER) {
				if (this.lhs.Eval(vm, scope, foldChildren))
					this.lhs.PopFold(vm);

				if (this.lhs.resultType == ValueType.Object) {
					this.op = Op.AST_ELEMENT;
					this.resultType = ValueType.Var;
					return false;
				} else if (this.lhs.resultType == ValueType.Array) {
					if (this.rhs.s == "length") {

						this.op = Op.A_LEN;
						this.resultType = ValueType.Int;
						this.sub = new AstNode[] { this.lhs };
					}
					return false;
				} else if (this.lhs.resultType == ValueType.String && this.rhs.s == "length") {
					// NOTE: Optimization
					this.op = Op.S_LEN;
					this.resultType = ValueType.Int;
					this.sub = new AstNode[] { this.lhs };
				} else {
					return false;
				}
			}

			if (this.op == Op.AST_AS) {
				if (!this.lhs.Eval(vm, scope, foldChildren))
					return false;

				// NOTE: At this point we've evaluated this.lhs.
				// 			 So now we have to either convert it or pop it.

				byte[] test = new byte[] { (byte)Op.RETURN, (byte)Op.RETURN };
				// code counts the slots used: Int as Float fills both, Int as Var fills only the
				// first, and Var as Var fills none, so the pushed value passes through unchanged.
				int code = 0;
				if (this.lhs.resultType != ValueType.Var) {
					test[code++] = (byte)Op.B_TO_V.Op4Type(this.lhs.resultType);
				}
				if (this.resultType != ValueType.Var) {
					// The conversion pair runs against the value Eval just pushed for lhs; each
					// slot left at Op.RETURN is executed after any conversion written into the
					// earlier slot.
					test[code++] = (byte)Op.V_TO_B.Op4Type(this.resultType);
				}

				vm.Execute(test, null, null);
				return true;
			}

			// Ops numbered above AST_SYMBOL are AST-only forms the folding VM cannot execute, so
			// they are never folded.
			if ((int)this.op > (int)Op.AST_SYMBOL)
				return false;

			// Assignments never fold. Because the target is folded first, assigning to a const
			// fails: a const symbol folds into a NOP constant, which IsReference rejects.
			if (this.op == Op.V_STORE) {

				if (foldChildren) {
					if (this.lhs.Eval(vm, scope, foldChildren: true))
						this.lhs.PopFold(vm);
					if (this.rhs.Eval(vm, scope, foldChildren: true))
						this.rhs.PopFold(vm);
				}

				if (!this.lhs.IsReference())
					throw new Exception("Bad LHS type for assignment operation.");

				return false;
			}

			// Generic path for ops the VM can run on its stacks, which needs every operand to
			// fold. If the left one doesn't, the right one is still folded on its own to shrink
			// the tree.
			if (!this.lhs.Eval(vm, scope, foldChildren)) {
				if (foldChildren && this.sub.Length > 1 && this.rhs != null && this.rhs.Eval(vm, scope, foldChildren: true)) {
					this.rhs.PopFold(vm);
				}
				return false;
			}

			// The left value is already pushed, so when the right one doesn't fold, that value
			// must come off again, here by turning the left operand into a constant. The
			// sub.Length test lets one-operand nodes skip rhs.
			if (this.sub.Length > 1 && this.rhs != null && !this.rhs.Eval(vm, scope, foldChildren)) {
				if (foldChildren)
					this.lhs.PopFold(vm);
				else
					vm.StackPop(this.lhs.resultType);
				return false;
			}

			// A return is never folded away; only its operand is made constant.
			if (this.op == Op.RETURN) {
				if (foldChildren)
					this.lhs.PopFold(vm);
				else
					vm.StackPop(this.lhs.resultType);
				return false;
			}

			// The operands are on the stacks in order, so running the single op leaves only its
			// result. For example, a binary op over Int constants 2 and 3 leaves one int, which
			// PopFold then stores in this node.
			byte[] opcodes = { (byte)this.op };
			vm.Execute(opcodes, null, null);
			return true;
		}

		/// <summary>
		/// Turns a node whose value sits on the fold stack into a constant NOP node; a node that
		/// already is a constant, or whose var, object or array value has no constant form, just
		/// drops its pushed copy.
		/// </summary>
		void PopFold(VM vm) {
			if (this.op == Op.NOP || this.resultType >= ValueType.Object) {
				vm.StackPop(this.resultType);
			} else {
				// Dropping sub makes this node a leaf, so EmitCode takes its constant path.
				sub = null;
				this.op = Op.NOP;
				switch (this.resultType) {
				case ValueType.Bool:
					this.b = vm.stack.b[vm.spb--];
					break;
				case ValueType.Int:
					this.i = vm.stack.i[vm.spi--];
					break;
				case ValueType.Float:
					this.f = vm.stack.f[vm.spf--];
					break;
				case ValueType.String:
					this.s = vm.stack.s[vm.sps--];
					break;
				}
			}
		}

	}

	/// <summary>
	/// Emits one function's bytecode into op. The four pools start null and are created on first
	/// use, and each lookup maps a value (a name, for functions) to its pool index.
	/// </summary>
	public class Compiler {
		public List<byte> op = new List<byte>();
		public List<int> iConst;
		public List<float> fConst;
		public List<string> sConst;
		public List<Function> dConst;
		public Dictionary<int, int> iLookup;
		public Dictionary<float, int> fLookup;
		public Dictionary<string, int> sLookup;
		public Dictionary<string, int> dLookup;

		public void AddOp(Op opCode) {
			this.op.Add((byte)opCode);
		}

		/// <summary>
		/// Only the low 8 bits of arg are written, so a one-byte argument ranges from 0 to 255.
		/// </summary>
		public void AddOpArg(Op opCode, int arg) {
			this.op.Add((byte)opCode);
			this.op.Add((byte)arg);
		}

		/// <summary>
		/// Writes arg as two bytes, low byte first: 300 gives 44 then 1.
		/// </summary>
		public void AddOpArg2(Op opCode, int arg) {
			this.op.Add((byte)opCode);
			this.op.Add((byte)(arg));
			this.op.Add((byte)(((short)arg) >> 8));
		}

		/// <summary>
		/// Returns the pool index for value and adds the value only when it is unseen, so pooling
		/// 1000, 70000, 1000 gives 0, 1, 0. FloatConst and StringConst work the same way.
		/// </summary>
		public int IntConst(int value) {
			int index = -1;

			if (this.iConst == null) {
				this.iConst = new List<int>();
				this.iLookup = new Dictionary<int, int>();
			}

			if (!this.iLookup.TryGetValue(value, out index)) {
				index = this.iConst.Count;
				this.iLookup.Add(value, index);
				this.iConst.Add(value);
			}

			return index;
		}

		public int FloatConst(float value) {
			int index = -1;

			if (this.fConst == null) {
				this.fConst = new List<float>();
				this.fLookup = new Dictionary<float, int>();
			}

			if (!this.fLookup.TryGetValue(value, out index)) {
				index = this.fConst.Count;
				this.fLookup.Add(value, index);
				this.fConst.Add(value);
			}

			return index;
		}

		public int StringConst(string value) {
			int index = -1;

			if (this.sConst == null) {
				this.sConst = new List<string>();
				this.sLookup = new Dictionary<string, int>();
			}

			if (!this.sLookup.TryGetValue(value, out index)) {
				index = this.sConst.Count;
				this.sLookup.Add(value, index);
				this.sConst.Add(value);
			}

			return index;
		}

		/// <summary>
		/// Functions are deduplicated by name, so a second function whose name is already pooled
		/// gets the first one's index.
		/// </summary>
		public int FunctionConst(Function func) {
			int index = -1;

			if (this.dConst == null) {
				this.dConst = new List<Function>();
				this.dLookup = new Dictionary<string, int>();
			}

			if (!this.dLookup.TryGetValue(func.name, out index)) {
				index = this.dConst.Count;
				this.dLookup.Add(func.name, index);
				this.dConst.Add(func);
			}

			return index;
		}

		/// <summary>
		/// Pops whatever the node leaves, so a statement leaves the stacks as it found them; Void
		/// nodes push nothing and need no pop.
		/// </summary>
		public void EmitCodePop(Scope scope, AstNode node) {
			EmitCode(scope, node);
			if (node.resultType != ValueType.Void) {
				AddOp(Op.B_POP.Op4Type(node.resultType));
			}
		}

		public void EmitCode(Scope scope, AstNode node) {
			ValueType nodeType = node.resultType;

			switch (node.op) {
			case Op.AST_SYMBOL: {
					Symbol symbol;
					if (!scope.symbols.TryGetValue(node.s, out symbol)) {
						throw new Exception("Unresolved symbol: '" + node.s + "'");
					}

					AddOpArg(Op.B_LOAD.Op4Type(symbol.type), symbol.index);
					return;
				}

			// Every statement but the last is popped, and the last one's value is left as the
			// block's result.
			case Op.AST_BLOCK: {
					for (int i = 0; i < node.sub.Length; ++i) {
						if (i < node.sub.Length - 1)
							EmitCodePop(scope, node.sub[i]);
						else
							EmitCode(scope, node.sub[i]);
					}
					return;
				}

			// Layout is condition, IF with a placeholder byte, then-branch, and optionally ELSE
			// with its own placeholder followed by the else-branch. Each placeholder is patched
			// once its branch has been emitted.
			case Op.IF: {
					if (node.cond.resultType != ValueType.Bool) {
						throw new Exception("'if' on a non bool value");
					}

					EmitCode(scope, node.cond);
					AddOpArg(Op.IF, 0);
					int beforeLhs = this.op.Count;

					EmitCodePop(scope, node.lhs);

					if (node.rhs != null) {
						AddOpArg(Op.ELSE, 0);
					}

					int afterLhs = this.op.Count;

					// The size is the byte count after the IF argument up to the branch's end,
					// ELSE pair included, minus one: a 3-byte branch stores 4 with an else and 2
					// without. A branch that emits nothing and has no else gives -1 and is
					// rejected.
					int lhsSize = (afterLhs - beforeLhs - 1);
					if (lhsSize < 0 || lhsSize > 255)
						throw new Exception("'if' case size out of range.");
					this.op[beforeLhs - 1] = (byte)lhsSize;

					if (node.rhs != null) {
						EmitCodePop(scope, node.rhs);

						int afterRhs = this.op.Count;

						int rhsSize = (afterRhs - afterLhs - 1);
						if (rhsSize < 0 || rhsSize > 255)
							throw new Exception("'else' case size out of range.");
						this.op[afterLhs - 1] = (byte)rhsSize;
					}
					return;
				}

			// sub holds init, condition, step and body at indexes 0 to 3, and only the condition
			// is required. Layout is init, condition, IF, body, step, CONTINUE, where the IF size
			// covers body, step and the CONTINUE pair.
			case Op.AST_FOR: {
					if (node.sub[1] == null || node.sub[1].resultType != ValueType.Bool) {
						throw new Exception("'for' condition is a non bool value");
					}

					if (node.sub[0] != null) {
						EmitCodePop(scope, node.sub[0]);
					}

					int conditionStart = this.op.Count;

					EmitCode(scope, node.sub[1]);
					AddOpArg(Op.IF, 0);
					int beforeBlock = this.op.Count;

					if (node.sub[3] != null) {
						EmitCodePop(scope, node.sub[3]);
					}

					if (node.sub[2] != null) {
						EmitCodePop(scope, node.sub[2]);
					}

					// The CONTINUE argument is the distance from the condition's first byte to the
					// end of this pair: a 3-byte condition, 4-byte body and 3-byte step give
					// 3+2+4+3+2 = 14.
					AddOpArg(Op.CONTINUE, this.op.Count + 2 - conditionStart);

					int afterBlock = this.op.Count;
					int blockSize = (afterBlock - beforeBlock - 1);
					if (blockSize < 0 || blockSize > 255)
						throw new Exception("'for' block size out of range.");
					this.op[beforeBlock - 1] = (byte)blockSize;
					return;
				}

			// The callee must be a function symbol, and sub holds it plus one node per parameter.
			// Each argument is converted to its declared parameter type before the CALL.
			case Op.CALL: {
					Symbol symbol = scope.symbols[node.lhs.s];
					if (symbol.func == null) {
						throw new Exception("TypeError: '" + symbol.name + "' is not a function.");
					}

					ValueType[] args = symbol.func.arguments;
					if (node.sub.Length != args.Length + 1) {
						throw new Exception("ArgumentError: '" + symbol.name + "' called with wrong number of arguments.");
					}

					for (int i = 0; i < args.Length; ++i) {
						EmitCode(scope, node.sub[i + 1]);
						EmitTypeConversion(node.sub[i + 1], args[i]);
					}

					AddOpArg(Op.CALL, FunctionConst(symbol.func));
					node.resultType = symbol.func.resultType;
					return;
				}

			case Op.AST_AS:
				EmitCode(scope, node.lhs);
				EmitTypeConversion(node.lhs, node.resultType);
				return;

			case Op.AST_ELEMENT: {
					EmitElement(scope, node);
					AddOp(node.rhs.resultType == ValueType.String ? Op.O_GET : Op.A_GET);
					return;
				}
			}

			if ((int)node.op >= (int)Op.AST_SYMBOL) {
				throw new Exception("Not yet implemented: " + node.op.ToString());
			} else if (node.op == Op.V_STORE) {
				// An element target pushes container, then key, then the value as Var before the
				// set. A symbol target converts the value to the variable's type and stores it in
				// that type's slot.
				if (node.lhs.op == Op.AST_ELEMENT) {
					EmitElement(scope, node.lhs);
					EmitCode(scope, node.rhs);
					EmitTypeConversion(node.rhs, ValueType.Var);
					AddOp(node.lhs.rhs.resultType == ValueType.String ? Op.O_SET : Op.A_SET);
				} else {
					EmitCode(scope, node.rhs);
					Symbol symbol;
					if (!scope.symbols.TryGetValue(node.lhs.s, out symbol)) {
						throw new Exception("Unresolved symbol: '" + node.lhs.s + "'");
					}
					EmitTypeConversion(node.rhs, symbol.type);
					AddOpArg(Op.B_STORE.Op4Type(symbol.type), symbol.index);
				}
				return;
			} else if (node.op == Op.O_NEW) {
				if (node.sub == null) {
					AddOpArg(Op.O_NEW, 0);
				} else {
					// sub alternates key and value nodes, so two pairs give four entries. Each
					// pair pushes a key string and a Var value, and O_NEW gets the pair count, 2.
					for (int i = 0; i < node.sub.Length; i += 2) {
						AddOpArg(Op.S_CONST, StringConst(node.sub[i].s));
						EmitCode(scope, node.sub[i + 1]);
						EmitTypeConversion(node.sub[i + 1], ValueType.Var);
					}
					AddOpArg(Op.O_NEW, node.sub.Length / 2);
				}
				return;
			} else if (node.op == Op.A_NEW) {
				if (node.sub == null) {
					AddOpArg(Op.A_NEW, 0);
				} else {
					for (int i = 0; i < node.sub.Length; ++i) {
						EmitCode(scope, node.sub[i]);
						EmitTypeConversion(node.sub[i], ValueType.Var);
					}
					AddOpArg(Op.A_NEW, node.sub.Length);
				}
				return;
			} else if (node.op != Op.NOP) {
				EmitCode(scope, node.lhs);
				if (node.sub.Length == 2 && node.rhs != null) {
					EmitCode(scope, node.rhs);
				}
				AddOp(node.op);
				return;
			}

			// Op.NOP is handled the same as using an inline constant.
			switch (nodeType) {

			case ValueType.Bool:
				this.AddOp(node.b ? Op.B_TRUE : Op.B_FALSE);
				break;

			// Ints from 0 to 254 go inline as one byte, while 255, negatives and larger values go
			// to the pool.
			case ValueType.Int:
				if (node.i >= 0 && node.i < 255) {
					this.AddOpArg(Op.I_U8, node.i);
				} else {
					this.AddOpArg(Op.I_CONST, IntConst(node.i));
				}
				break;

			case ValueType.Float:
				this.AddOpArg(Op.F_CONST, FloatConst(node.f));
				break;

			case ValueType.String:
				this.AddOpArg(Op.S_CONST, StringConst(node.s));
				break;

			case ValueType.Var:
				this.AddOp(Op.V_NULL);
				break;

			case ValueType.Object:
			case ValueType.Array:
				break;

			}
		}

		/// <summary>
		/// Every conversion passes through Var, so Int to Float emits a to-Var op for Int and then
		/// a from-Var op for Float. Objects and arrays convert only to or from Var.
		/// </summary>
		void EmitTypeConversion(AstNode source, ValueType targetType) {
			ValueType sourceType = source.resultType;
			if (sourceType == targetType)
				return;
			if (sourceType == ValueType.Void) {
				throw new Exception("Can't convert a void expression to type " + targetType.ToString());
			} else if (targetType == ValueType.Void) {
				throw new Exception("Can't convert a non-void expression to void.");
			} else if ((sourceType == ValueType.Object || sourceType == ValueType.Array) && targetType != ValueType.Var ||
							 (targetType == ValueType.Object || targetType == ValueType.Array) && sourceType != ValueType.Var) {
				throw new Exception(string.Format("Can't convert type from {0} to {1}.", sourceType.ToString(), targetType.ToString()));
			} else {
				if (sourceType != ValueType.Var) {
					AddOp(Op.B_TO_V.Op4Type(sourceType));
				}

				if (targetType != ValueType.Var) {
					AddOp(Op.V_TO_B.Op4Type(targetType));
				}
			}
		}

		/// <summary>
		/// Emits the container, then the key. A Var container is cast after the key is pushed; Eval
		/// shows the VM keeps a separate stack per type, and the int or string key does not sit on
		/// the var stack.
		/// </summary>
		void EmitElement(Scope scope, AstNode node) {

			EmitCode(scope, node.lhs);
			EmitCode(scope, node.rhs);

			if (node.lhs.resultType == ValueType.Var) {
				if (node.rhs.resultType == ValueType.String) {
					EmitTypeConversion(node.lhs, ValueType.Object);
				} else if (node.rhs.resultType == ValueType.Int) {
					EmitTypeConversion(node.lhs, ValueType.Array);
				}
			} else if (node.lhs.resultType == ValueType.Object) {
				if (node.rhs.resultType != ValueType.String) {
					throw new Exception("TypeError: An expression of type 'object' can only be indexed with a string.");
				}
			} else if (node.lhs.resultType == ValueType.Array) {
				if (node.rhs.resultType != ValueType.Int) {
					throw new Exception("TypeError: An expression of type 'array' can only be indexed with an int.");
				}
			} else {
				throw new Exception(string.Format("TypeError: Cannot index an expression of type {0} with an expression of type {1}", node.lhs.resultType.ToString(), node.rhs.resultType.ToString()));
			}
		}

		/// <summary>
		/// Pools left empty stay null in func: consts is created only if some value pool is
		/// nonempty, and functions only if a call was emitted.
		/// </summary>
		void FillFunction(Function func) {
			func.op = op.ToArray();
			if ((this.iConst != null && this.iConst.Count > 0) ||
					(this.fConst != null && this.fConst.Count > 0) ||
					(this.sConst != null && this.sConst.Count > 0)) {
				func.consts = new ValueSet();
				if (this.iConst != null && this.iConst.Count > 0) {
					func.consts.i = iConst.ToArray();
				}
				if (this.fConst != null && this.fConst.Count > 0) {
					func.consts.f = fConst.ToArray();
				}
				if (this.sConst != null && this.sConst.Count > 0) {
					func.consts.s = sConst.ToArray();
				}
			}
			if (this.dConst != null && this.dConst.Count > 0) {
				func.functions = dConst.ToArray();
			}
		}

		/// <summary>
		/// Nested function bodies are folded before their enclosing body, each with its own scope.
		/// </summary>
		public static void OptimizeFunction(Function func, Scope scope, AstNode body) {
			if (scope.functions != null) {
				for (int i = 0; i < scope.functions.Count; ++i) {
					if (scope.functionAsts[i] != null) {
						OptimizeFunction(scope.functions[i], scope.functionScopes[i], scope.functionAsts[i]);
					}
				}
			}

			body.Optimize(scope);
		}

		/// <summary>
		/// Each function gets a fresh Compiler, so its bytecode and pools are its own; nested
		/// functions are compiled first.
		/// </summary>
		public static void CompileFunction(Function func, Scope scope, AstNode body) {
			if (scope.functions != null) {

				for (int i = 0; i < scope.functions.Count; ++i) {
					if (scope.functionAsts[i] != null) {
						CompileFunction(scope.functions[i], scope.functionScopes[i], scope.functionAsts[i]);
					}
				}
			}

			var compiler = new Compiler();
			compiler.EmitCode(scope, body);
			compiler.FillFunction(func);
			func.localCounts = scope.localCounts;
		}

		/// <summary>
		/// Optimizing must precede compiling, because folding resolves member access, sets function
		/// symbols' result types and rewrites the nodes that EmitCode then reads.
		/// </summary>
		public static Function FromSource(string src) {
			var parser = new Parser();
			parser.TokenizeSource(src);
			AstNode body = parser.ParseStatementList();

			Scope scope = parser.scope;

			Function rootFunction = new Function {
				name = "__module",
				resultType = ValueType.Void,
				arguments = new ValueType[0],
				localCounts = scope.localCounts,
			};

			Compiler.OptimizeFunction(rootFunction, scope, body);
			Compiler.CompileFunction(rootFunction, scope, body);

			return rootFunction;
		}

	}

}
