using System;
using System.IO;
using System.Threading;
using System.Security.Cryptography;

public static class Persist
{
	// The delegate used for both "LoadData" and "SaveData"
	public delegate bool LoadDataHandler(Stream input);
	public delegate void SaveDataHandler(Stream output);

	// This tiny xor mask is to prevent someone using something like grep to find where the key is, the key still exists and is retrievable.
	// It prevents, for instance, the key being unencrypted in a hex editor
	static byte[] keyMask = new byte[] { // This array is 32 bytes long
		0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
		0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
		0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
		0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};
	static byte[] maskedKey = new byte[] { // This array is 32 bytes long
		0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
		0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
		0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
		0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};

	internal static byte[] GetCryptoKey()
	{
		var key = new byte[32];
		for(var i = 0; i < 32; ++i)
		{
			key[i] = (byte) (maskedKey[i] ^ keyMask[i]);
		}
		return key;
	}

	static readonly object saveLock = new object();

	public static bool SaveDataWithBackup(string filePath, string tempPath, string backupPath, SaveDataHandler saveData, bool encrypted = false)
	{
		try
		{
			byte[] fileData;
			using (var memoryStream = new MemoryStream())
			{
				saveData(memoryStream);
				fileData = memoryStream.ToArray();
			}

			// Copies captured by the worker delegate, which runs after this method has returned.
			var filePath_ = filePath;
			var tempPath_ = tempPath;
			var backupPath_ = backupPath;
			var encrypted_ = encrypted;

			// The bytes are serialized on the calling thread and only the disk write runs on the
			// pool, so saveData never runs off the caller's thread; the true result means queued,
			// not written.
			ThreadPool.QueueUserWorkItem(delegate(object fileBytes)
			{
				byte[] bytes = (byte[])fileBytes;
				// Queued saves write one at a time: two at once would race on the same three files.
				lock (saveLock)
				// The temp file is written fully first so a crash mid-write leaves the previous
				// file intact; it only takes the real name once the write succeeded.
				if (Persist.SaveDataToPath(tempPath_, delegate(Stream stream) { stream.Write(bytes, 0, bytes.Length); }, encrypted_))
				{
					if (!File.Exists(filePath_))
					{
						File.Move(tempPath_, filePath_);
					}
					else
					{
						// Replace keeps the previous contents at backupPath, which
						// LoadDataOrBackup falls back to if the new file turns out unreadable.
						File.Replace(tempPath_, filePath_, backupPath_);
					}
				}
			}, fileData);
			return true;
		}
		catch (Exception)
		{
		}

		return false;
	}

	public static bool SaveDataToPath(string filePath, SaveDataHandler saveData, bool encrypted = false)
	{
		try
		{
			using (var fileStream = File.Create(filePath))
			{
				if (encrypted)
				{
					using (RijndaelManaged crypto = new RijndaelManaged())
					{
						// The IV is stored unencrypted in front of the data
						fileStream.Write(crypto.IV, 0, crypto.IV.Length);

						crypto.Key = GetCryptoKey();
						ICryptoTransform encryptor = crypto.CreateEncryptor(crypto.Key, crypto.IV);
						using (CryptoStream cryptoStream = new CryptoStream(fileStream, encryptor, CryptoStreamMode.Write))
						{
							saveData(cryptoStream);
							// Closing the CryptoStream flushes the final padded block; without it
							// the file would end short and fail to decrypt.
							cryptoStream.Close();
						}
					}
				}
				else
				{
					saveData(fileStream);
					fileStream.Close();
				}
			}
		}
		catch (Exception)
		{
			return false;
		}

		return true;
	}

	public static bool LoadDataOrBackup(string filePath, string tempPath, string backupPath, LoadDataHandler loadData, bool encrypted = false)
	{
		// Load normally
		if (LoadDataFromPath(filePath, loadData, encrypted))
		{
			return true;
		}

		// Did we write to the output file?
		if (LoadDataFromPath(tempPath, loadData, encrypted))
		{
			// If output file is gone move instead of replace
			if (!File.Exists(filePath))
			{
				File.Move(tempPath, filePath);
			}
			else
			{
				File.Replace(tempPath, filePath, backupPath);
			}
			return true;
		}

		// Did it fail during the replace?
		if (LoadDataFromPath(backupPath, loadData, encrypted))
		{
			return true;
		}

		return false;
	}

	// Returns false if anything bad happens
	public static bool LoadDataFromPath(string filePath, LoadDataHandler loadData, bool encrypted = false)
	{
		bool bSuccess = false;
		try
		{
			// A missing file returns false without throwing, so the fallback chain in
			// LoadDataOrBackup stays quiet for absent temp or backup files.
			if (!File.Exists(filePath))
			{
				// Don't throw an exception here because we don't want to display the error log for this
				return false;
			}

			using (var fileStream = File.OpenRead(filePath))
			{
				if (encrypted)
				{
					using (RijndaelManaged crypto = new RijndaelManaged())
					{
						// First 16 bytes are our unsecured IV
						byte[] iv = new byte[16];
						// Reads exactly the block-size IV that SaveDataToPath wrote; a file
						// shorter than that fails in decryption and returns false.
						fileStream.Read(iv, 0, iv.Length);

						crypto.Key = GetCryptoKey();
						crypto.IV = iv;
						ICryptoTransform decryptor = crypto.CreateDecryptor(crypto.Key, crypto.IV);
						using (CryptoStream cryptoStream = new CryptoStream(fileStream, decryptor, CryptoStreamMode.Read))
						{
							bSuccess = loadData(cryptoStream);
							cryptoStream.Close();
						}
					}
				}
				else
				{
					bSuccess = loadData(fileStream);
					fileStream.Close();
				}
			}
		}
		catch (Exception)
		{
		}

		return bSuccess;
	}

	public static byte[] ReadAllBytes(string filePath, bool encrypted = false)
	{
		byte[] fileData = null;
		LoadDataFromPath(filePath, delegate(Stream input)
		{
			// Read to the end: a CryptoStream reports no Length.
			var bytes = new MemoryStream();
			input.CopyTo(bytes);
			fileData = bytes.ToArray();
			return true;
		}, encrypted);

		return fileData;
	}

	public static bool WriteAllBytes(string filePath, byte[] bytes, bool encrypted = false)
	{
		return SaveDataToPath(filePath, delegate(Stream stream)
		{
			stream.Write(bytes, 0, bytes.Length);
		}, encrypted);
	}

	public static string ReadAllText(string filePath, bool encrypted = false)
	{
		string fileData = null;
		LoadDataFromPath(filePath, delegate(Stream input)
		{
			using (StreamReader reader = new StreamReader(input))
			{
				fileData = reader.ReadToEnd();
			}
			return true;
		}, encrypted);

		return fileData;
	}

	public static bool WriteAllText(string filePath, string contents, bool encrypted = false)
	{
		return SaveDataToPath(filePath, delegate(Stream stream)
		{
			using (StreamWriter writer = new StreamWriter(stream))
			{
				writer.Write(contents);
				writer.Flush();
			}
		}, encrypted);
	}

	public static void ReadAllBytesAsync(string filePath, Action<byte[]> callback, bool encrypted = false)
	{
		byte[] fileData = null;
		// The waiter callback hands fileData to the caller after the worker releases it; fileData
		// is null if the read failed.
		ThreadPool.QueueUserWorkItem(delegate (object waiter)
		{
			fileData = Persist.ReadAllBytes(filePath, encrypted);
			Global.ReleaseWaiter(waiter as Semaphore);
		}, Global.CreateWaiter(delegate() { callback(fileData); }));
	}

	public static void ReadAllTextAsync(string filePath, Action<string> callback, bool encrypted = false)
	{
		string fileData = null;
		ThreadPool.QueueUserWorkItem(delegate(object waiter)
		{
			fileData = Persist.ReadAllText(filePath, encrypted);
			Global.ReleaseWaiter(waiter as Semaphore);
		}, Global.CreateWaiter(delegate() { callback(fileData); }));
	}

	// If length is 0 we read from offset to the end of the file.
	// If offset is 0 and length is larger than the file we read the whole file.
	public static void ReadByteRangeAsync(string filePath, int offset, int length, Action<byte[]> callback)
	{
		byte[] fileData = null;
		ThreadPool.QueueUserWorkItem(delegate (object waiter)
		{
			try
			{
				using (var fileStream = File.OpenRead(filePath))
				{
					// For example a 100 byte file with offset 40 gives maxLength 60, so length 0
					// or 80 both become 60.
					int maxLength = (int)fileStream.Length - offset;
					if (length == 0 || length > maxLength)
					{
						length = maxLength;
					}

					if (offset > 0)
					{
						fileStream.Seek(offset, SeekOrigin.Begin);
					}
					byte[] buffer = new byte[length];
					int bufferPos = 0;
					while (bufferPos < length)
					{
						int readLength = fileStream.Read(buffer, bufferPos, length-bufferPos);
						// A short or zero read stops the loop, leaving the rest of the buffer
						// zeroed rather than trimmed.
						bufferPos += readLength;
						if (readLength <= 0)
						{
							break;
						}
					}
					fileData = buffer;
					fileStream.Close();
				}
			}
			catch
			{
				// Ignore, meaning we passed through with a null fileData
			}
			Global.ReleaseWaiter(waiter as Semaphore);
		}, Global.CreateWaiter(delegate() { callback(fileData); }));
	}
}
