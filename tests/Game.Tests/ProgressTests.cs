// Keep the player's progress: GameData.Save writes the encrypted savegame.dat by way of .tmp (keeping .old), and GameData.Load reads it back, falling back to .tmp and .old.
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class ProgressTests : EngineTest
	{
		string SavePath(string ext)
		{
			// The Android files folder, under the test's data root.
			return Path.Combine(dataRoot, "files", "savegame" + ext);
		}

		// Saves with the coins added and waits for the queued write.
		static void SaveCoins(int coins)
		{
			GameData.AddPresentCoins(coins);
			Assert.True(GameData.Save());
			WaitForSaves();
		}

		[Fact]
		public void ProgressIsSavedEncryptedAndLoadedBack()
		{
			Assert.False(GameData.Load());
			Assert.True(GameData.IsNewSaveGame());
			GameData.SetVehicleUnlocked(2);
			GameData.SetCostumeUnlocked(4);
			GameData.SetCostume(0, 4);
			SaveCoins(40);

			// Nothing of the save reads in the clear: not even its leading magic number.
			byte[] raw = File.ReadAllBytes(SavePath(".dat"));
			Assert.Equal(-1, raw.AsSpan().IndexOf(BitConverter.GetBytes(0xD0D0FA17)));

			Assert.True(GameData.Load());
			Assert.False(GameData.IsNewSaveGame());
			Assert.Equal(40, GameData.GetCoinEarnTotal());
			Assert.True(GameData.GetVehicleAvailable(2));
			Assert.False(GameData.GetVehicleAvailable(1));
			Assert.Equal(4, GameData.GetCostume(0));
		}

		[Fact]
		public void DamagedSaveFallsBackToTheOldFileThenTheTempFile()
		{
			GameData.Load();
			SaveCoins(10);
			SaveCoins(20);
			Assert.True(File.Exists(SavePath(".old")));
			byte[] newest = File.ReadAllBytes(SavePath(".dat"));

			// The newest file damaged, no temp file: the previous save in .old.
			File.WriteAllBytes(SavePath(".dat"), new byte[40]);
			Assert.True(GameData.Load());
			Assert.Equal(10, GameData.GetCoinEarnTotal());

			// A whole temp file (the write finished but was not yet renamed) wins over .old and
			// takes the place of the damaged file.
			File.WriteAllBytes(SavePath(".tmp"), newest);
			Assert.True(GameData.Load());
			Assert.Equal(30, GameData.GetCoinEarnTotal());
			Assert.False(File.Exists(SavePath(".tmp")));
			Assert.Equal(newest, File.ReadAllBytes(SavePath(".dat")));

			// Nothing readable left: a new blank save.
			File.WriteAllBytes(SavePath(".dat"), new byte[40]);
			File.WriteAllBytes(SavePath(".old"), new byte[3]);
			Assert.False(GameData.Load());
			Assert.True(GameData.IsNewSaveGame());
			Assert.Equal(0, GameData.GetCoinEarnTotal());
		}

		[Fact]
		public void EncryptedFileReadsBackWholeThroughReadAllBytes()
		{
			Directory.CreateDirectory(dataRoot);
			string path = Path.Combine(dataRoot, "blob.dat");
			byte[] data = new byte[1000];
			for (int i = 0; i < data.Length; i++)
				data[i] = (byte)(i * 7);
			Assert.True(Persist.WriteAllBytes(path, data, true));

			Assert.NotEqual(data.Length, new FileInfo(path).Length);
			Assert.Equal(data, Persist.ReadAllBytes(path, true));
		}
	}
}
