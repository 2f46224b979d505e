/*
 * Turns TorsaLia source text into a typed AST, checking types as each node is built.
 * TokenizeSource must run first: it fills the token list and always ends it with one End token,
 * which every later lookahead relies on. ParseStatementList then walks the tokens by recursive
 * descent, from statements down through the operator levels to primaries, inserting AST_AS nodes
 * where a value changes type and turning built-in calls into their opcodes. Declarations go into
 * the current Scope. A function definition swaps in a child Scope and sets function while its body
 * is parsed, then hands the body to the outer scope. Every error is an Exception that carries the
 * line and column.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace TorsaLia {
	/// <summary>
	/// The TorsaLia parser: turns source text into the typed AST and scopes the Compiler compiles.
	/// </summary>
	public class Parser {
		/// <summary>
		/// End marks the last token, added once the source runs out.
		/// </summary>
		enum TokenKind {
			Ident,
			Int,
			Float,
			String,
			Punct,
			End,
		}

		/// <summary>
		/// Line and column are 1-based, and the column counts characters from the start of the
		/// token's line.
		/// </summary>
		class Token {
			public TokenKind kind;
			public string text;
			public int line;
			public int column;
		}

		/// <summary>
		/// A built-in function that maps straight onto one opcode with operands of exact types.
		/// </summary>
		class Builtin {
			public Op op;
			public ValueType result;
			public ValueType[] args;

			public Builtin(Op op, ValueType result, params ValueType[] args) {
				this.op = op;
				this.result = result;
				this.args = args;
			}
		}

		/// <summary>
		/// Consulted only when no scope symbol has the name, so a declared name hides a built-in.
		/// Each entry takes one or two arguments, which ParseCall turns into a unary or binary
		/// node.
		/// </summary>
		static readonly Dictionary<string, Builtin> builtins = new Dictionary<string, Builtin> {
			{ "lower", new Builtin(Op.S_TOLOWER, ValueType.String, ValueType.String) },
			{ "upper", new Builtin(Op.S_TOUPPER, ValueType.String, ValueType.String) },
			{ "startsWith", new Builtin(Op.S_STARTSWITH, ValueType.Bool, ValueType.String, ValueType.String) },
			{ "endsWith", new Builtin(Op.S_ENDSWITH, ValueType.Bool, ValueType.String, ValueType.String) },
			{ "substr", new Builtin(Op.S_SUB, ValueType.String, ValueType.String, ValueType.Int) },
			{ "has", new Builtin(Op.O_HAS, ValueType.Int, ValueType.Object, ValueType.String) },
			{ "remove", new Builtin(Op.O_DEL, ValueType.Void, ValueType.Object, ValueType.String) },
			{ "keys", new Builtin(Op.O_KEYS, ValueType.Array, ValueType.Object) },
			{ "push", new Builtin(Op.A_PUSH_V, ValueType.Void, ValueType.Array, ValueType.Var) },
			{ "pop", new Builtin(Op.A_POP_V, ValueType.Var, ValueType.Array) },
			{ "removeAt", new Builtin(Op.A_REMOVE_AT, ValueType.Array, ValueType.Array, ValueType.Int) },
			{ "toJson", new Builtin(Op.V_TO_JSON, ValueType.String, ValueType.Var) },
			{ "parseJson", new Builtin(Op.S_PARSE_JSON, ValueType.Var, ValueType.String) },
		};

		/// <summary>
		/// ExpectName rejects these as names, and ParsePrimary will not read them as symbols.
		/// </summary>
		static readonly string[] keywords = {
			"bool", "int", "float", "string", "object", "array", "var", "void", "const", "if", "else",
			"for", "while", "return", "true", "false", "null", "as", "break", "continue",
		};

		// Binary operators from the lowest precedence to the highest.
		static readonly string[][] levels = {
			new string[] { "||" },
			new string[] { "^" },
			new string[] { "&&" },
			new string[] { "==", "!=" },
			new string[] { "<", ">", "<=", ">=" },
			new string[] { "+", "-" },
			new string[] { "*", "/" },
		};

		/// <summary>
		/// Each two-character operator comes before its one-character prefix because the tokenizer
		/// takes the first match, so "&lt;=" becomes one token instead of "&lt;" followed by "=".
		/// </summary>
		static readonly string[] puncts = {
			"==", "!=", "<=", ">=", "&&", "||",
			"+", "-", "*", "/", "<", ">", "=", "!", "^", "(", ")", "{", "}", "[", "]", ",", ";", ".", ":",
		};

		/// <summary>
		/// The module scope once ParseStatementList returns; while a function body is parsed, the
		/// scope of that function.
		/// </summary>
		public Scope scope = new Scope();

		// The function whose body is being parsed; null for module code.
		Function function;
		/// <summary>
		/// pos never moves past the End token at the list's end.
		/// </summary>
		List<Token> tokens = new List<Token>();
		int pos;

		// ============================================================
		//  Tokens
		// ============================================================

		public void TokenizeSource(string src) {
			// Clearing the list and pos lets one Parser tokenize new source; scope is left as it
			// is.
			this.tokens.Clear();
			this.pos = 0;
			int i = 0;
			int line = 1;
			// lineStart is the index of the first character of the current line, so the column is
			// i - lineStart + 1.
			int lineStart = 0;
			while (true) {
				// Skips whitespace and comments, keeping line and lineStart current, until the
				// next token starts or the source ends.
				while (i < src.Length) {
					char c = src[i];
					if (c == '\n') {
						++i;
						++line;
						lineStart = i;
					} else if (char.IsWhiteSpace(c)) {
						++i;
					} else if (c == '/' && i + 1 < src.Length && src[i + 1] == '/') {
						// Stops at the newline without consuming it, so the newline branch above
						// still counts the line.
						while (i < src.Length && src[i] != '\n')
							++i;
					} else if (c == '/' && i + 1 < src.Length && src[i + 1] == '*') {
						int end = src.IndexOf("*/", i + 2, StringComparison.Ordinal);
						if (end < 0)
							throw Error(line, i - lineStart + 1, "SyntaxError: unterminated comment");
						for (; i < end + 2; ++i) {
							if (src[i] == '\n') {
								++line;
								lineStart = i + 1;
							}
						}
					} else {
						break;
					}
				}

				// The position is taken after skipping, so it points at the token's first
				// character.
				Token token = new Token { line = line, column = i - lineStart + 1 };
				this.tokens.Add(token);
				// At the end of the source, an End token with empty text closes the list, so Peek
				// and Next never index past it.
				if (i >= src.Length) {
					token.kind = TokenKind.End;
					token.text = "";
					return;
				}

				char ch = src[i];
				int start = i;
				// Keywords are read as identifiers here as well; later code tells them apart by
				// their text.
				if (char.IsLetter(ch) || ch == '_') {
					while (i < src.Length && (char.IsLetterOrDigit(src[i]) || src[i] == '_'))
						++i;
					token.kind = TokenKind.Ident;
					token.text = src.Substring(start, i - start);
				} else if (char.IsDigit(ch)) {
					token.kind = TokenKind.Int;
					while (i < src.Length && char.IsDigit(src[i]))
						++i;
					if (i + 1 < src.Length && src[i] == '.' && char.IsDigit(src[i + 1])) {
						token.kind = TokenKind.Float;
						++i;
						while (i < src.Length && char.IsDigit(src[i]))
							++i;
					}
					token.text = src.Substring(start, i - start);
				} else if (ch == '"') {
					token.kind = TokenKind.String;
					token.text = ReadString(src, ref i, token);
				} else {
					// The first entry in puncts that matches at i wins. If none matches, text
					// stays null and the character is rejected.
					token.kind = TokenKind.Punct;
					for (int k = 0; k < puncts.Length; ++k) {
						if (string.CompareOrdinal(src, i, puncts[k], 0, puncts[k].Length) == 0) {
							token.text = puncts[k];
							break;
						}
					}
					if (token.text == null)
						throw Error(token, "SyntaxError: unexpected character '" + ch + "'");
					i += token.text.Length;
				}
			}
		}

		/// <summary>
		/// Starts with i on the opening quote and returns with i just past the closing quote. A
		/// string may not span a newline. Only the escapes \" \\ \n \r \t are known. A backslash at
		/// the end of the source reads as a space, which is reported as an unknown escape.
		/// </summary>
		string ReadString(string src, ref int i, Token token) {
			StringBuilder sb = new StringBuilder();
			++i;
			while (true) {
				if (i >= src.Length || src[i] == '\n')
					throw Error(token, "SyntaxError: unterminated string");
				char c = src[i++];
				if (c == '"')
					return sb.ToString();
				if (c != '\\') {
					sb.Append(c);
					continue;
				}
				char e = i < src.Length ? src[i++] : ' ';
				switch (e) {
				case '"': sb.Append('"'); break;
				case '\\': sb.Append('\\'); break;
				case 'n': sb.Append('\n'); break;
				case 'r': sb.Append('\r'); break;
				case 't': sb.Append('\t'); break;
				default: throw Error(token, "SyntaxError: unknown escape '\\" + e + "' in string");
				}
			}
		}

		Token Peek() {
			return this.tokens[this.pos];
		}

		/// <summary>
		/// Clamps to the last token, so looking past the end yields End.
		/// </summary>
		Token PeekAt(int ahead) {
			return this.tokens[Math.Min(this.pos + ahead, this.tokens.Count - 1)];
		}

		/// <summary>
		/// Never advances past End, so repeated calls at the end keep returning End.
		/// </summary>
		Token Next() {
			Token token = this.tokens[this.pos];
			if (token.kind != TokenKind.End)
				++this.pos;
			return token;
		}

		static bool IsPunct(Token token, string text) {
			return token.kind == TokenKind.Punct && token.text == text;
		}

		static bool IsWord(Token token, string text) {
			return token.kind == TokenKind.Ident && token.text == text;
		}

		bool Accept(string punct) {
			if (!IsPunct(Peek(), punct))
				return false;
			Next();
			return true;
		}

		Token Expect(string punct) {
			if (!IsPunct(Peek(), punct))
				throw Unexpected("'" + punct + "'");
			return Next();
		}

		/// <summary>
		/// Keywords are rejected, so names like int, if or true can't be declared. Built-in names
		/// are allowed and then hide the built-in.
		/// </summary>
		Token ExpectName() {
			Token token = Peek();
			if (token.kind != TokenKind.Ident || Array.IndexOf(keywords, token.text) >= 0)
				throw Unexpected("a name");
			return Next();
		}

		/// <summary>
		/// A statement ends with ';', which may be left out at the end of the source.
		/// </summary>
		void EndStatement() {
			// For example "x = 1" with nothing after it needs no ';', but "x = 1 y = 2" fails at
			// "y".
			if (Peek().kind != TokenKind.End)
				Expect(";");
		}

		/// <summary>
		/// "void" is not a type here. ParseStatement allows it only as a function's result, and
		/// IsType then leaves type as Void.
		/// </summary>
		static bool IsType(Token token, out ValueType type) {
			type = ValueType.Void;
			if (token.kind != TokenKind.Ident)
				return false;
			switch (token.text) {
			case "bool": type = ValueType.Bool; return true;
			case "int": type = ValueType.Int; return true;
			case "float": type = ValueType.Float; return true;
			case "string": type = ValueType.String; return true;
			case "object": type = ValueType.Object; return true;
			case "array": type = ValueType.Array; return true;
			case "var": type = ValueType.Var; return true;
			}
			return false;
		}

		ValueType ExpectType() {
			ValueType type;
			if (!IsType(Peek(), out type))
				throw Unexpected("a type");
			Next();
			return type;
		}

		// ============================================================
		//  Errors
		// ============================================================

		static Exception Error(int line, int column, string message) {
			return new Exception(message + " at line " + line + ", column " + column + ".");
		}

		static Exception Error(Token token, string message) {
			return Error(token.line, token.column, message);
		}

		/// <summary>
		/// The error is reported at the current token, naming it, or "end of input" when it is End.
		/// </summary>
		Exception Unexpected(string expected) {
			Token token = Peek();
			string found = token.kind == TokenKind.End ? "end of input" : "'" + token.text + "'";
			return Error(token, "SyntaxError: expected " + expected + " but found " + found);
		}

		/// <summary>
		/// The lowercased enum name, e.g. Int gives "int", matching the source keywords in
		/// messages.
		/// </summary>
		static string Name(ValueType type) {
			return type.ToString().ToLowerInvariant();
		}

		// ============================================================
		//  Statements
		// ============================================================

		/// <summary>
		/// Parses the whole source as the module body.
		/// </summary>
		public AstNode ParseStatementList() {
			List<AstNode> list = new List<AstNode>();
			while (Peek().kind != TokenKind.End)
				list.Add(ParseStatement());
			return Block(list);
		}

		/// <summary>
		/// The block takes the type of its last statement, so a block ending in an expression
		/// yields that value. An empty block is void.
		/// </summary>
		static AstNode Block(List<AstNode> list) {
			return new AstNode {
				op = Op.AST_BLOCK,
				resultType = list.Count > 0 ? list[list.Count - 1].resultType : ValueType.Void,
				sub = list.ToArray(),
			};
		}

		/// <summary>
		/// A statement that emits nothing.
		/// </summary>
		static AstNode Nothing() {
			return new AstNode { resultType = ValueType.Void };
		}

		/// <summary>
		/// Recurses into blocks, so an empty block or one made only of nothing-nodes counts as
		/// nothing. A NOP node with a non-void result, such as null, does not.
		/// </summary>
		static bool IsNothing(AstNode node) {
			if (node.op == Op.NOP)
				return node.resultType == ValueType.Void;
			if (node.op != Op.AST_BLOCK)
				return false;
			for (int k = 0; k < node.sub.Length; ++k) {
				if (!IsNothing(node.sub[k]))
					return false;
			}
			return true;
		}

		AstNode ParseStatement() {
			Token token = Peek();
			// Braces add no scope: declarations inside them go into the current scope, so two
			// sibling blocks can't both declare x. The added Nothing makes the block void.
			if (IsPunct(token, "{")) {
				List<AstNode> list = ParseBlock();
				list.Add(Nothing());
				return Block(list);
			}
			if (IsPunct(token, ";")) {
				Next();
				return Nothing();
			}
			if (token.kind == TokenKind.Ident) {
				switch (token.text) {
				case "if":
					return ParseIf();
				case "for":
					return ParseFor();
				case "while":
					return ParseWhile();
				case "return":
					return ParseReturn();
				case "const":
					return ParseConst();
				case "break":
				case "continue":
					throw Error(token, "SyntaxError: '" + token.text + "' is not supported");
				}
				ValueType type;
				// A function is recognised by three tokens: a type or void, a name, then "(". So
				// "int f(" starts a function and "int x = 1" falls through to ParseSimple.
				if ((IsType(token, out type) || token.text == "void") &&
						PeekAt(1).kind == TokenKind.Ident && IsPunct(PeekAt(2), "("))
					return ParseFunction();
			}
			AstNode node = ParseSimple();
			EndStatement();
			return node;
		}

		/// <summary>
		/// The statements between braces.
		/// </summary>
		List<AstNode> ParseBlock() {
			Expect("{");
			List<AstNode> list = new List<AstNode>();
			while (!IsPunct(Peek(), "}")) {
				if (Peek().kind == TokenKind.End)
					throw Unexpected("'}'");
				list.Add(ParseStatement());
			}
			// Consumes the closing '}'.
			Next();
			return list;
		}

		/// <summary>
		/// The body of an if, else or loop: a void block, so a branch folded in its place still
		/// leaves nothing on the stack.
		/// </summary>
		AstNode ParseBody() {
			// A braced statement is already a void block. Anything else is wrapped with a trailing
			// Nothing to give the same shape.
			AstNode node = ParseStatement();
			if (node.op == Op.AST_BLOCK && node.resultType == ValueType.Void)
				return node;
			List<AstNode> list = new List<AstNode>();
			list.Add(node);
			list.Add(Nothing());
			return Block(list);
		}

		/// <summary>
		/// A declaration, an assignment or an expression, without the ';'.
		/// </summary>
		AstNode ParseSimple() {
			ValueType type;
			// A declaration: a type, a name and an optional initial value.
			if (IsType(Peek(), out type)) {
				Next();
				Token name = ExpectName();
				AstNode value = null;
				if (Accept("="))
					value = ParseExpression();
				return Declare(type, name, value);
			}

			AstNode target = ParseExpression();
			if (!IsPunct(Peek(), "="))
				return target;

			Token eq = Next();
			ValueType targetType;
			// Only a non-const variable, an indexed element or an object member (typed var) can be
			// assigned. For example, arr.length is an int member and is rejected. Element and
			// member targets take var, which every non-void source converts to.
			if (target.op == Op.AST_SYMBOL && !this.scope.symbols[target.s].isConst)
				targetType = target.resultType;
			else if (target.op == Op.AST_ELEMENT || (target.op == Op.AST_MEMBER && target.resultType == ValueType.Var))
				targetType = ValueType.Var;
			else
				throw Error(eq, "SyntaxError: can't assign to this expression");

			AstNode source = ParseExpression();
			CheckConvert(source, targetType, eq);
			return AstNode.Binary(ValueType.Void, Op.V_STORE, target, source);
		}

		/// <summary>
		/// The value is checked before the name is added, so "int x = x" reports x unresolved
		/// unless x is already visible. Without a value the symbol is only reserved and no code is
		/// made.
		/// </summary>
		AstNode Declare(ValueType type, Token name, AstNode value) {
			if (value != null)
				CheckConvert(value, type, name);
			if (this.scope.symbols.ContainsKey(name.text))
				throw Error(name, "A variable named '" + name.text + "' already exists in this scope");
			this.scope.NewSymbol(type, name.text);
			if (value == null)
				return Nothing();
			return AstNode.Binary(ValueType.Void, Op.V_STORE, AstNode.SymbolRef(type, name.text), value);
		}

		/// <summary>
		/// The first token is saved so a type error points at the start of the condition.
		/// </summary>
		AstNode ParseCondition() {
			Expect("(");
			Token token = Peek();
			AstNode cond = ParseExpression();
			if (cond.resultType != ValueType.Bool)
				throw Error(token, "TypeError: the condition is " + Name(cond.resultType) + ", not bool");
			Expect(")");
			return cond;
		}

		AstNode ParseIf() {
			Next();
			AstNode cond = ParseCondition();
			AstNode then = ParseBody();
			AstNode otherwise = null;
			if (IsWord(Peek(), "else")) {
				Next();
				otherwise = ParseBody();
				// An empty else is dropped, as if it were never written.
				if (IsNothing(otherwise))
					otherwise = null;
			}
			// The compiler needs code in every branch it jumps over.
			if (IsNothing(then)) {
				if (otherwise == null)
					return cond;
				cond = AstNode.Unary(ValueType.Bool, Op.B_NOT, cond);
				then = otherwise;
				otherwise = null;
			}
			return AstNode.Ternary(ValueType.Void, Op.IF, cond, then, otherwise);
		}

		/// <summary>
		/// The subnodes are init, cond, step, body. init and step may be null, and cond is always
		/// set.
		/// </summary>
		static AstNode Loop(AstNode init, AstNode cond, AstNode step, AstNode body) {
			return new AstNode {
				op = Op.AST_FOR,
				resultType = ValueType.Void,
				sub = new AstNode[] { init, cond, step, body },
			};
		}

		AstNode ParseFor() {
			Next();
			Expect("(");
			// ParseSimple lets the initialiser be a declaration, which goes into the current
			// scope, as braces add none.
			AstNode init = IsPunct(Peek(), ";") ? null : ParseSimple();
			Expect(";");
			// A missing condition makes the loop run as if it were true.
			AstNode cond = AstNode.Bool(true);
			if (!IsPunct(Peek(), ";")) {
				Token token = Peek();
				cond = ParseExpression();
				if (cond.resultType != ValueType.Bool)
					throw Error(token, "TypeError: the condition is " + Name(cond.resultType) + ", not bool");
			}
			Expect(";");
			AstNode step = IsPunct(Peek(), ")") ? null : ParseSimple();
			Expect(")");
			return Loop(init, cond, step, ParseBody());
		}

		AstNode ParseWhile() {
			Next();
			AstNode cond = ParseCondition();
			return Loop(null, cond, null, ParseBody());
		}

		AstNode ParseReturn() {
			Token token = Next();
			AstNode value = null;
			if (!IsPunct(Peek(), ";") && Peek().kind != TokenKind.End)
				value = ParseExpression();
			EndStatement();

			// In module code, return takes any value or none. In a function, a value must be
			// present exactly when the result type is not void.
			if (this.function == null) {
				// Module code may leave any value for its host.
			} else if (this.function.resultType == ValueType.Void) {
				if (value != null)
					throw Error(token, "TypeError: '" + this.function.name + "' is void and returns no value");
			} else if (value == null) {
				throw Error(token, "TypeError: '" + this.function.name + "' must return " + Name(this.function.resultType));
			} else {
				// The value is wrapped in AST_AS when its type differs from the result type, so
				// RETURN gets a value of the declared type.
				value = Convert(value, this.function.resultType, token);
			}
			// RETURN always has one operand, a Nothing when no value is given.
			return AstNode.Unary(ValueType.Void, Op.RETURN, value ?? Nothing());
		}

		/// <summary>
		/// A const is limited to bool, int, float or string. Its value must reduce under Optimize
		/// to a NOP-op node, or it is rejected. The value is kept with the symbol, and the
		/// statement emits no code.
		/// </summary>
		AstNode ParseConst() {
			Next();
			Token typeToken = Peek();
			ValueType type = ExpectType();
			if (type != ValueType.Bool && type != ValueType.Int && type != ValueType.Float && type != ValueType.String)
				throw Error(typeToken, "TypeError: a const is bool, int, float or string, not " + Name(type));
			Token name = ExpectName();
			Expect("=");
			AstNode value = Convert(ParseExpression(), type, name);
			EndStatement();

			value.Optimize(this.scope);
			if (value.op != Op.NOP)
				throw Error(name, "TypeError: const '" + name.text + "' needs a constant value");
			if (this.scope.symbols.ContainsKey(name.text))
				throw Error(name, "A variable named '" + name.text + "' already exists in this scope");
			this.scope.NewSymbol(type, name.text, value);
			return Nothing();
		}

		/// <summary>
		/// Each function gets its own scope: its parameters first, then the functions and consts it
		/// can see, itself included for recursion.
		/// </summary>
		AstNode ParseFunction() {
			// IsType fails on "void" but has already set resultType to Void, which is the result
			// wanted.
			Token typeToken = Next();
			ValueType resultType;
			IsType(typeToken, out resultType);
			Token name = ExpectName();
			// The name must be free in the enclosing scope, not only in the new one.
			if (this.scope.symbols.ContainsKey(name.text))
				throw Error(name, "A variable named '" + name.text + "' already exists in this scope");

			// Parameters go into the child scope before anything else, so they shadow outer names
			// of the same spelling.
			Scope child = new Scope();
			List<ValueType> args = new List<ValueType>();
			Expect("(");
			if (!IsPunct(Peek(), ")")) {
				do {
					ValueType type = ExpectType();
					Token arg = ExpectName();
					if (child.symbols.ContainsKey(arg.text))
						throw Error(arg, "A variable named '" + arg.text + "' already exists in this scope");
					child.NewSymbol(type, arg.text);
					args.Add(type);
				} while (Accept(","));
			}
			Expect(")");

			Function func = new Function {
				name = name.text,
				resultType = resultType,
				arguments = args.ToArray(),
			};
			// Copies only functions and consts from the enclosing scope, so a body can't see the
			// enclosing scope's variables. Functions defined later are not yet there, so a body
			// can call only earlier ones and itself.
			foreach (Symbol symbol in this.scope.symbols.Values) {
				if ((symbol.func != null || symbol.isConst) && !child.symbols.ContainsKey(symbol.name))
					child.symbols.Add(symbol.name, symbol);
			}
			// The self-reference, with index -1, is left out when a parameter has the same name.
			if (!child.symbols.ContainsKey(func.name))
				child.symbols.Add(func.name, new Symbol { name = func.name, index = -1, func = func });

			// The outer scope and function are saved and restored around the body, so a function
			// defined inside another returns to the right context.
			Scope outerScope = this.scope;
			Function outerFunction = this.function;
			this.scope = child;
			this.function = func;
			AstNode body = Block(ParseBlock());
			this.scope = outerScope;
			this.function = outerFunction;

			// The function is registered in the enclosing scope only after its body is parsed. Its
			// definition leaves no code in that scope.
			this.scope.NewFunction(func, child, body);
			return Nothing();
		}

		// ============================================================
		//  Expressions
		// ============================================================

		static bool CanConvert(ValueType from, ValueType to) {
			if (from == to)
				return true;
			if (from == ValueType.Void || to == ValueType.Void)
				return false;
			if (from == ValueType.Object || from == ValueType.Array)
				return to == ValueType.Var;
			if (to == ValueType.Object || to == ValueType.Array)
				return from == ValueType.Var;
			return true;
		}

		static void CheckConvert(AstNode node, ValueType type, Token token) {
			if (!CanConvert(node.resultType, type))
				throw Error(token, "TypeError: can't convert " + Name(node.resultType) + " to " + Name(type));
		}

		/// <summary>
		/// AST_AS is added only when the type changes, so converting an int to int returns the node
		/// unchanged.
		/// </summary>
		static AstNode Convert(AstNode node, ValueType type, Token token) {
			if (node.resultType == type)
				return node;
			CheckConvert(node, type, token);
			return AstNode.Unary(type, Op.AST_AS, node);
		}

		AstNode ParseExpression() {
			return ParseLevel(0);
		}

		/// <summary>
		/// Each level parses the next higher one, then loops, so operators of one level group from
		/// the left: a - b - c is (a - b) - c. "^" sits between "||" and "&amp;&amp;", so a || b ^
		/// c &amp;&amp; d is a || (b ^ (c &amp;&amp; d)).
		/// </summary>
		AstNode ParseLevel(int level) {
			if (level == levels.Length)
				return ParseCast();
			AstNode lhs = ParseLevel(level + 1);
			while (Peek().kind == TokenKind.Punct && Array.IndexOf(levels[level], Peek().text) >= 0) {
				Token op = Next();
				AstNode rhs = ParseLevel(level + 1);
				lhs = MakeBinary(op, lhs, rhs);
			}
			return lhs;
		}

		static bool IsNumber(ValueType type) {
			return type == ValueType.Int || type == ValueType.Float;
		}

		/// <summary>
		/// "&amp;&amp;", "||" and "^" need two bools, and string "+" needs two strings. For
		/// example, "a" + 1 is rejected, and so are object == object and var + int.
		/// </summary>
		static AstNode MakeBinary(Token token, AstNode lhs, AstNode rhs) {
			string op = token.text;
			ValueType lt = lhs.resultType;
			ValueType rt = rhs.resultType;

			if (op == "&&" || op == "||" || op == "^") {
				if (lt == ValueType.Bool && rt == ValueType.Bool)
					return AstNode.Binary(ValueType.Bool, op == "&&" ? Op.B_AND : op == "||" ? Op.B_OR : Op.B_XOR, lhs, rhs);
			} else if (op == "+" && lt == ValueType.String && rt == ValueType.String) {
				return AstNode.Binary(ValueType.String, Op.S_ADD, lhs, rhs);
			} else if ((op == "==" || op == "!=") && lt == rt && (lt == ValueType.Bool || lt == ValueType.String)) {
				AstNode eq = AstNode.Binary(ValueType.Bool, lt == ValueType.Bool ? Op.B_EQ : Op.S_EQ, lhs, rhs);
				return op == "==" ? eq : AstNode.Unary(ValueType.Bool, Op.B_NOT, eq);
			} else if (IsNumber(lt) && IsNumber(rt)) {
				// An int meeting a float becomes a float.
				bool f = lt == ValueType.Float || rt == ValueType.Float;
				// For example, 1 + 2.5 wraps 1 in AST_AS float, then builds F_ADD with a float
				// result.
				ValueType type = f ? ValueType.Float : ValueType.Int;
				lhs = Convert(lhs, type, token);
				rhs = Convert(rhs, type, token);
				switch (op) {
				case "+": return AstNode.Binary(type, f ? Op.F_ADD : Op.I_ADD, lhs, rhs);
				case "-": return AstNode.Binary(type, f ? Op.F_SUB : Op.I_SUB, lhs, rhs);
				case "*": return AstNode.Binary(type, f ? Op.F_MUL : Op.I_MUL, lhs, rhs);
				case "/": return AstNode.Binary(type, f ? Op.F_DIV : Op.I_DIV, lhs, rhs);
				case "<": return AstNode.Binary(ValueType.Bool, f ? Op.F_LT : Op.I_LT, lhs, rhs);
				case ">": return AstNode.Binary(ValueType.Bool, f ? Op.F_GT : Op.I_GT, lhs, rhs);
				// "<=" is built as !(a > b), ">=" as !(a < b) and "!=" as !(a == b), so only LT,
				// GT and EQ opcodes are needed.
				case "<=": return AstNode.Unary(ValueType.Bool, Op.B_NOT, AstNode.Binary(ValueType.Bool, f ? Op.F_GT : Op.I_GT, lhs, rhs));
				case ">=": return AstNode.Unary(ValueType.Bool, Op.B_NOT, AstNode.Binary(ValueType.Bool, f ? Op.F_LT : Op.I_LT, lhs, rhs));
				case "==": return AstNode.Binary(ValueType.Bool, f ? Op.F_EQ : Op.I_EQ, lhs, rhs);
				case "!=": return AstNode.Unary(ValueType.Bool, Op.B_NOT, AstNode.Binary(ValueType.Bool, f ? Op.F_EQ : Op.I_EQ, lhs, rhs));
				}
			}
			throw Error(token, "TypeError: operator '" + op + "' can't be applied to " + Name(lt) + " and " + Name(rt));
		}

		/// <summary>
		/// "as" binds tighter than any binary operator but looser than unary ones: -x as float is
		/// (-x) as float. Casts can chain, as in v as int as float.
		/// </summary>
		AstNode ParseCast() {
			AstNode node = ParseUnary();
			while (IsWord(Peek(), "as")) {
				Token token = Next();
				node = Convert(node, ExpectType(), token);
			}
			return node;
		}

		/// <summary>
		/// Unary operators nest by recursion, so "!!a" and "- -x" parse as repeated operators.
		/// </summary>
		AstNode ParseUnary() {
			Token token = Peek();
			if (IsPunct(token, "!")) {
				Next();
				AstNode operand = ParseUnary();
				if (operand.resultType == ValueType.Bool)
					return AstNode.Unary(ValueType.Bool, Op.B_NOT, operand);
				throw Error(token, "TypeError: operator '!' can't be applied to " + Name(operand.resultType));
			}
			if (IsPunct(token, "-")) {
				Next();
				AstNode operand = ParseUnary();
				if (operand.resultType == ValueType.Int)
					return AstNode.Unary(ValueType.Int, Op.I_NEG, operand);
				if (operand.resultType == ValueType.Float)
					return AstNode.Unary(ValueType.Float, Op.F_NEG, operand);
				throw Error(token, "TypeError: operator '-' can't be applied to " + Name(operand.resultType));
			}
			return ParsePostfix();
		}

		/// <summary>
		/// Indexing an object needs a string key, an array an int key, and a var either. Every
		/// index yields var.
		/// </summary>
		AstNode ParsePostfix() {
			AstNode node = ParsePrimary();
			while (true) {
				Token token = Peek();
				if (IsPunct(token, "[")) {
					Next();
					AstNode key = ParseExpression();
					Expect("]");
					ValueType ct = node.resultType;
					ValueType kt = key.resultType;
					if (!(ct == ValueType.Object && kt == ValueType.String ||
							ct == ValueType.Array && kt == ValueType.Int ||
							ct == ValueType.Var && (kt == ValueType.String || kt == ValueType.Int)))
						throw Error(token, "TypeError: can't index " + Name(ct) + " with " + Name(kt));
					node = AstNode.Binary(ValueType.Var, Op.AST_ELEMENT, node, key);
				} else if (IsPunct(token, ".")) {
					Next();
					Token name = Peek();
					if (name.kind != TokenKind.Ident)
						throw Unexpected("a member name");
					Next();
					ValueType ct = node.resultType;
					// Object members become AST_MEMBER, while var members become AST_ELEMENT with
					// a string key, so v.name reads like v["name"]. Arrays and strings have only
					// length, which is an int.
					if (ct == ValueType.Object)
						node = AstNode.Binary(ValueType.Var, Op.AST_MEMBER, node, AstNode.String(name.text));
					else if (ct == ValueType.Var)
						node = AstNode.Binary(ValueType.Var, Op.AST_ELEMENT, node, AstNode.String(name.text));
					else if ((ct == ValueType.Array || ct == ValueType.String) && name.text == "length")
						node = AstNode.Binary(ValueType.Int, Op.AST_MEMBER, node, AstNode.String(name.text));
					else
						throw Error(name, "TypeError: " + Name(ct) + " has no member '" + name.text + "'");
				} else {
					return node;
				}
			}
		}

		AstNode ParsePrimary() {
			Token token = Peek();
			switch (token.kind) {
			case TokenKind.Int: {
					Next();
					int value;
					// NumberStyles.None accepts digits only. 2147483648 overflows before any minus
					// applies, so int.MinValue can't be written as a literal.
					if (!int.TryParse(token.text, NumberStyles.None, CultureInfo.InvariantCulture, out value))
						throw Error(token, "SyntaxError: number " + token.text + " is too large");
					return AstNode.Int(value);
				}
			case TokenKind.Float:
				Next();
				return AstNode.Float(float.Parse(token.text, CultureInfo.InvariantCulture));
			case TokenKind.String:
				Next();
				return AstNode.String(token.text);
			case TokenKind.Punct:
				if (IsPunct(token, "(")) {
					Next();
					AstNode node = ParseExpression();
					Expect(")");
					return node;
				}
				if (IsPunct(token, "{"))
					return ParseObject();
				if (IsPunct(token, "["))
					return ParseArray();
				break;
			case TokenKind.Ident:
				if (token.text == "true" || token.text == "false") {
					Next();
					return AstNode.Bool(token.text == "true");
				}
				// null is a var-typed node with no op set.
				if (token.text == "null") {
					Next();
					return new AstNode { resultType = ValueType.Var };
				}
				// Other keywords can't start an expression; "if" in an expression, for example,
				// ends in an "expected an expression" error.
				if (Array.IndexOf(keywords, token.text) >= 0)
					break;
				Next();
				// A name followed by "(" is always read as a call, whatever the name is bound to.
				if (IsPunct(Peek(), "("))
					return ParseCall(token);
				Symbol symbol;
				if (!this.scope.symbols.TryGetValue(token.text, out symbol))
					throw Error(token, "Unresolved symbol: '" + token.text + "'");
				if (symbol.func != null)
					throw Error(token, "TypeError: '" + token.text + "' is a function, not a value");
				return AstNode.SymbolRef(symbol.type, symbol.name);
			}
			throw Unexpected("an expression");
		}

		/// <summary>
		/// Rejects void expressions, so "[push(a, 1)]" fails here and is not stored as an element.
		/// </summary>
		AstNode ParseValue() {
			Token token = Peek();
			AstNode node = ParseExpression();
			if (node.resultType == ValueType.Void)
				throw Error(token, "TypeError: a void expression has no value");
			return node;
		}

		AstNode ParseObject() {
			Next();
			List<AstNode> sub = new List<AstNode>();
			if (!IsPunct(Peek(), "}")) {
				do {
					Token key = Peek();
					// Keys may be names, keywords included, or string literals.
					if (key.kind != TokenKind.Ident && key.kind != TokenKind.String)
						throw Unexpected("a key");
					Next();
					Expect(":");
					// Keys and values alternate in sub: key, value, key, value.
					sub.Add(AstNode.String(key.text));
					sub.Add(ParseValue());
				} while (Accept(","));
			}
			Expect("}");
			return new AstNode { op = Op.O_NEW, resultType = ValueType.Object, sub = sub.ToArray() };
		}

		AstNode ParseArray() {
			Next();
			List<AstNode> sub = new List<AstNode>();
			if (!IsPunct(Peek(), "]")) {
				do {
					sub.Add(ParseValue());
				} while (Accept(","));
			}
			Expect("]");
			return new AstNode { op = Op.A_NEW, resultType = ValueType.Array, sub = sub.ToArray() };
		}

		/// <summary>
		/// Arguments are not checked for void here. Conversion to the parameter type rejects them,
		/// as CanConvert refuses void.
		/// </summary>
		List<AstNode> ParseArguments() {
			Expect("(");
			List<AstNode> args = new List<AstNode>();
			if (!IsPunct(Peek(), ")")) {
				do {
					args.Add(ParseExpression());
				} while (Accept(","));
			}
			Expect(")");
			return args;
		}

		/// <summary>
		/// A call of a declared function, or of a built-in, which becomes its opcode.
		/// </summary>
		AstNode ParseCall(Token name) {
			List<AstNode> args = ParseArguments();
			Symbol symbol;
			// A name in scope is called as a declared function, so built-ins are reached only when
			// no symbol has that name.
			if (this.scope.symbols.TryGetValue(name.text, out symbol)) {
				Function func = symbol.func;
				if (func == null)
					throw Error(name, "TypeError: '" + name.text + "' is not a function");
				if (args.Count != func.arguments.Length)
					throw Error(name, "TypeError: '" + name.text + "' called with " + args.Count + " arguments instead of " + func.arguments.Length);
				List<AstNode> sub = new List<AstNode>();
				// The first subnode names the callee, typed with its result. The arguments follow
				// and are only checked against the parameter types, without AST_AS.
				sub.Add(AstNode.SymbolRef(func.resultType, func.name));
				for (int k = 0; k < args.Count; ++k) {
					CheckConvert(args[k], func.arguments[k], name);
					sub.Add(args[k]);
				}
				return new AstNode { op = Op.CALL, resultType = func.resultType, sub = sub.ToArray() };
			}

			Builtin builtin;
			if (!builtins.TryGetValue(name.text, out builtin))
				throw Error(name, "Unresolved symbol: '" + name.text + "'");
			if (args.Count != builtin.args.Length)
				throw Error(name, "TypeError: '" + name.text + "' called with " + args.Count + " arguments instead of " + builtin.args.Length);
			for (int k = 0; k < args.Count; ++k)
				args[k] = Convert(args[k], builtin.args[k], name);
			// Every built-in takes one or two arguments, so its opcode becomes a unary or binary
			// node.
			if (args.Count == 1)
				return AstNode.Unary(builtin.result, builtin.op, args[0]);
			return AstNode.Binary(builtin.result, builtin.op, args[0], args[1]);
		}
	}
}
