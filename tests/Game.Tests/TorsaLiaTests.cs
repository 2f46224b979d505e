// Tests of TorsaLia: scripts compiled with Compiler.FromSource and run on the VM.
using System;
using TorsaLia;
using Xunit;

namespace Game.Tests {
	public class TorsaLiaTests {
		/// <summary>
		/// This compiles the source to a top-level Function and runs it on a new VM with its ops,
		/// constants and nested functions. It returns the VM so callers can read its stacks.
		/// </summary>
		static VM Run(string src) {
			Function main = Compiler.FromSource(src);
			VM vm = new VM(main);
			vm.Execute(main.op, main.consts, main.functions);
			return vm;
		}

		/// <summary>
		/// The VM keeps separate int, float and string stacks, each with its own pointer. The last
		/// expression's value is on top of its stack, for example s in ForLoopSums.
		/// </summary>
		static int Int(string src) {
			VM vm = Run(src);
			return vm.stack.i[vm.spi];
		}

		static string Str(string src) {
			VM vm = Run(src);
			return vm.stack.s[vm.sps];
		}

		[Fact]
		public void ArithmeticMixesIntAndFloat() {
			// Trace: a * 2 is 14 and a / 2 is 3, an int division. 14 - 3 is 11, and adding h gives
			// a float, 11.5, read from the float stack.
			VM vm = Run("int a = 7; float h = 0.5; (a * 2 - a / 2) + h");
			Assert.Equal(11.5f, vm.stack.f[vm.spf]);
		}

		[Fact]
		public void StringOps() {
			// Trace: "Ab" + "c" upper-cased is "ABC". substr from 3 gives "lo", so t is "ABClo",
			// which has length 5 and starts with "AB", and lower gives "abclo".
			Assert.Equal("abclo", Str(
				"string s = \"Ab\"; string t = upper(s + \"c\") + substr(\"hello\", 3);" +
				"if (startsWith(t, \"AB\") && t.length == 5) t = lower(t); t"));
		}

		[Fact]
		public void IfElseTakesBothWays() {
			Assert.Equal("neg pos", Str(
				"string sign(int n) { if (n < 0) return \"neg\"; else return \"pos\"; }" +
				"sign(-3) + \" \" + sign(4)"));
		}

		[Fact]
		public void ForLoopSums() {
			// 1 + 2 + … + 10 = 55.
			Assert.Equal(55, Int("int s = 0; for (int i = 1; i <= 10; i = i + 1) s = s + i; s"));
		}

		[Fact]
		public void RecursiveFunction() {
			// With fib(0) = 0 and fib(1) = 1, fib(15) is 610.
			Assert.Equal(610, Int("int fib(int n) { if (n < 2) return n; return fib(n - 1) + fib(n - 2); } fib(15)"));
		}

		[Fact]
		public void ObjectsAndArraysBuiltReadWrittenAndSized() {
			// Trace: wheels goes from 4 to 5, color is added and name is removed, with keys kept
			// in insertion order. The array becomes [10,2,3]. The lengths add to 3 + 2 = 5, and
			// has is 0 after the remove.
			Assert.Equal("{\"wheels\":5,\"color\":\"red\"} [10,2,3] 5 0", Str(
				"object o = { name: \"car\", wheels: 4 };" +
				"o.wheels = (o.wheels as int) + 1; o[\"color\"] = \"red\"; remove(o, \"name\");" +
				"array a = [1, 2]; push(a, 3); a[0] = 10;" +
				"toJson(o) + \" \" + toJson(a) + \" \" + ((a.length + keys(o).length) as string) + \" \" + (has(o, \"name\") as string)"));
		}

		[Fact]
		public void AsConverts() {
			// Trace: "42" becomes 42, and 42 / 8.0 is 5.25. 42 passed through var prints "42", and
			// 1 as bool prints "true".
			Assert.Equal("5.25 42 true", Str(
				"string t = \"42\"; int i = t as int; float h = i as float / 8.0; int one = 1;" +
				"(h as string) + \" \" + ((i as var) as string) + \" \" + ((one as bool) as string)"));
		}

		[Fact]
		public void JsonOutAndIn() {
			// The script receives a JSON string with escaped quotes. Writing to a[2] changes o's
			// output, so a refers to o.a itself. toJson writes without spaces.
			Assert.Equal("{\"a\":[1,2.5,\"y\"],\"b\":true}", Str(
				"string s = \"{\\\"a\\\": [1, 2.5, \\\"x\\\"], \\\"b\\\": true}\";" +
				"object o = parseJson(s); array a = o.a; a[2] = \"y\"; toJson(o)"));
		}

		[Fact]
		public void UnknownNameIsACompileError() {
			Exception e = Assert.Throws<Exception>(() => Compiler.FromSource("int x = 1;\nint y = z + 1;"));
			Assert.Equal("Unresolved symbol: 'z' at line 2, column 9.", e.Message);
		}

		[Fact]
		public void TypeMismatchIsACompileError() {
			Exception e = Assert.Throws<Exception>(() => Compiler.FromSource("int x = 1 + \"a\";"));
			// Column 11 is the '+'.
			Assert.Equal("TypeError: operator '+' can't be applied to int and string at line 1, column 11.", e.Message);
		}

		[Fact]
		public void SyntaxErrorNamesItsPosition() {
			Exception e = Assert.Throws<Exception>(() => Compiler.FromSource("int x = (1 + 2;"));
			// Column 15 is the ';' where ')' was expected.
			Assert.Equal("SyntaxError: expected ')' but found ';' at line 1, column 15.", e.Message);
		}

		// A var container with a string key got A_GET/A_SET.
		[Fact]
		public void VarContainerWithStringKeyIsAnObject() {
			// v is var-typed but holds o, so string-key indexing writes into o: 1 becomes 5.
			Assert.Equal(5, Int("object o = { a: 1 }; var v = o; v[\"a\"] = 5; v[\"a\"] as int"));
		}

		// A folded var-typed value became null.
		[Fact]
		public void FoldedVarValueKeepsItsValue() {
			// Going through var leaves x as 5.
			Assert.Equal(5, Int("var x = 5 as var; x as int"));
		}
	}
}
