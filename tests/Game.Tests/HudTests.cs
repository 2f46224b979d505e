// The HUD overlay (CommonScreen): its coin counter starts at GameData's total and, coin by coin as CoinBlinger's reward coins land, catches up with the coins GameData was given.
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class HudTests : EngineTest
	{
		static T Child<T>(Transform parent, string name) where T : Component
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent, false);
			return go.AddComponent<T>();
		}

		/// <summary>
		/// The overlay as the scene holds it, and the coin blinger with its pooled coin prefab.
		/// </summary>
		static CommonScreen MakeHud()
		{
			CommonScreen hud = new GameObject("CommonScreen").AddComponent<CommonScreen>();
			Transform t = hud.transform;
			hud.coinCanvas = Child<Canvas>(t, "Coins");
			hud.coinsObject = hud.coinCanvas.gameObject;
			hud.coinsLabel = Child<Text>(hud.coinCanvas.transform, "Text");
			hud.endScreenfade = new GameObject("EndScreenFade");
			hud.endScreenfade.transform.SetParent(t, false);
			hud.distanceLabel = Child<Text>(t, "Distance");
			hud.feedbackText = Child<Text>(t, "Feedback");
			hud.crashEffectIcon = Child<Image>(t, "CrashEffect");
			hud.crashEffectTimer = Child<Image>(t, "CrashEffectTimer");

			// A prefab is no scene object: the coin template waits under an inactive holder.
			GameObject prefabs = new GameObject("Prefabs");
			prefabs.SetActive(false);
			GameObject coin = Child<BlingCoin>(prefabs.transform, "BlingCoin").gameObject;

			GameObject blingerObject = new GameObject("CoinBlinger");
			blingerObject.AddComponent<RectTransform>();
			blingerObject.AddComponent<Canvas>();
			CoinBlinger blinger = blingerObject.AddComponent<CoinBlinger>();
			blinger.blingCoin = coin;
			blinger.motionCurveA = AnimationCurve.Linear(0f, 0f, 1f, 1f);
			blinger.motionCurveB = AnimationCurve.Linear(0f, 0f, 1f, 1f);
			blinger.textAddedCoin = Child<Text>(blingerObject.transform, "AddedCoins");
			return hud;
		}

		[Fact]
		public void CoinCounterFollowsGameDataAsRewardCoinsLand()
		{
			GameData.Load();
			GameData.ResetSessionStats();
			GameData.AddPresentCoins(15);
			CommonScreen hud = MakeHud();
			EngineLoop.Step();
			Assert.Equal(GameData.GetTotalCoinCount().ToString(), hud.coinsLabel.text);

			// A present of 20: GameData has it at once, the counter as the coins land.
			bool landed = false;
			CoinBlinger.onFinishedBling = () => landed = true;
			GameData.AddPresentCoins(20);
			CoinBlinger.instance.SpawnBling(Vector3.zero, 20, false);
			EngineLoop.Step();
			Assert.NotEqual(GameData.GetTotalCoinCount().ToString(), hud.coinsLabel.text);
			EngineLoop.Run(600, () => landed);

			Assert.True(landed);
			Assert.Equal(GameData.GetTotalCoinCount().ToString(), hud.coinsLabel.text);
		}
	}
}
