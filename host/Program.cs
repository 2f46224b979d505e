// The host: does the engine's part of starting the game (see README).
using System;

static class Program
{
	static int Main(string[] args)
	{
		Console.WriteLine("host: the start scene waits for the engine stand-in");
		return 0;
	}
}
