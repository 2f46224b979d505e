using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A piece of the generated world: runs the generate and tear-down handlers its props register and
/// tells where the next piece attaches. Props inside a section register with it when they are
/// enabled; Generate runs their handlers once with a random source seeded for this section, and
/// TearDown runs the others and lets all go, so a section that is enabled again registers afresh.
/// </summary>
public class WorldSection : MonoBehaviour
{
	/// <summary>
	/// Raised when the builder has placed a section in the world, so score markers can stand on it.
	/// </summary>
	public static event Action<WorldSection> AddScoreMarker;

	/// <summary>
	/// Rows, gridSize apart (2 by default), that a prop field without its own area fills along this section.
	/// </summary>
	public int sectionSteps;

	/// <summary>
	/// The section placed just before this one, or null when there is none or it has been torn down.
	/// </summary>
	[NonSerialized]
	public WorldSection previous;

	private List<Action<System.Random>> generateHandlers = new List<Action<System.Random>>();
	private List<Action> tearDownHandlers = new List<Action>();
	private Transform endPoint;

	public void OnGenerate(Action<System.Random> handler)
	{
		generateHandlers.Add(handler);
	}

	public void OnTearDown(Action handler)
	{
		tearDownHandlers.Add(handler);
	}

	/// <summary>
	/// The child "EndPoint", where the next section attaches.
	/// </summary>
	public Transform GetEndPoint()
	{
		if (endPoint == null)
		{
			endPoint = transform.Find("EndPoint");
		}
		return endPoint;
	}

	public void Generate(int seed)
	{
		var rng = new System.Random(seed);
		// Counted each pass, so handlers registered while generating (spawners inside a spawned
		// prop) run in the same pass with the same random source.
		for (int i = 0; i < generateHandlers.Count; i++)
		{
			generateHandlers[i](rng);
		}
		generateHandlers.Clear();
	}

	public void TearDown()
	{
		for (int i = 0; i < tearDownHandlers.Count; i++)
		{
			tearDownHandlers[i]();
		}
		tearDownHandlers.Clear();
		generateHandlers.Clear();
	}

	/// <summary>
	/// Called by the builder once the section stands at its place: links it to the one before,
	/// generates it and announces it.
	/// </summary>
	public void Place(WorldSection previousSection, int seed)
	{
		previous = previousSection;
		Generate(seed);
		if (AddScoreMarker != null)
		{
			AddScoreMarker(this);
		}
	}
}
