using System.IO;

/// <summary>
/// The world a replay was recorded in: the world builder's seed and its two rule sets' hashes.
/// </summary>
public class WorldBuilderRecordingInfo
{
	public int seed = -1;
	public string rulesHash;
	public string propRulesHash;

	public void Write(BinaryWriter bin)
	{
		bin.Write(seed);
		bin.Write(rulesHash);
		bin.Write(propRulesHash);
	}

	public void Read(BinaryReader bin)
	{
		seed = bin.ReadInt32();
		rulesHash = bin.ReadString();
		propRulesHash = bin.ReadString();
	}

	/// <summary>
	/// The world can be rebuilt when each hash names the world builder's current rules or an older
	/// variant kept in the rules cache.
	/// </summary>
	public bool VerifyRulesCanLoad()
	{
		return CanLoad(rulesHash, WorldBuilder.GetRules()) && CanLoad(propRulesHash, WorldBuilder.GetPropRules());
	}

	static bool CanLoad(string hash, GenerationRules current)
	{
		string contents;
		return hash == current.hash || GenerationRules.GetContentsOfCachedRules(out contents, hash);
	}
}
