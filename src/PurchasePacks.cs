/*
 * Keeps an in-memory catalogue of purchasable packs, each parsed from a blob whose first 256 bytes
 * are an RSA signature over the JSON that follows. LoadAllFromCache rebuilds the catalogue from
 * cached files, passing each through ParsePack and AddPack, and skips any file that fails. Two
 * static indexes share the packs: packs maps a pack's productID to it, and itemsInPacks maps each
 * bundled item ID to the packs containing it, so AddPack and RemovePack update both together.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;
using System.Security.Cryptography;
using MiniJSON;

public class PurchasePacks
{
	public class Pack
	{
		public string productID;
		public string[] productIDs;
		DateTime validFrom;
		DateTime validTo;
		bool usingDate = false;

		public string title;
		public string description;
		public string spriteUrl;

		public byte[] raw;

		/// <summary>
		/// Bounds are exclusive: a time exactly equal to validFrom or validTo is invalid. A pack
		/// with no period set is valid at any time.
		/// </summary>
		public bool isValidOn(DateTime utcDateTime)
		{
			if (!usingDate || (utcDateTime > validFrom && utcDateTime < validTo))
			{
				return true;
			}
			return false;
		}

		public bool isValid()
		{
			return isValidOn(System.DateTime.UtcNow);
		}

		public void SetValidPeriod(DateTime start, DateTime end)
		{
			validFrom = start;
			validTo = end;
			usingDate = true;
		}
	}

	static DownloadCache fileCache = new DownloadCache("PurchasePacks", false);
	static DownloadCache imageCache = new DownloadCache("PurchasePacksImages", true, 5);

	static Dictionary<string, Pack> packs = new Dictionary<string, Pack>();
	/// <summary>
	/// Null until LoadAllFromCache runs, so AddPack, RemovePack and
	/// GetPacksFromBundledItemProductID need that call first.
	/// </summary>
	static Dictionary<string, Dictionary<string, Pack>> itemsInPacks;

	public static Pack[] GetAllPacks()
	{
		Pack[] packs = new Pack[PurchasePacks.packs.Values.Count];
		PurchasePacks.packs.Values.CopyTo(packs, 0);
		return packs;
	}
	public static Pack[] GetAllValidPacks()
	{
		List<Pack> validPacks = new List<Pack>(PurchasePacks.packs.Values.Count);
		Pack[] packs = GetAllPacks();
		for (int i = 0; i < packs.Length; i++)
		{
			if (packs[i].isValid())
			{
				validPacks.Add(packs[i]);
			}
		}
		return validPacks.ToArray();
	}
	public static string[] GetPackIDs()
	{
		string[] IDs = new string[packs.Keys.Count];
		packs.Keys.CopyTo(IDs, 0);
		return IDs;
	}

	// This is a bit shit but includes key obfuscation and extra security just because we can
	static byte[] Exponent = new byte[] { };
	static byte[] ModulusMask = new byte[] { };
	static byte[] MaskedModulus = new byte[] { };

	/// <summary>
	/// Rebuilds the 256-byte RSA modulus by XORing each masked byte with the mask byte at the same
	/// index, so both arrays need at least 256 entries.
	/// </summary>
	internal static byte[] GetCryptoModulus()
	{
		var modulus = new byte[256];
		for (var i = 0; i < 256; ++i)
		{
			modulus[i] = (byte)(MaskedModulus[i] ^ ModulusMask[i]);
		}
		return modulus;
	}

	public static void LoadAllFromCache()
	{
		packs = new Dictionary<string, Pack>(fileCache.FileCount);
		itemsInPacks = new Dictionary<string, Dictionary<string, Pack>>();

		var fileNames = fileCache.FileNames;
		foreach (var file in fileNames)
		{
			try
			{
				// ParsePack returns null for short or unverified data and AddPack then throws on
				// it, so such files land in the empty catch along with duplicates and read errors.
				AddPack(PurchasePacks.ParsePack(File.ReadAllBytes(file)));
			}
			catch
			{
			}
		}
	}

	public static void AddPack(Pack pack)
	{
		// 3. Add to data native collection
		packs.Add(pack.productID, pack);

		for (int i = 0; i < pack.productIDs.Length; ++i)
		{
			string id = pack.productIDs[i];

			Dictionary<string, Pack> innerCollection = null;
			if (!itemsInPacks.TryGetValue(id, out innerCollection))
			{
				itemsInPacks[id] = innerCollection = new Dictionary<string, Pack>();
			}

			// Keyed by the pack's productID, so a pack listing the same item twice is stored once
			// under that item.
			innerCollection[pack.productID] = pack;
		}
	}

	public static void RemovePack(Pack pack)
	{
		// 3. Remove from data native collection
		packs.Remove(pack.productID);

		for (int i = 0; i < pack.productIDs.Length; ++i)
		{
			string id = pack.productIDs[i];
			Dictionary<string, Pack> innerCollection = null;
			if (itemsInPacks.TryGetValue(id, out innerCollection))
			{
				// Empty inner sets are dropped so a lookup for that item finds no entry rather
				// than an empty one.
				innerCollection.Remove(pack.productID);
				if (innerCollection.Count == 0)
				{
					itemsInPacks.Remove(id);
				}
			}
		}
	}

	static void CachePack(Pack pack)
	{
		// Writes the whole signed blob, signature included, so reloading from the cache runs
		// verification again.
		File.WriteAllBytes(fileCache.GetPath(pack.productID), pack.raw);
		fileCache.SetFileUsed(pack.productID);
	}

	static void UnCachePack(Pack pack)
	{
		fileCache.RemoveFile(pack.productID);
	}

	public static Pack GetPackFromPackProductID(string productID)
	{
		Pack result;
		packs.TryGetValue(productID, out result);
		return result;
	}
	public static Pack[] GetPacksFromBundledItemProductID(string bundledItemProductID)
	{
		Dictionary<string, Pack> packs;
		itemsInPacks.TryGetValue(bundledItemProductID, out packs);

		// If we got nothing or there were no packs in the set return a null object
		if (packs == null || packs.Count == 0)
		{
			return null;
		}

		Pack[] packsArray = new Pack[packs.Count];
		packs.Values.CopyTo(packsArray, 0);
		return packsArray;
	}

	static Pack ParsePack(byte[] data)
	{
		// Data of 256 bytes or fewer has no JSON after the signature, so it is rejected.
		if (data.Length <= 256)
		{
			return null;
		}

		// First 256 bytes are the RSA signature of the json data that follows it
		byte[] signature = new byte[256];
		byte[] json = new byte[data.Length - 256];
		Array.Copy(data, signature, 256);
		Array.Copy(data, 256, json, 0, data.Length - 256);
		
		if (!PurchasePacks.Verify(json, signature))
		{
			return null;
		}

		Dictionary<string, System.Object> jsonRoot = Json.Deserialize(System.Text.Encoding.UTF8.GetString(json)) as Dictionary<string, System.Object>;

		//  Here is all it takes to parse a pack, given that all that securely downloaded data is the json data

		Pack pack = new Pack();
		pack.raw = data; // Ensure we store the signed raw data so we can cache it

		System.Object val = null;
		System.Object val2 = null;

		if (jsonRoot.TryGetValue("productID", out val))
		{
			pack.productID = val as string;
		}

		if (jsonRoot.TryGetValue("title", out val))
		{
			pack.title = val as string;
		}

		if (jsonRoot.TryGetValue("description", out val))
		{
			pack.description = val as string;
		}

		if (jsonRoot.TryGetValue("imageURL", out val))
		{
			pack.spriteUrl = val as string;
		}

		if (jsonRoot.TryGetValue("items", out val))
		{
			// Entries that are not strings become null in productIDs.
			pack.productIDs = (val as List<object>).ConvertAll(delegate(object obj)
				{
					return obj as string;
				}).ToArray() as string[];
		}

		// The period is set only when both keys exist; each value is read as a Windows file time
		// in UTC and must unbox as Int64, otherwise the cast throws.
		if (jsonRoot.TryGetValue("availableFrom", out val) && jsonRoot.TryGetValue("availableTo", out val2))
		{
			pack.SetValidPeriod(DateTime.FromFileTimeUtc((Int64)((Nullable<Int64>)val).Value), DateTime.FromFileTimeUtc((Int64)((Nullable<Int64>)val2).Value));
		}

		return pack;
	}

	public static void LoadImage(Pack pack, Action<Sprite> onLoaded)
	{
		try
		{
			// Exceptions thrown while starting the fetch are swallowed.
			imageCache.FetchSprite(pack.spriteUrl, onLoaded);
		}
		catch
		{
		}
	}

	public static bool Verify(byte[] signedData, byte[] signature)
	{
		if (signedData == null || signedData.Length == 0 ||
			signature == null || signature.Length == 0)
		{
			return false;
		}
		var modulus = PurchasePacks.GetCryptoModulus();
		RSAParameters rsaParams = new RSAParameters();
		rsaParams.Modulus = modulus;
		rsaParams.Exponent = PurchasePacks.Exponent;

		var csp = new RSACryptoServiceProvider();
		csp.ImportParameters(rsaParams);
		// Checks the signature against a SHA-1 hash of the JSON, using the public key built from
		// the unmasked modulus and Exponent.
		return csp.VerifyData(signedData, new SHA1Managed(), signature);
	}
}
