// The host: does the engine's part of starting the game on the engine stand-in. It sets the data
// root, loads the start scene (Splash) as its scene file would hold it, runs the player loop, ends
// the splash animation as the animation would, and runs until the Main scene is active.
// `--script FILE` instead compiles and runs a TorsaLia script and prints what it leaves.
using System;
using System.IO;
using System.Threading;
using TorsaLia;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using ValueType = TorsaLia.ValueType;

static class Program
{
	const int SplashAnimationFrames = 120;
	const int FrameLimit = 3000;

	static int Main(string[] args)
	{
		if (args.Length == 2 && args[0] == "--script")
		{
			RunScript(args[1]);
			return 0;
		}
		if (args.Length == 2 && args[0] == "--data")
			Application.dataRoot = args[1];
		Console.WriteLine("host: data root " + Application.dataRoot);
		if (Directory.Exists(Application.persistentDataPath))
		{
			foreach (string file in Directory.GetFiles(Application.persistentDataPath))
				Console.WriteLine("host: saved by an earlier run: " + Path.GetFileName(file));
		}

		SceneManager.activeSceneChanged += delegate(Scene from, Scene to) {
			Console.WriteLine("host: scene " + to.name + " (" + to.buildIndex + ")");
		};
		// Every scene holds an event system for its UI, which the game's Gamepad looks up.
		SceneManager.sceneLoaded += delegate { new GameObject("EventSystem", typeof(EventSystem)); };
		SceneManager.LoadScene((int)SceneEnum.Splash);

		// The start scene: the splash object with its child audio source.
		GameObject splashObject = new GameObject("Splash");
		GameObject audioObject = new GameObject("SplashAudio", typeof(AudioSource));
		audioObject.transform.SetParent(splashObject.transform, false);
		Splash splash = splashObject.AddComponent<Splash>();
		splash.nextScene = (int)SceneEnum.Main;

		int frames = EngineLoop.Run(SplashAnimationFrames, null);
		Console.WriteLine("host: splash animation ended");
		splash.LoadNextScene();
		frames += EngineLoop.Run(FrameLimit, delegate { return SceneManager.GetActiveScene().buildIndex == (int)SceneEnum.Main; });

		bool reached = SceneManager.GetActiveScene().buildIndex == (int)SceneEnum.Main;
		Console.WriteLine(reached ? "host: Main scene active after " + frames + " frames" : "host: Main scene not reached in " + frames + " frames");
		Application.Quit();
		EngineLoop.Run(1, null);
		// The game writes its saves on worker threads; the process waits for them before it ends.
		while (ThreadPool.PendingWorkItemCount > 0)
			Thread.Sleep(10);
		Thread.Sleep(200);
		return reached ? 0 : 1;
	}

	static void RunScript(string path)
	{
		string src = File.ReadAllText(path);
		Function main = Compiler.FromSource(src);
		VM vm = new VM(main);
		vm.Execute(main.op, main.consts, main.functions);

		// The module's locals sit at the bottom of each stack; anything above them was left by the
		// script's last statement or its return.
		for (int t = 1; t < (int)ValueType.Count; ++t)
		{
			ValueType type = (ValueType)t;
			int sp = vm.GetSp(type);
			if (sp >= main.localCounts[t - 1])
				Console.WriteLine("result " + Name(type) + " = " + VMJson.Write(vm.stack.Slots(type).GetValue(sp)));
		}

		// FromSource keeps no names, so a second parse names the module's variables.
		Parser parser = new Parser();
		parser.TokenizeSource(src);
		parser.ParseStatementList();
		foreach (Symbol symbol in parser.scope.symbols.Values)
		{
			if (symbol.func == null && !symbol.isConst)
				Console.WriteLine(Name(symbol.type) + " " + symbol.name + " = " + VMJson.Write(vm.stack.Slots(symbol.type).GetValue(symbol.index)));
		}
	}

	static string Name(ValueType type)
	{
		return type.ToString().ToLowerInvariant();
	}
}
