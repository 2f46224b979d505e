/*
 * Expands an axiom through the production rules depth-first, using a stack of contexts, and yields
 * one terminal symbol per call. A symbol that has a rule is replaced by a new context for a
 * production chosen with a fresh draw in [0, 1) and the logic state. A symbol without a rule is
 * returned.
 */
using System;
using System.Collections.Generic;

public class SequenceProducer
{
	private Random rng;
	private int state;
	private GenerationRules rules;
	private Stack<ProductionContext> contextStack;
	
	public SequenceProducer(GenerationRules rules, string axiom, Random nrng = null, int state = 0)
	{
		if (nrng == null)
			rng = new Random();
		else
			rng = nrng;
		this.rules = rules;
		this.state = state;

		contextStack = new Stack<ProductionContext>();

		ProductionRule rule;
		// An axiom with no rule leaves the stack empty, so GetNextSymbol returns null at once.
		if (rules.TryGetRule(axiom, out rule))
		{
			contextStack.Push(new ProductionContext(rule.GetProduction((float)rng.NextDouble(), this.state)));
		}
	}

	public void Reset(string axiom, System.Random nrng)
	{
		rng = nrng;
		contextStack.Clear();
		ProductionRule rule;
		if (rules.TryGetRule(axiom, out rule))
		{
			contextStack.Push(new ProductionContext(rule.GetProduction((float)rng.NextDouble(), state)));
		}
	}

	public string GetNextSymbol()
	{
		string nextSymbol;
		while (contextStack.Count > 0)
		{
			bool exhausted;
			nextSymbol = contextStack.Peek().GetNextSymbol(rng, out exhausted);
			// A context's last symbol comes back with exhausted set, so the context is popped
			// before that symbol is expanded or returned.
			if (exhausted)
			{
				contextStack.Pop();
				if (nextSymbol == null)
					continue;
			}
			
			ProductionRule rule;
			if (rules.TryGetRule(nextSymbol, out rule))
			{
				contextStack.Push(new ProductionContext(rule.GetProduction((float)rng.NextDouble(), state)));
			}
			else
			{
				return nextSymbol;
			}
		}
		return null;
	}
}
