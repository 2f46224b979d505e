/*
 * Loads and queries a text grammar of production rules. FromResource reads a text asset and hashes
 * it with MD5. If the caller asks for a different hash, it looks for rules text with that hash
 * among the assets in the Rules resource folder, so older rule versions can be loaded by hash.
 * Parse turns each non-comment line, together with the non-empty lines after it, into a
 * ProductionRule. Each rule chooses a production either by weight or by logic conditions tested
 * against a bit set of named states. ProductionContext then walks one chosen production, emitting
 * each symbol a random number of times within its min–max range.
 */
using System.Collections.Generic;
using System.Text;
using System.IO;

using System.Security.Cryptography;

using UnityEngine;

public class ProductionRule
{
    public string symbol;
    public float probabilityTotal;
    public float[] probabilities = null;
    public ProductionLogic[] conditions = null;

    public SymbolRange[][] productions;

    private static SymbolRange[] emptyProduction = new SymbolRange[0] {};

    /// <summary>
    /// With conditions, the first condition wins if all of its requirement bits are set in state
    /// and none of its exclusion bits are. Without conditions, value is scaled by the total weight
    /// and the weights are subtracted in order. For example, weights 2, 1, 1 and value 0.6 give
    /// 2.4; 2 &lt; 2.4 leaves 0.4, and 1 &lt; 0.4 fails, so production 1 is returned.
    /// </summary>
    public SymbolRange[] GetProduction(float value, int state)
    {
        value *= probabilityTotal;

        // first check conditions
        int index = 0;
        if (conditions != null)
        {
            while (index < conditions.Length)
            {
                if ((conditions[index].requirements == (conditions[index].requirements & state)) &&
                    ((conditions[index].exclusions & state) == 0))
                {
                    return productions[index];
                }
                index++;
            }
            // Condition i belongs to production i, so a production listed after all conditioned
            // ones acts as the fallback. With no fallback, an empty production is returned.
            if (index < productions.Length)
            {
                return productions[index];
            }
            return ProductionRule.emptyProduction;
        }

        // next evaluate probabilities
        while (index < probabilities.Length - 1 && probabilities[index] < value)
        {
            value -= probabilities[index++];
        }

        return productions[index];
    }
}

public class GenerationRules
{
    public string hash;

    Dictionary<string, ProductionRule> rules;
    Dictionary<string, int> states;

    public static GenerationRules FromResource(string path, string hash = null)
    {
        string fileContents;
        string fileHash;
        GetContentsAndHashOfFile(path, out fileContents, out fileHash);

        // If no cached text matches the requested hash, the current file and its own hash are
        // used, so the returned hash can differ from the one requested.
        if (!string.IsNullOrEmpty(hash) && string.Compare(hash, fileHash) != 0)
        {
            // Try to find some cached contents that match the hash
            string oldContents;
            if (GetContentsOfCachedRules(out oldContents, hash))
            {
                fileContents = oldContents;
                fileHash = hash;
            }
        }

        var rules = new GenerationRules();
        rules.Parse(fileContents, path);
        rules.hash = fileHash;

        return rules;
    }

    static Dictionary<string, string> oldRulesCache;
    static void LoadRulesCache()
    {
        // Load all old rule variations from resources
        if (oldRulesCache == null)
        {
            // The cache is built once, on first lookup, and keyed by the MD5 hex of each asset's
            // text. Two assets with identical text make Add throw on the duplicate key.
            TextAsset[] oldRuleVariations = Resources.LoadAll<TextAsset>(Global.ResourceRoot + "/Rules");
            oldRulesCache = new Dictionary<string, string>(oldRuleVariations.Length);
            foreach (TextAsset variation in oldRuleVariations)
            {
                string hash = GetHashFromText(variation.text);
                oldRulesCache.Add(hash, variation.text);
            }
        }
    }

    public static void GetContentsAndHashOfFile(string path, out string contents, out string hash)
    {
        var asset = Resources.Load<TextAsset>(path);
        contents = asset.text;
        hash = GetHashFromText(contents);
    }

    public static bool GetContentsOfCachedRules(out string contents, string hash)
    {
        LoadRulesCache();

        if (oldRulesCache.TryGetValue(hash, out contents))
        {
            return true;
        }

        contents = null;
        return false;
    }

    /// <summary>
    /// Produces lowercase hex of the MD5 of the UTF-8 bytes, 32 characters long, used here as an
    /// identity for rule text.
    /// </summary>
    static string GetHashFromText(string fileContents)
    {
        using (MD5 md5Hash = MD5.Create())
        {
            byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(fileContents));
            var sBuilder = new StringBuilder();
            for (int i = 0; i < data.Length; ++i)
            {
                sBuilder.Append(data[i].ToString("x2"));
            }
            return sBuilder.ToString();
        }
    }

    /// <summary>
    /// Each new label gets the next bit: first 1, second 2, third 4. A repeated label gets its
    /// existing bit back. From the 33rd label on, C# masks the shift count, so 1 &lt;&lt; 32 is 1
    /// and earlier bits are reused.
    /// </summary>
    int CreateLogicState(string label)
    {
        if (states == null)
        {
            states = new Dictionary<string, int>();
        }
        else if (states.ContainsKey(label))
        {
            return states[label];
        }

        int state = 1 << states.Count;
        states.Add(label, state);
        return state;
    }

    /// <summary>
    /// Unknown flags are ignored, and the result is 0 until some parsed condition has created a
    /// state.
    /// </summary>
    public int GetLogicState(string[] flags)
    {
        if (states == null)
        {
            return 0;
        }

        int flagActuals = 0;

        int bit;
        foreach (var flag in flags)
        {
            if (states.TryGetValue(flag, out bit))
            {
                flagActuals |= bit;
            }
        }

        return flagActuals;
    }

    /// <summary>
    /// Reads one condition spread over space-separated segments from the start of symbols, ending
    /// at the segment whose last character is ')'. For example, "(a !b)" arrives as "(a" and "!b)",
    /// sets a's bit in requirements and b's bit in exclusions, and returns 2 segments consumed.
    /// Parentheses and '!' are stripped in place in the array. If no segment ends in ')', the index
    /// runs past the array and throws.
    /// </summary>
    private int ParseLogic(string[] symbols, out ProductionLogic condition)
    {
        condition.requirements = 0;
        condition.exclusions = 0;

        int index = 0;
        int offset = 0;

        if (symbols[index][offset] == '(')
        {
            offset++;
        }

        bool final = false;
        while (!final)
        {
            int symbolEnd = symbols[index].Length;

            bool exclusion = false;

            if (symbols[index][symbolEnd - 1] == ')')
            {
                final = true;
                symbolEnd--;
            }

            if (symbols[index][offset] == '!')
            {
                exclusion = true;
                offset++;
            }

            if (offset > 0 || symbolEnd < symbols[index].Length)
            {
                symbols[index] = symbols[index].Substring(offset, symbolEnd - offset);
            }

            // An empty label, as in "()", adds no state.
            if ((symbolEnd - offset) > 0)
            {
                int state = CreateLogicState(symbols[index]);

                if (!exclusion)
                {
                    condition.requirements |= state;
                }
                else
                {
                    condition.exclusions |= state;
                }
            }

            index++;
            offset = 0;
        };

        return index;
    }

    /// <summary>
    /// A rule's header line is stored verbatim as its symbol, so stray spaces become part of the
    /// key. A blank line or the end of input ends that rule's productions, and a '#' after an
    /// optional tab skips a production line.
    /// </summary>
    public void Parse(string input, string fileName)
    {
        List<ProductionRule> list = new List<ProductionRule>();

        var reader = new StringReader(input);

        int line = 0;
        string s;
        while ((s = reader.ReadLine()) != null)
        {
            line++;

            if (s.Length == 0 || s[0] == '#')
            {
                // Short circuit, line is empty or a comment
                continue;
            }

            // create production rule
            var rule = new ProductionRule();
            rule.symbol = s;
            var productions = new List<SymbolRange[]>();
            var probabilities = new List<float>();
            var conditions = new List<ProductionLogic>();

            // convert subsequent lines with a TAB to productions (TAB)%XX (TAB)Arg1 Arg2 Arg3
            s = reader.ReadLine();
            line++;
            while (!string.IsNullOrEmpty(s))
            {
                int offset = 0;
                // strip tabs if any are present in the file
                if (s[0] == '\t')
                {
                    offset++;
                }

                // if not commented
                if (s[offset] != '#')
                {
                    float prob = 1.0f;
                    var segments = s.Trim().Split(' ');
                    int index = 0;
                    // calculate probability for this production
                    if (segments[index][0] == '%')
                    {
                        // A weight written as %N is parsed with the invariant culture, so "%0.5"
                        // always reads as 0.5. Unweighted productions weigh 1.
                        prob = float.Parse(segments[index++].Substring(1), System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (segments[index][0] == '(')
                    {
                        // we're expecting to parse some logic
                        ProductionLogic condition;
                        index += ParseLogic(segments, out condition);
                        // Each condition is inserted at the index of its production. Conditioned
                        // lines must therefore come before unconditioned ones, or the insert index
                        // exceeds the list size and throws.
                        conditions.Insert(productions.Count, condition);
                    }

                    // convert remaining symbols to production
                    var symbols = new SymbolRange[segments.Length - index];
                    for (int createLoopIndex = 0; createLoopIndex < symbols.Length; createLoopIndex++)
                    {
                        int segmentOffset = index + createLoopIndex;
                        symbols[createLoopIndex].min = 1;
                        symbols[createLoopIndex].max = 1;
                        symbols[createLoopIndex].symbol = segments[segmentOffset];

                        // check for multiplicity
                        int colon = segments[segmentOffset].IndexOf(':');
                        // The colon sets the count: "tree:3" gives min = max = 3, and "tree:1-4"
                        // gives min 1 and max 4. A colon at position 0 is left as part of the
                        // symbol.
                        if (colon > 0)
                        {
                            symbols[createLoopIndex].symbol = segments[segmentOffset].Substring(0, colon);

                            // if the segment includes a : all following numbers are min and max values
                            int dash = segments[segmentOffset].IndexOf('-', colon);
                            if (dash < 0)
                            {
                                symbols[createLoopIndex].min = symbols[createLoopIndex].max = int.Parse(segments[segmentOffset].Substring(colon + 1));
                            }
                            else
                            {
                                // distinct min and max values
                                symbols[createLoopIndex].min = int.Parse(segments[segmentOffset].Substring(colon + 1, dash - colon - 1));
                                symbols[createLoopIndex].max = int.Parse(segments[segmentOffset].Substring(dash + 1));
                            }
                        }
                    }
                    productions.Add(symbols);
                    probabilities.Add(prob);
                }

                // continue to next line
                s = reader.ReadLine();
                line++;
            }
            rule.productions = productions.ToArray();
            // A rule is either conditional or weighted. Once any condition exists, probabilities
            // stays null and GetProduction takes the condition path.
            if (conditions.Count > 0)
            {
                rule.conditions = conditions.ToArray();
            }
            else
            {
                rule.probabilities = probabilities.ToArray();
                rule.probabilityTotal = 0f;
                foreach (float prob in rule.probabilities)
                {
                    rule.probabilityTotal += prob;
                }
            }
            list.Add(rule);
        }

        rules = new Dictionary<string, ProductionRule>(list.Count);
        foreach (ProductionRule rule in list)
        {
            // Duplicate rule symbols make Add throw.
            rules.Add(rule.symbol, rule);
        }
    }

    public bool TryGetRule(string symbol, out ProductionRule rule)
    {
        return rules.TryGetValue(symbol, out rule);
    }

    /// <summary>
    /// A terminal is any symbol that appears in a production but has no rule of its own.
    /// </summary>
    public HashSet<string> GetTerminalSymbolsSet()
    {
        HashSet<string> symbols = new HashSet<string>();

        foreach (var rule in rules.Values)
        {
            foreach (var production in rule.productions)
            {
                foreach (var symbol in production)
                {
                    if (!rules.ContainsKey(symbol.symbol))
                    {
                        // Terminal symbol
                        symbols.Add(symbol.symbol);
                    }
                }
            }
        }

        return symbols;
    }

    public string[] GetTerminalSymbols()
    {
        var hashset = GetTerminalSymbolsSet();
        var symbols = new string[hashset.Count];

        hashset.CopyTo(symbols);
        return symbols;
    }

    /// <summary>
    /// Starts from every rule symbol and removes each one referenced inside any production, so only
    /// unreferenced rule symbols remain.
    /// </summary>
    public HashSet<string> GetAxiomSymbolsSet()
    {
        HashSet<string> axioms = new HashSet<string>(rules.Keys);

        foreach (var rule in rules.Values)
        {
            foreach (var production in rule.productions)
            {
                foreach (var symbol in production)
                {
                    if (axioms.Contains(symbol.symbol))
                    {
                        axioms.Remove(symbol.symbol);
                    }
                }
            }
        }

        return axioms;
    }

    public HashSet<string> GetRuleSymbolsSet()
    {
        return new HashSet<string>(rules.Keys);
    }

    public string[] GetAxiomSymbols()
    {
        var hashset = GetAxiomSymbolsSet();
        var symbols = new string[hashset.Count];

        hashset.CopyTo(symbols);
        return symbols;
    }

    /// <summary>
    /// Recurses through every symbol a rule can produce. It returns false as soon as a reachable
    /// rule has more than one weighted production; conditional rules are not counted as choices. A
    /// cycle of rules that reference each other recurses without end.
    /// </summary>
    public bool RuleIsDeterministic(string symbol)
    {
        ProductionRule currentRule;
        if (!TryGetRule(symbol, out currentRule))
        {
            // no rule, so it is deterministic
            return true;
        }

        if (currentRule.probabilities != null && currentRule.probabilities.Length > 1)
        {
            // This rule has more than 1 production rule it may pick, so it doesn't
            // hold true.
            return false;
        }

        foreach (var production in currentRule.productions)
        {
            foreach (var item in production)
            {
                if (!RuleIsDeterministic(item.symbol))
                {
                    return false;
                }
            }
        }

        return true;
    }
}

/// <summary>
/// Holds the read position within one production, plus how many copies of the current entry were
/// drawn and how many have been emitted so far.
/// </summary>
public class ProductionContext
{
    public SymbolRange[] production;
    public int current;
    public int toProduce;
    public int produced;

    public ProductionContext(SymbolRange[] prod)
    {
        production = prod;
        current = 0;
        produced = 0;
        toProduce = 0;
    }

    /// <summary>
    /// On the first emission of each entry, draws a count in [min, max]; Next excludes its upper
    /// bound, hence the + 1. It emits the entry that many times and then moves on, and a drawn
    /// count of 0 skips the entry. For [a:2, b] it returns a, a, then b with out_isTail true, and
    /// afterwards null with out_isTail true.
    /// </summary>
    public string GetNextSymbol(System.Random rng, out bool out_isTail)
    {
        while (current < production.Length)
        {
            if (produced == 0)
            {
                toProduce = rng.Next(production[current].min, production[current].max + 1);
            }
            if (produced >= toProduce)
            {
                current++;
                produced = 0;
            }
            else
            {
                produced++;

                out_isTail = produced >= toProduce && (current + 1 >= production.Length);
                return production[current].symbol;
            }
        }

        out_isTail = true;
        return null;
    }
}
