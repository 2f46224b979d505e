// Runs a TorsaLia script file and prints what it leaves: the values on top of the stacks and the module's variables.
using System.IO;

namespace TorsaLia {
	public static class ScriptRunner {
		public static void RunFile(string path, TextWriter output) {
			string src = File.ReadAllText(path);
			Function main = Compiler.FromSource(src);
			VM vm = new VM(main);
			vm.Execute(main.op, main.consts, main.functions);

			// The module's locals sit at the bottom of each stack; anything above them was left by
			// the script's last statement or its return.
			for (int t = 1; t < (int)ValueType.Count; ++t) {
				ValueType type = (ValueType)t;
				int sp = vm.GetSp(type);
				if (sp >= main.localCounts[t - 1])
					output.WriteLine("result " + Name(type) + " = " + VMJson.Write(vm.Value(type, sp)));
			}

			// FromSource keeps no names, so a second parse names the module's variables.
			Parser parser = new Parser();
			parser.TokenizeSource(src);
			parser.ParseStatementList();
			foreach (Symbol symbol in parser.scope.symbols.Values) {
				if (symbol.func == null && !symbol.isConst)
					output.WriteLine(Name(symbol.type) + " " + symbol.name + " = " + VMJson.Write(vm.Value(symbol.type, symbol.index)));
			}
		}

		static string Name(ValueType type) {
			return type.ToString().ToLowerInvariant();
		}
	}
}
