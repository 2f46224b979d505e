/*
 * Holds the names a parser declares: each Scope maps names to Symbols that are constants,
 * functions or typed local slots. It also keeps nested functions, their scopes and their bodies in
 * three lists aligned by index.
 */
using System;
using System.Collections.Generic;

namespace TorsaLia {
	public class Symbol {
		public string name;
		public bool isConst;

		// Function
		public Function func;

		// Data
		public ValueType type;
		public int index;

		// Const
		public AstNode ast;
	}

	public class Scope {
		public Dictionary<string, Symbol> symbols = new Dictionary<string, Symbol>();
		public int[] localCounts = new int[7];
		public List<Function> functions = new List<Function>();
		public List<Scope> functionScopes = new List<Scope>();
		public List<AstNode> functionAsts = new List<AstNode>();

		/// <summary>
		/// Locals are numbered per type from 0 through localCounts[type - 1], so two ints and a
		/// float get int slots 0 and 1 and float slot 0; constants get index -1.
		/// </summary>
		public Symbol NewSymbol(ValueType type, string name, AstNode constAst = null) {
			if (this.symbols.ContainsKey(name)) {
				throw new Exception(string.Format("A variable named '{0}' already exists in this scope.", name));
			}

			Symbol symbol = new Symbol {
				name = name,
				type = type,
				isConst = constAst != null,
				index = constAst == null ? this.localCounts[(int)type - 1]++ : -1,
				ast = constAst,
			};

			this.symbols.Add(name, symbol);
			return symbol;
		}

		public Symbol NewFunction(Function func, Scope scope, AstNode ast) {
			functions.Add(func);
			functionScopes.Add(scope);
			functionAsts.Add(ast);
			Symbol symbol = new Symbol {
				name = func.name,
				index = -1,
				func = func,
			};
			this.symbols.Add(symbol.name, symbol);
			return symbol;
		}
	}

}
