using System.Collections.Generic;

/// <summary>
/// The player's mission stats as GameServices keeps them: changes are queued as stat mods and
/// applied at the next refresh or round end.
/// </summary>
public class StatsCollection
{
	internal StatsCollection(Dictionary<string, GameServices.UserStat> stats)
	{
	}

	/// <summary>
	/// Going through the queue keeps the derived per-round, days and day-streak stats and the
	/// mission checks in step with the stat.
	/// </summary>
	public void Add(string name, int value)
	{
		GameServices.AddStatMod(name, GameServices.StatOp.Add, value);
	}

	public void Set(string name, int value)
	{
		GameServices.AddStatMod(name, GameServices.StatOp.Set, value);
	}
}
