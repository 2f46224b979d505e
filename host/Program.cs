// The host: does the engine's part of starting the game (see README).
// `--script FILE` compiles and runs a TorsaLia script and prints what it leaves.
using System;

static class Program
{
	static int Main(string[] args)
	{
		if (args.Length == 2 && args[0] == "--script")
		{
			TorsaLia.ScriptRunner.RunFile(args[1], Console.Out);
			return 0;
		}
		Console.WriteLine("host: the start scene waits for the engine stand-in");
		return 0;
	}
}
