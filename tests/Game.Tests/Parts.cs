// Shared by the tests: builds what a scene or prefab holds for the screens and pickups under test.
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Builds what a scene or prefab holds for the screens and pickups under test: objects at the
	/// paths the scripts look up, the serialized references, and the managers of the game's scenes.
	/// </summary>
	internal static class Parts
	{
		public static GameObject Inactive(string name)
		{
			GameObject go = new GameObject(name);
			go.SetActive(false);
			return go;
		}

		// The component T on the object at a slash path under root; the objects are made on the way.
		public static T Add<T>(Transform root, string path) where T : Component
		{
			Transform t = root;
			foreach (string name in path.Split('/'))
			{
				Transform child = t != null ? t.Find(name) : null;
				if (child == null)
				{
					child = new GameObject(name).transform;
					child.SetParent(t, false);
				}
				t = child;
			}
			T c = t.GetComponent<T>();
			return c != null ? c : t.gameObject.AddComponent<T>();
		}

		/// <summary>
		/// A new object named name under parent (a scene root when parent is null).
		/// </summary>
		public static GameObject Child(Transform parent, string name, bool active = true)
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent, false);
			go.SetActive(active);
			return go;
		}

		public static GameObject Node(Transform root, string path)
		{
			return Add<Transform>(root, path).gameObject;
		}

		public static T[] Many<T>(Transform root, string path, int count) where T : Component
		{
			T[] all = new T[count];
			for (int i = 0; i < count; i++)
				all[i] = Add<T>(root, path + i);
			return all;
		}

		// No section prefab ships: a section 10 long for each rule symbol, as the Sections folder would hold.
		public static void Sections()
		{
			var prefabs = (System.Collections.Generic.Dictionary<string, GameObject>)typeof(WorldBuilder).GetField("sectionPrefabs", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			foreach (string name in WorldBuilder.GetRules().GetTerminalSymbolsSet())
			{
				prefabs[name] = Inactive(name);
				prefabs[name].AddComponent<WorldSection>();
				Child(prefabs[name].transform, "EndPoint").transform.localPosition = new Vector3(0f, 0f, 10f);
			}
		}

		// A reference the scene sets on a [SerializeField] field.
		public static void Set(object target, string field, object value)
		{
			target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
		}

		/// <summary>
		/// Global (coroutines), a silent AudioManager, the event system, the ad manager and the fader.
		/// </summary>
		public static void Managers()
		{
			new GameObject("Global").AddComponent<Global>();
			GameObject audio = Inactive("AudioManager");
			AudioManager audioManager = audio.AddComponent<AudioManager>();
			Add<AudioSource>(audio.transform, "Music");
			Add<AudioSource>(audio.transform, "Ambience");
			audioManager.mainScene = false;
			audioManager.loadAmbient = false;
			// One entry of a type no sound uses: every sound is out of its range and is skipped.
			audioManager.soundEffects = new SoundEffect[] { new SoundEffect { type = (AudioManager.SoundType)255 } };
			audio.SetActive(true);
			new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
			new GameObject("EvreToManager").AddComponent<EvreToManager>();
			GameObject fader = Inactive("Fader");
			fader.AddComponent<Image>();
			fader.AddComponent<Fader>();
			fader.SetActive(true);
		}

		/// <summary>
		/// The HUD overlay with its coin counter, and the coin blinger with its coin and key prefabs.
		/// </summary>
		public static CommonScreen Hud()
		{
			CommonScreen hud = Inactive("CommonScreen").AddComponent<CommonScreen>();
			Transform t = hud.transform;
			hud.coinCanvas = Add<Canvas>(t, "Coins");
			hud.coinsObject = hud.coinCanvas.gameObject;
			hud.coinsLabel = Add<Text>(t, "Coins/Text");
			hud.endScreenfade = Node(t, "EndScreenFade");
			hud.distanceLabel = Add<Text>(t, "Distance");
			hud.feedbackText = Add<Text>(t, "Feedback");
			hud.crashEffectIcon = Add<Image>(t, "CrashEffect");
			hud.crashEffectTimer = Add<Image>(t, "CrashEffectTimer");
			hud.gameObject.SetActive(true);

			Transform prefabs = Inactive("Prefabs").transform;
			GameObject blingerObject = Inactive("CoinBlinger");
			blingerObject.AddComponent<RectTransform>();
			blingerObject.AddComponent<Canvas>();
			CoinBlinger blinger = blingerObject.AddComponent<CoinBlinger>();
			blinger.blingCoin = Add<BlingCoin>(prefabs, "BlingCoin").gameObject;
			blinger.blingKey = Add<BlingKey>(prefabs, "BlingKey").gameObject;
			blinger.motionCurveA = AnimationCurve.Linear(0f, 0f, 1f, 1f);
			blinger.motionCurveB = AnimationCurve.Linear(0f, 0f, 1f, 1f);
			blinger.textAddedCoin = Add<Text>(blingerObject.transform, "AddedCoins");
			blingerObject.SetActive(true);
			return hud;
		}

		// Runs frames until the reward coins have landed on the counter.
		public static void LandCoins()
		{
			EngineLoop.Step();
			EngineLoop.Run(600, () => CoinBlinger.instance.activeCoins == 0);
			EngineLoop.Step();
		}
	}
}
