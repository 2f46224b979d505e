/*
 * Keeps a player's mission, stat and rank progress. Initialize loads mission definitions (ranks,
 * rewards, achievement sets, stat names and localised text) from a JSON resource, and loads or
 * creates a binary per-user save. Callers queue stat changes with AddStatMod. ApplyStatMods runs
 * at round end or on RefreshStats; it drains the queue into the user's stats and derived
 * per-round, days and day-streak stats, then ProcessAchievements checks conditions and rank
 * thresholds and raises completion, rank-up and grant events. All methods share the static
 * config_, user_ and queue, so Initialize must run first; EndRound saves the user, and the stub
 * methods report localised progress through caller callbacks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using MiniJSON;
using UnityEngine;

public static class GameServices
{
    /// <summary>
    /// Enum.Parse matches a condition's "comparison" string against these names exactly and
    /// case-sensitively, so config text must use these spellings.
    /// </summary>
    private enum Comparison
    {
        Equal,
        NotEqual,
        Greater,
        GreaterEqual,
        Less,
        LessEqual
    }

    /// <summary>
    /// Set overwrites the stat's value with the amount and Add adds the amount to it. ApplyStatMods
    /// applies the same op to the base stat and, during an active round, to its _per_round
    /// companion.
    /// </summary>
    internal enum StatOp
    {
        Set,
        Add
    }

    /// <summary>
    /// Chooses which period key ProcessAchievements stores for a completed set and compares on
    /// later calls. Once is the default when config gives none, and its completions are kept until
    /// the set's end time passes.
    /// </summary>
    private enum Recurs
    {
        Once,
        Daily,
        Weekly,
        Monthly
    }

    /// <summary>
    /// Whole saved user record. Save writes it and the reader constructor reads it in this order:
    /// magic, version byte, uuid, rank id, round counter, active flag, stat count with named stats,
    /// set count with named sets, then last-processed ticks.
    /// </summary>
    private class User
    {
        private const uint Magic = 0xFA117800;
        private const byte Version = 1;
        public string uuid_;
        public string rankId_;
        /// <summary>
        /// Round counter raised by StartRound. _per_round stats store it in roundDay_ to tell
        /// whether an update belongs to the current round.
        /// </summary>
        public long round_;
        public bool roundActive_;
        public Dictionary<string, UserStat> stats_;
        public Dictionary<string, UserAchSet> achs_;
        public DateTime lastProcessed_;

        public User()
        {
            uuid_ = new System.Guid().ToString("N");
            stats_ = new Dictionary<string, UserStat>();
            achs_ = new Dictionary<string, UserAchSet>();
        }

        /// <summary>
        /// On a wrong magic number or an unknown version this returns without throwing, leaving
        /// empty dictionaries and null ids. Only a truncated or malformed stream throws from the
        /// reads.
        /// </summary>
        public User(BinaryReader reader)
        {
            stats_ = new Dictionary<string, UserStat>();
            achs_ = new Dictionary<string, UserAchSet>();
            uint magic = reader.ReadUInt32();
            if (magic != Magic)
            {
                // bad file
                return;
            }
            byte version = reader.ReadByte();
            switch (version)
            {
                case 1: LoadV1(reader); break;
                default:
                    // bad file
                    break;
            }
        }

        private void LoadV1(BinaryReader reader)
        {
            uuid_ = reader.ReadString();
            rankId_ = reader.ReadString();
            round_ = reader.ReadInt64();
            roundActive_ = reader.ReadBoolean();
            int len = reader.ReadInt32();
            for (int i = 0; i < len; ++i)
            {
                string name = reader.ReadString();
                stats_[name] = new UserStat(reader);
            }
            len = reader.ReadInt32();
            for (int i = 0; i < len; ++i)
            {
                string name = reader.ReadString();
                achs_[name] = new UserAchSet(reader);
            }
            // The file stores raw ticks, so the DateTime kind is set to UTC here rather than read
            // from the file.
            lastProcessed_ = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
        }

        /// <summary>
        /// Fields must be written in exactly the order LoadV1 reads them. Strings use
        /// BinaryWriter's length-prefixed encoding, which BinaryReader.ReadString expects.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.Write(Magic);
            writer.Write(Version);
            writer.Write(uuid_);
            writer.Write(rankId_);
            writer.Write(round_);
            writer.Write(roundActive_);
            writer.Write(stats_.Count);
            foreach (var pair in stats_)
            {
                writer.Write(pair.Key);
                pair.Value.Save(writer);
            }
            writer.Write(achs_.Count);
            foreach (var pair in achs_)
            {
                writer.Write(pair.Key);
                pair.Value.Save(writer);
            }
            writer.Write(lastProcessed_.Ticks);
        }
    }

    /// <summary>
    /// Completed achievements of one set, keyed by achievement id, plus the period key (day, week
    /// or month number) stored when the record was created. ProcessAchievements compares that key
    /// to decide whether a recurring set has rolled over.
    /// </summary>
    private class UserAchSet
    {
        private const byte Version = 2;
        public Dictionary<string, UserAch> achs_;
        public long dayWeekMonth_;

        public UserAchSet()
        {
            achs_ = new Dictionary<string, UserAch>();
        }

        /// <summary>
        /// Format version 1 stored the period key as a 32-bit int and version 2 as a 64-bit long.
        /// Save always writes version 2, so a version 1 record is rewritten in the new layout on
        /// the next save. An unknown version reads nothing further.
        /// </summary>
        public UserAchSet(BinaryReader reader)
        {
            achs_ = new Dictionary<string, UserAch>();
            var v = reader.ReadByte();
            switch (v)
            {
                case 1: LoadV1(reader); break;
                case 2: LoadV2(reader); break;
            }
        }

        private void LoadV1(BinaryReader reader)
        {
            int len = reader.ReadInt32();
            for (int i = 0; i < len; ++i)
            {
                string name = reader.ReadString();
                achs_[name] = new UserAch(reader);
            }
            dayWeekMonth_ = reader.ReadInt32();
        }

        private void LoadV2(BinaryReader reader)
        {
            int len = reader.ReadInt32();
            for (int i = 0; i < len; ++i)
            {
                string name = reader.ReadString();
                achs_[name] = new UserAch(reader);
            }
            dayWeekMonth_ = reader.ReadInt64();
        }

        public void Save(BinaryWriter writer)
        {
            writer.Write(Version);
            writer.Write(achs_.Count);
            foreach (var pair in achs_)
            {
                writer.Write(pair.Key);
                pair.Value.Save(writer);
            }
            writer.Write(dayWeekMonth_);
        }
    }

    /// <summary>
    /// Record of one completed achievement; its only data is the UTC completion time set by
    /// ProcessAchievements.
    /// </summary>
    private class UserAch
    {
        private const byte Version = 1;
        public DateTime date_;

        public UserAch() {}

        public UserAch(BinaryReader reader)
        {
            byte version = reader.ReadByte();
            switch (version)
            {
                case 1: LoadV1(reader); break;
                default:
                    // bad file
                    break;
            }
        }

        private void LoadV1(BinaryReader reader)
        {
            date_ = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
        }

        public void Save(BinaryWriter writer)
        {
            writer.Write(Version);
            writer.Write(date_.Ticks);
        }
    }

    /// <summary>
    /// One named numeric stat; value_ is the counter. roundDay_ holds a day key (UTC ticks divided
    /// by ticks per day) for base, _days and _day_streak stats, and a round number for _per_round
    /// stats.
    /// </summary>
    internal class UserStat
    {
        private const byte Version = 1;
        public long value_;
        public long roundDay_;

        public UserStat() { }

        public UserStat(BinaryReader reader)
        {
            byte version = reader.ReadByte();
            switch (version)
            {
                case 1: LoadV1(reader); break;
                default:
                    // bad file
                    break;
            }
        }

        private void LoadV1(BinaryReader reader)
        {
            value_ = reader.ReadInt64();
            roundDay_ = reader.ReadInt64();
        }

        public void Save(BinaryWriter writer)
        {
            writer.Write(Version);
            writer.Write(value_);
            writer.Write(roundDay_);
        }
    }

    /// <summary>
    /// Parsed mission definitions. Initialize builds them once from the JSON resource, and every
    /// other method reads them through the static config_.
    /// </summary>
    private class Config
    {
        public List<Rank> ranks_;
        public List<Reward> rewards_;
        public List<AchievementSet> achSets_;
        public List<string> stats_;
        public Localisation loc_;

        public Config()
        {
            ranks_ = new List<Rank>();
            rewards_ = new List<Reward>();
            achSets_ = new List<AchievementSet>();
            stats_ = new List<string>();
            loc_ = new Localisation();
        }

        /// <summary>
        /// Each section is optional and leaves its list empty when absent, and a section of the
        /// wrong JSON type throws InvalidCastException from the casts. Ranks must stay parsed
        /// before achievement sets: the Achievement constructor expands a single "reward" into one
        /// reward per rank through GetRankCount, which reads the static config_. For the same
        /// reason, Initialize assigns config_ before calling this.
        /// </summary>
        public void Setup(IDictionary<string, object> dict)
        {
            object val;
            if (dict.TryGetValue("ranks", out val))
            {
                foreach (var obj in (IList<object>)val)
                {
                    ranks_.Add(new Rank((IDictionary<string, object>)obj));
                }
            }
            if (dict.TryGetValue("rewards", out val))
            {
                foreach (var obj in (IList<object>)val)
                {
                    rewards_.Add(new Reward((IDictionary<string, object>)obj));
                }
            }
            if (dict.TryGetValue("achSets", out val))
            {
                foreach (var obj in (IList<object>)val)
                {
                    achSets_.Add(new AchievementSet((IDictionary<string, object>)obj));
                }
            }
            if (dict.TryGetValue("stats", out val))
            {
                foreach (var obj in (IList<object>)val)
                {
                    stats_.Add((string)obj);
                }
            }
            // With no loc section the table is empty, so every lookup in the stub and event code
            // falls back to Translation.Get.
            if (dict.TryGetValue("loc", out val))
            {
                loc_ = new Localisation((IDictionary<string, object>)val);
            }
            else
            {
                loc_ = new Localisation();
            }
        }

        /// <summary>
        /// Builds the same top-level keys Setup reads, filling each section from its items' own
        /// ToDictionary.
        /// </summary>
        public IDictionary<string, object> ToDictionary()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            List<IDictionary<string, object>> list = new List<IDictionary<string, object>>();
            foreach (var rank in ranks_)
            {
                list.Add(rank.ToDictionary());
            }
            dict["ranks"] = list;
            list = new List<IDictionary<string, object>>();
            foreach (var rew in rewards_)
            {
                list.Add(rew.ToDictionary());
            }
            dict["rewards"] = list;
            list = new List<IDictionary<string, object>>();
            foreach (var ach in achSets_)
            {
                list.Add(ach.ToDictionary());
            }
            dict["achSets"] = list;
            var stats = new List<string>();
            foreach (var stat in stats_)
            {
                stats.Add(stat);
            }
            dict["stats"] = stats;
            dict["loc"] = loc_.ToDictionary();
            return dict;
        }
    }

    /// <summary>
    /// One step of the rank ladder, ordered by list position. ProcessAchievements promotes the user
    /// when their value of stat_ reaches value_, and grants rewardId_ with qty_ on reaching it.
    /// </summary>
    private class Rank
    {
        public string id_;
        public string title_;
        public string desc_;
        public string stat_;
        public long value_;
        public string rewardId_;
        public long qty_;
        public string image_;
        /// <summary>
        /// Scales the quantity of an achievement's single "reward" entry for this rank; it stays 1
        /// when config gives no multiplier.
        /// </summary>
        public double multiplier = 1d;

        public Rank() { }

        public Rank(IDictionary<string, object> dict)
        {
            object val;
            if (dict.TryGetValue("id", out val))
                id_ = (string)val;
            if (dict.TryGetValue("title", out val))
                title_ = (string)val;
            if (dict.TryGetValue("desc", out val))
                desc_ = (string)val;
            if (dict.TryGetValue("stat", out val))
                stat_ = (string)val;
            if (dict.TryGetValue("value", out val))
                value_ = (long)val;
            if (dict.TryGetValue("rewardId", out val))
                rewardId_ = (string)val;
            if (dict.TryGetValue("qty", out val))
                qty_ = (long)val;
            if (dict.TryGetValue("image", out val))
                image_ = (string)val;
            if (dict.TryGetValue("multiplier", out val))
            {
                this.multiplier = Convert.ToDouble(val);
                // Static flag that becomes true once any rank in config has a multiplier key;
                // nothing in this class sets it back to false.
                usingRankingMultiplier = true;
            }
        }

        public IDictionary<string, object> ToDictionary()
        {
            return new Dictionary<string, object>() {
                { "id", id_ },
                { "title", title_ },
                { "desc", desc_ },
                { "stat", stat_ },
                { "value", value_ },
                { "rewardId", rewardId_ },
                { "qty", qty_ },
                { "image", image_ },
            };
        }
    }

    /// <summary>
    /// Reward definition kept in Config.rewards_; only its id and title key are read from config.
    /// </summary>
    private class Reward
    {
        public string id_;
        public string title_;

        public Reward() { }

        public Reward(IDictionary<string, object> dict)
        {
            object val;
            if (dict.TryGetValue("id", out val))
                id_ = (string)val;
            if (dict.TryGetValue("title", out val))
                title_ = (string)val;
        }

        public IDictionary<string, object> ToDictionary()
        {
            return new Dictionary<string, object>() {
                { "id", id_ },
                { "title", title_ }
            };
        }
    }

    /// <summary>
    /// Group of achievements that is active only while the current UTC time lies between starts_
    /// and ends_ inclusive. Its completions reset according to recurs_.
    /// </summary>
    private class AchievementSet
    {
        public string id_;
        public string name_;
        public DateTime starts_;
        public DateTime ends_;
        public Recurs recurs_;
        public List<Achievement> achievements_;

        public AchievementSet()
        {
            achievements_ = new List<Achievement>();
        }

        public AchievementSet(IDictionary<string, object> dict)
        {
            achievements_ = new List<Achievement>();
            object val;
            if (dict.TryGetValue("id", out val))
                id_ = (string)val;
            if (dict.TryGetValue("name", out val))
                name_ = (string)val;
            // A missing key, or a string TryParse cannot read, leaves DateTime.MinValue. A missing
            // end therefore makes the set never active, and a missing start puts no lower bound on
            // it.
            if (dict.TryGetValue("starts", out val))
                DateTime.TryParse((string)val, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out starts_);
            if (dict.TryGetValue("ends", out val))
                DateTime.TryParse((string)val, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out ends_);
            // Enum.Parse throws on a name that is not in Recurs; without the key the set defaults
            // to Once.
            if (dict.TryGetValue("recurs", out val))
                recurs_ = (Recurs)Enum.Parse(typeof(Recurs), (string)val);
            if (dict.TryGetValue("achievements", out val))
            {
                achievements_ = new List<Achievement>();
                foreach (var obj in (IList<object>)val)
                {
                    achievements_.Add(new Achievement((IDictionary<string, object>)obj));
                }
            }
        }

        public IDictionary<string, object> ToDictionary()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict["id"] = id_;
            dict["name"] = name_;
            // The round-trip "o" format keeps the full date and time, so the constructor's
            // TryParse can read the value back.
            dict["starts"] = starts_.ToString("o", CultureInfo.InvariantCulture);
            dict["ends"] = ends_.ToString("o", CultureInfo.InvariantCulture);
            dict["recurs"] = recurs_.ToString();
            List<IDictionary<string, object>> list = new List<IDictionary<string, object>>();
            foreach (var ach in achievements_)
            {
                list.Add(ach.ToDictionary());
            }
            dict["achievements"] = list;
            return dict;
        }
    }

    /// <summary>
    /// One achievement. It completes when all its conditions hold and then grants the rewards
    /// listed for the user's current rank.
    /// </summary>
    private class Achievement
    {
        public string id_;
        public string title_;
        public string desc_;
        public List<Condition> conditions_;
        public List<AchReward> rewards_;
        public string image_;

        public Achievement()
        {
            conditions_ = new List<Condition>();
            rewards_ = new List<AchReward>();
        }

        public Achievement(IDictionary<string, object> dict)
        {
            conditions_ = new List<Condition>();
            rewards_ = new List<AchReward>();
            object val;
            if (dict.TryGetValue("id", out val))
                id_ = (string)val;
            if (dict.TryGetValue("title", out val))
                title_ = (string)val;
            if (dict.TryGetValue("desc", out val))
                desc_ = (string)val;
            if (dict.TryGetValue("conditions", out val))
            {
                foreach (var obj in (IList<object>)val)
                {
                    conditions_.Add(new Condition((IDictionary<string, object>)obj));
                }
            }
            if (dict.TryGetValue("rewards", out val))
            {
                foreach (var obj in (IList<object>)val)
                {
                    rewards_.Add(new AchReward((IDictionary<string, object>)obj));
                }
            }
            // The single "reward" form becomes one AchReward per configured rank, with the
            // quantity scaled by that rank's multiplier and truncated toward zero. For example,
            // qty 10 with multipliers 1 and 1.5 gives 10 for the first rank and 15 for the second.
            // These are appended after any explicit "rewards" entries.
            if (dict.TryGetValue("reward", out val))
            {
                var objDict = (IDictionary<string, object>)val;
                object obj;
                long qty = 0;
                string rewardId = "";
                if (objDict.TryGetValue("qty", out obj))
                    qty = (long)obj;
                if (objDict.TryGetValue("rewardId", out obj))
                    rewardId = (string)obj;
                // Reads the ranks through the static config_, so config_ must already hold parsed
                // ranks when this constructor runs.
                for (int x = 0; x < GetRankCount(); x++)
                {
                    rewards_.Add(new AchReward(GetRankID(x), rewardId, (long)((double)qty * GetRankMultiplier(x))));
                }
            }
            if (dict.TryGetValue("image", out val))
                image_ = (string)val;
        }

        /// <summary>
        /// Rewards are written in the expanded per-rank form, so a source "reward" entry comes back
        /// as part of the "rewards" list.
        /// </summary>
        public IDictionary<string, object> ToDictionary()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict["id"] = id_;
            dict["title"] = title_;
            dict["desc"] = desc_;
            List<IDictionary<string, object>> list = new List<IDictionary<string, object>>();
            foreach (var cond in conditions_)
            {
                list.Add(cond.ToDictionary());
            }
            dict["conditions"] = list;
            list = new List<IDictionary<string, object>>();
            foreach (var reward in rewards_)
            {
                list.Add(reward.ToDictionary());
            }
            dict["rewards"] = list;
            dict["image"] = image_;
            return dict;
        }
    }

    /// <summary>
    /// One test of a user stat against value_. Every condition of an achievement must hold for it
    /// to complete, and a stat the user has never recorded fails.
    /// </summary>
    private class Condition
    {
        public string stat_;
        public Comparison comparison_;
        public long value_;

        public Condition() { }

        public Condition(IDictionary<string, object> dict)
        {
            object val;
            if (dict.TryGetValue("stat", out val))
                stat_ = (string)val;
            if (dict.TryGetValue("comparison", out val))
                comparison_ = (Comparison)Enum.Parse(typeof(Comparison), (string)val);
            if (dict.TryGetValue("value", out val))
                value_ = (long)val;
        }

        public IDictionary<string, object> ToDictionary()
        {
            return new Dictionary<string, object>() {
                { "stat", stat_ },
                { "comparison", comparison_.ToString() },
                { "value", value_ }
            };
        }
    }

    /// <summary>
    /// Reward that goes to users whose rank id equals rankId_ when the achievement completes.
    /// </summary>
    private class AchReward
    {
        public string rankId_;
        public string rewardId_;
        public long qty_;

        public AchReward()
        {
        }

        public AchReward(IDictionary<string, object> dict)
        {
            object val;
            if (dict.TryGetValue("rankId", out val))
                rankId_ = (string)val;
            if (dict.TryGetValue("rewardId", out val))
                rewardId_ = (string)val;
            if (dict.TryGetValue("qty", out val))
                qty_ = (long)val;

        }

        public AchReward(string rankId, string rewardId, long qty)
        {
            this.rankId_ = rankId;
            this.rewardId_ = rewardId;
            this.qty_ = qty;
        }

        public IDictionary<string, object> ToDictionary()
        {
            return new Dictionary<string, object>() {
                { "rankId", rankId_ },
                { "rewardId", rewardId_ },
                { "qty", qty_ }
            };
        }
    }

    /// <summary>
    /// Per-language text tables, keyed the same way as Translation.Language. Lookups use
    /// Translation.Get when the current language has no table.
    /// </summary>
    private class Localisation
    {
        public Dictionary<string, Language> langs_;

        public Localisation()
        {
            langs_ = new Dictionary<string, Language>();
        }

        public Localisation(IDictionary<string, object> dict)
        {
            langs_ = new Dictionary<string, Language>();
            langs_ = new Dictionary<string, Language>();
            foreach (var pair in dict)
            {
                langs_[pair.Key] = new Language((IDictionary<string, object>)pair.Value);
            }
        }

        public IDictionary<string, object> ToDictionary()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            foreach (var lang in langs_)
            {
                dict[lang.Key] = lang.Value.ToDictionary();
            }
            return dict;
        }
    }

    private class Language
    {
        public Dictionary<string, string> text_;

        public Language()
        {
            text_ = new Dictionary<string, string>();
        }

        /// <summary>
        /// Each value must be a JSON string; any other type makes the cast throw.
        /// </summary>
        public Language(IDictionary<string, object> dict)
        {
            text_ = new Dictionary<string, string>();
            foreach (var pair in dict)
            {
                text_[pair.Key] = (string)pair.Value;
            }
        }

        public IDictionary<string, object> ToDictionary()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            foreach (var text in text_)
            {
                dict[text.Key] = text.Value;
            }
            return dict;
        }

        /// <summary>
        /// A missing token comes back wrapped in bracket markers instead of throwing, so
        /// untranslated keys stay visible in the returned text.
        /// </summary>
        public string Get(string token)
        {
            string val;
            if (!text_.TryGetValue(token, out val))
            {
                val = "!![[ " + token + " ]]!!";
            }
            return val;
        }
    }

    /// <summary>
    /// Pending change queued by AddStatMod and consumed in order by ApplyStatMods.
    /// </summary>
    private class StatMod
    {
        public string name_;
        public StatOp op_;
        public long amount_;
    }

    /// <summary>
    /// Resource name of the mission definitions, loaded under Global.ResourceRoot.
    /// </summary>
    private const string MissionsFilename = "missions.json";
    /// <summary>
    /// Base name of the save file; Initialize and Save append .dat, .tmp and .old when calling
    /// Persist.
    /// </summary>
    private const string UserFileName = "user-missions";
    public static bool usingRankingMultiplier = false;

    /// <summary>
    /// Shared state created by Initialize. Every method that touches config, the user or the queue
    /// assumes Initialize has run.
    /// </summary>
    private static Config config_;
    private static StatsCollection statsCollection_;
    private static User user_;
    private static Queue<StatMod> statMods_;

    /// <summary>
    /// The index is a rank's position in config, and an index out of range throws
    /// ArgumentOutOfRangeException. These helpers run during Config.Setup, while achievements are
    /// being parsed.
    /// </summary>
    public static float GetRankMultiplier(int rank)
    {
        return (float)config_.ranks_[rank].multiplier;
    }

    public static string GetRankID(int rank)
    {
        return config_.ranks_[rank].id_;
    }

    public static int GetRankCount()
    {
        return config_.ranks_.Count;
    }

    public static event Action OnServiceAvailabilityChanged;
    public static event Action<string, long> OnGrantDigitalProductItem;
    public static event Action<string,string,string,string> onMissionComplete;
    public static event Action<string,string,string,string> onRankUp;

    /// <summary>
    /// Always true; nothing here changes it.
    /// </summary>
    public static bool Available
    {
        get { return true; }
    }

    public static StatsCollection Stats
    {
        get { return statsCollection_; }
    }

    /// <summary>
    /// The order matters. The queue exists before anything is queued, and config_ is assigned
    /// before Setup so achievement parsing can reach the ranks. The user is loaded before the
    /// logged_in mod is queued and before the stats wrapper is built from its stats.
    /// </summary>
    public static void Initialize(string gameId)
    {
        statMods_ = new Queue<StatMod>();
        var json = LoadResourceJson(MissionsFilename);
        if (!string.IsNullOrEmpty(json))
        {
            var cfg = Json.Deserialize(json) as IDictionary<string, object>;
            config_ = new Config();
            config_.Setup(cfg);
        }
        var path = Application.persistentDataPath + "/" + UserFileName;
        // The callback turns any exception from reading into false, and when the load call returns
        // false the user is treated as new. A stream with a wrong magic number does not throw, so
        // it counts as loaded.
        if (!Persist.LoadDataOrBackup(path + ".dat", path + ".tmp", path + ".old",
            (s) =>
            {
                try
                {
                    user_ = new User(new BinaryReader(s));
                }
                catch
                {
                    return false;
                }
                return true;
            }, true))
        {
            // first time load
            user_ = new User();
            // A new user starts at the first rank in config order, so config must hold at least
            // one rank here.
            user_.rankId_ = config_.ranks_[0].id_;
            // Seeds the new user's stats before any queued mod runs.
            ImportFromAdColony();
        }
        // This is only queued; it reaches the stats on the next ApplyStatMods, at round end or on
        // RefreshStats.
        AddStatMod("logged_in", StatOp.Add, 1);
        statsCollection_ = new StatsCollection(user_.stats_);
    }

    /// <summary>
    /// Serialises the whole user into memory first and then hands the finished bytes to Persist, so
    /// the write callback only copies a complete buffer.
    /// </summary>
    public static void Save()
    {
        var memory = new MemoryStream();
        using (var writer = new BinaryWriter(memory))
        {
            user_.Save(writer);
            var bytes = new byte[memory.Length];
            memory.Position = 0;
            // Writing left the stream at its end, so Position is rewound to 0 before the bytes are
            // read back.
            memory.Read(bytes, 0, (int)memory.Length);
            var path = Application.persistentDataPath + "/" + UserFileName;
            Persist.SaveDataWithBackup(path + ".dat", path + ".tmp", path + ".old",
                (s) =>
                {
                    s.Write(bytes, 0, bytes.Length);
                }, true);
        }
    }
    
    /// <summary>
    /// Returns null when the resource is missing, which Initialize treats as having no config.
    /// </summary>
    private static string LoadResourceJson(string filename)
    {
        var text = Resources.Load<TextAsset>(Global.ResourceRoot + "/" + filename);
        if (text != null)
        {
            return text.text;
        }
        return null;
    }

    /// <summary>
    /// Copies each stat from DraranorCompass.GetStats into the user's stats. _per_round entries get
    /// roundDay_ 0, which differs from every round StartRound begins (1 or more), so the first mod
    /// in a round restarts them. Other stats get today's day key. Dictionary.Add throws on a key
    /// already present, so this expects the fresh user's empty stats.
    /// </summary>
    public static void ImportFromAdColony()
    {
        var stats = DraranorCompass.GetStats();
        if (stats != null)
        {
            var now = DateTime.UtcNow;
            long day = now.Ticks / TimeSpan.TicksPerDay;
            foreach (var stat in stats)
            {
                UserStat userStat = new UserStat();
                userStat.value_ = stat.Value;
                userStat.roundDay_ = stat.Key.EndsWith("_per_round") ? 0 : day;
                user_.stats_.Add(stat.Key, userStat);
            }
        }
    }

    /// <summary>
    /// An unfinished round is ended first, which applies its mods and saves, before the counter
    /// moves on. _per_round stats notice the new round because their roundDay_ no longer equals
    /// round_.
    /// </summary>
    public static void StartRound()
    {
        if (user_.roundActive_)
        {
            EndRound();
        }
        user_.round_++;
        user_.roundActive_ = true;
    }

    /// <summary>
    /// Does nothing when no round is active. The rounds mod is applied while roundActive_ is still
    /// true, so it also counts in rounds_per_round. The flag is cleared only afterwards, then the
    /// user is saved.
    /// </summary>
    public static void EndRound()
    {
        if (user_.roundActive_)
        {
            AddStatMod("rounds", StatOp.Add, 1);
            ApplyStatMods();
            user_.roundActive_ = false;
            Save();
        }
    }

    /// <summary>
    /// Applies queued mods and checks achievements and ranks without ending the round or saving.
    /// </summary>
    public static void RefreshStats()
    {
        ApplyStatMods();
    }

    /// <summary>
    /// Nothing changes until ApplyStatMods drains the queue. Initialize creates the queue, so it
    /// must run first.
    /// </summary>
    internal static void AddStatMod(string stat, StatOp op, long amount)
    {
        statMods_.Enqueue(new StatMod { name_ = stat, op_ = op, amount_ = amount });
    }


    /// <summary>
    /// Drains mods in queue order. Each mod on stat X also keeps X_per_round, X_days and
    /// X_day_streak up to date, creating them empty if absent. Achievements and ranks are checked
    /// once, after the whole queue. Mods that ProcessAchievements itself queues, such as
    /// achievements_completed, stay queued until the next call.
    /// </summary>
    private static void ApplyStatMods()
    {
        var now = DateTime.UtcNow;
        // Whole UTC days since the epoch of DateTime, the same key ProcessAchievements uses, so
        // stats stamped by either agree.
        long day = now.Ticks / TimeSpan.TicksPerDay;
        while (statMods_.Count > 0)
        {
            var mod = statMods_.Dequeue();
            UserStat perRoundStat;
            if (!user_.stats_.TryGetValue(mod.name_ + "_per_round", out perRoundStat))
            {
                perRoundStat = new UserStat();
                user_.stats_[mod.name_ + "_per_round"] = perRoundStat;
            }
            UserStat daysStat;
            if (!user_.stats_.TryGetValue(mod.name_ + "_days", out daysStat))
            {
                daysStat = new UserStat();
                user_.stats_[mod.name_ + "_days"] = daysStat;
            }
            UserStat dayStreakStat;
            if (!user_.stats_.TryGetValue(mod.name_ + "_day_streak", out dayStreakStat))
            {
                dayStreakStat = new UserStat();
                user_.stats_[mod.name_ + "_day_streak"] = dayStreakStat;
            }

            UserStat stat;
            if (user_.stats_.TryGetValue(mod.name_, out stat))
            {
                switch (mod.op_)
                {
                    case StatOp.Set:
                        stat.value_ = mod.amount_;
                        break;
                    case StatOp.Add:
                        stat.value_ += mod.amount_;
                        break;
                }
                // Per-round totals move only during an active round. The first mod of a round
                // finds roundDay_ holding an older round and restarts the total at the amount,
                // whatever the op; later mods in the same round follow the op.
                if (user_.roundActive_)
                {
                    if (perRoundStat.roundDay_ == user_.round_)
                    {
                        switch (mod.op_)
                        {
                            case StatOp.Set:
                                perRoundStat.value_ = mod.amount_;
                                break;
                            case StatOp.Add:
                                perRoundStat.value_ += mod.amount_;
                                break;
                        }
                    }
                    else
                    {
                        perRoundStat.value_ = mod.amount_;
                    }
                }
                // Counts distinct days with any update. With roundDay_ 738000 and today 738001 the
                // value rises by 1, and a second update on 738001 leaves it unchanged.
                if (daysStat.roundDay_ != day)
                {
                    daysStat.value_ += 1;
                }
                // The streak grows only when the last update was exactly one day key earlier.
                // Same-day updates keep it; after a missed day it starts again at 1.
                if (dayStreakStat.roundDay_ == day - 1)
                {
                    dayStreakStat.value_++;
                }
                else if (dayStreakStat.roundDay_ < day - 1)
                {
                    dayStreakStat.value_ = 1;
                }
                // Stamps are written only after all the comparisons above, because each comparison
                // reads the previous stamp.
                stat.roundDay_ = day;
                perRoundStat.roundDay_ = user_.round_;
                daysStat.roundDay_ = day;
                dayStreakStat.roundDay_ = day;
            }
            else
            {
                // The first mod for a stat sets the value to the amount whatever the op. It also
                // sets days and streak to 1, even if those derived stats already existed. Outside
                // a round the per-round value is 0.
                stat = new UserStat();
                stat.value_ = mod.amount_;
                perRoundStat.value_ = user_.roundActive_ ? mod.amount_ : 0;
                daysStat.value_ = 1;
                dayStreakStat.value_ = 1;
                stat.roundDay_ = day;
                perRoundStat.roundDay_ = user_.round_;
                daysStat.roundDay_ = day;
                dayStreakStat.roundDay_ = day;
                user_.stats_.Add(mod.name_, stat);
            }
        }
        ProcessAchievements();
    }

    /// <summary>
    /// index is the current rank's position; value is the points earned past its threshold,
    /// valueToNext is the span to the next threshold, and progress is their ratio.
    /// </summary>
    public delegate void RankStubDelegate(int index, string name, string description, float progress, long value, long valueToNext);
    /// <summary>
    /// Finds the user's rank and the one after it by list position and reports progress between
    /// their thresholds. For thresholds 100 and 250 and a stat of 175: v = 75, nv = 150, progress
    /// 0.5. No callback is made when the user's rank id is not in config, and at the last rank the
    /// stub shows 1 with zeros.
    /// </summary>
    public static void CreateRankStub(RankStubDelegate onCreateStub)
    {
        Language lang;
        Func<string, string> L = null;
        // Localised text comes from config's table for the current language when there is one, and
        // otherwise from Translation.Get.
        if (config_.loc_.langs_.TryGetValue(Translation.Language, out lang))
        {
            L = lang.Get;
        }
        else
        {
            L = Translation.Get;
        }
        int cur = -1, next = -1;
        int count = config_.ranks_.Count;
        for(int i = 0; i < count; ++i)
        {
            if (config_.ranks_[i].id_ == user_.rankId_)
                cur = i;
            // next becomes the index right after cur, so the loop stops one step past the current
            // rank.
            if (cur != -1 && i > cur)
            {
                next = i;
                break;
            }
        }
        if (cur != -1)
        {
            if (next != -1)
            {
                var currentRank = config_.ranks_[cur];
                var nextRank = config_.ranks_[next];
                UserStat stat;
                // A rank stat the user has never recorded reports zero progress with the full
                // span.
                if (user_.stats_.TryGetValue(currentRank.stat_, out stat))
                {
                    long v = stat.value_ - currentRank.value_;
                    long nv = nextRank.value_ - currentRank.value_;
                    float progress = (float)v / (float)nv;
                    onCreateStub(cur, L(currentRank.title_), L(currentRank.desc_), progress, v, nv);
                    return;
                }
                else
                {
                    long nv = nextRank.value_ - currentRank.value_;
                    onCreateStub(cur, L(currentRank.title_), L(currentRank.desc_), 0, 0, nv);
                }
            }
            else
            {
                // no further ranks, show as 100% complete
                var currentRank = config_.ranks_[cur];
                onCreateStub(cur, L(currentRank.title_), L(currentRank.desc_), 1, 0, 0);
            }
        }
    }

    public delegate void OtherRankStubDelegate(int rank, string name, string description, long value, string reward, long rewardQty);
    /// <summary>
    /// Reports the list size first, then one stub per rank in config order. Each stub carries the
    /// rank's threshold and its reward id and quantity; the reward id is not localised.
    /// </summary>
    public static void CreateOtherRankStubs(Action<int> onCreateList, OtherRankStubDelegate onCreateStub)
    {
        Language lang;
        Func<string, string> L = null;
        if (config_.loc_.langs_.TryGetValue(Translation.Language, out lang))
        {
            L = lang.Get;
        }
        else
        {
            L = Translation.Get;
        }
        int count = config_.ranks_.Count;
        onCreateList(count);
        for(int i = 0; i < count; ++i)
        {
            var rank = config_.ranks_[i];
            onCreateStub(i, L(rank.title_), L(rank.desc_), rank.value_, rank.rewardId_, rank.qty_);
        }
    }

    public delegate void AchievementStubsDelegate(string name, string desc, float ratio, string[] rewards, int[] qtys, string image);
    /// <summary>
    /// Runs ProcessAchievements first so anything newly completed shows as done. The count given to
    /// onCreateList covers the achievements of every set, but stubs are made only for sets whose
    /// window contains now. Completed achievements report ratio 1, others the mean of their
    /// per-condition ratios.
    /// </summary>
    public static void CreateAchievementStubs(Action<int> onCreateList, AchievementStubsDelegate onCreateStub)
    {
        ProcessAchievements();
        Language lang;
        Func<string, string> L = null;
        if (config_.loc_.langs_.TryGetValue(Translation.Language, out lang))
        {
            L = lang.Get;
        }
        else
        {
            L = Translation.Get;
        }
        var now = DateTime.UtcNow;
        int setCount = config_.achSets_.Count;
        int achCount = 0;
        for (int i = 0; i < setCount; ++i)
        {
            achCount += config_.achSets_[i].achievements_.Count;
        }
        onCreateList(achCount);
        for (int j = 0; j < setCount; ++j)
        {
            var set = config_.achSets_[j];
            UserAchSet setRecord;
            user_.achs_.TryGetValue(set.id_, out setRecord);
            List<float> ratio = new List<float>(1);
            // Same inclusive window test as ProcessAchievements, so the stubs list the
            // achievements that can currently complete.
            if (now >= set.starts_ && now <= set.ends_)
            {
                int achievementCount = set.achievements_.Count;
                for (int i = 0; i < achievementCount; ++i)
                {
                    var ach = set.achievements_[i];
                    // restructure rewards: those of the player's rank, the ones ProcessAchievements grants
                    string[] rewardIds = new string[ach.rewards_.Count];
                    // Only rewards whose rankId_ matches the user's current rank are listed, in
                    // config order, with quantities cast to int.
                    rewardIds = Array.ConvertAll(ach.rewards_.FindAll(a => a.rankId_ == user_.rankId_).ToArray(), a => a.rewardId_);
                    int[] rewardQtys = new int[ach.rewards_.Count];
                    rewardQtys = Array.ConvertAll(ach.rewards_.FindAll(a => a.rankId_ == user_.rankId_).ToArray(), a => (int) a.qty_);

                    // accumulate ratios
                    if (setRecord != null && setRecord.achs_.ContainsKey(ach.id_))
                    {
                        onCreateStub(L(ach.title_), L(ach.desc_), 1, rewardIds, rewardQtys, ach.image_);
                    }
                    else
                    {
                        // The ratio list is shared across achievements and cleared for each one.
                        ratio.Clear();
                        int conditionCount = (ach.conditions_ != null) ? ach.conditions_.Count : 0;
                        for (int k = 0; k < conditionCount; ++k)
                        {
                            var cond = ach.conditions_[k];
                            // per round stats are ignored and count as 0
                            if (cond.stat_.EndsWith("_per_round")) {
                                ratio.Add(0);
                            } else {
                                UserStat stat;
                                if (user_.stats_.TryGetValue(cond.stat_, out stat)) {
                                    switch (cond.comparison_) {
                                        case Comparison.Equal:
                                            ratio.Add(stat.value_ == cond.value_ ? 1 : 0);
                                            break;
                                        case Comparison.Greater:
                                        case Comparison.GreaterEqual:
                                            // Greater conditions show partial progress as value
                                            // over target; for example 3 of 10 gives 0.3, and the
                                            // ratio can exceed 1. The other comparisons give all
                                            // or nothing.
                                            ratio.Add((float)stat.value_ / (float)cond.value_);
                                            break;
                                        case Comparison.Less:
                                            ratio.Add(stat.value_ < cond.value_ ? 1 : 0);
                                            break;
                                        case Comparison.LessEqual:
                                            ratio.Add(stat.value_ <= cond.value_ ? 1 : 0);
                                            break;
                                        case Comparison.NotEqual:
                                            ratio.Add(stat.value_ != cond.value_ ? 1 : 0);
                                            break;
                                    }
                                } else {
                                    ratio.Add(0);
                                }
                            }
                        }
                        // Plain mean of the condition ratios: 0.3 and 1 give 0.65. An achievement
                        // without conditions reports 0 here.
                        float averageRatio = 0;
                        if (ratio.Count > 0)
                        {
                            for (int k = 0; k < ratio.Count; ++k)
                            {
                                averageRatio += ratio[k];
                            }
                            averageRatio /= ratio.Count;
                        }
                        onCreateStub(L(ach.title_), L(ach.desc_), averageRatio, rewardIds, rewardQtys, ach.image_);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs three steps in one pass. It first drops set records whose period has rolled over or
    /// whose set has ended. It then completes every pending achievement in active sets whose
    /// conditions all hold, recording it and raising its events and grants. Finally it promotes the
    /// user's rank. The achievements_completed mod it queues is applied on the next ApplyStatMods.
    /// </summary>
    private static void ProcessAchievements()
    {
        var now = DateTime.UtcNow;
        int year = now.Year;
        // Day key is the count of whole days since 1 January of year 1, so consecutive days differ
        // by exactly 1, across years too, which the streak logic relies on.
        long day = now.Ticks / TimeSpan.TicksPerDay;
        // Week of year from 1 to 53, with weeks starting on Sunday and week 1 being the week that
        // holds 1 January.
        long week = CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(now, CalendarWeekRule.FirstDay, DayOfWeek.Sunday);
        // Month key is month plus 12 times year. December of year Y (12 + 12Y) and January of Y+1
        // (13 + 12Y) differ by 1, and keys never repeat across years.
        long month = now.Month + year * 12;
        int setCount = config_.achSets_.Count;
        for (int i = 0; i < setCount; ++i)
        {
            var set = config_.achSets_[i];
            UserAchSet setRecord;
            if (user_.achs_.TryGetValue(set.id_, out setRecord))
            {
                // Removing a recurring set's record when its stored period differs from the
                // current one makes all its achievements completable again.
                switch (set.recurs_)
                {
                    case Recurs.Once:
                        // nothing
                        break;
                    case Recurs.Daily:
                        if (setRecord.dayWeekMonth_ != day)
                        {
                            user_.achs_.Remove(set.id_);
                            setRecord = null;
                        }
                        break;
                    case Recurs.Weekly:
                        if (setRecord.dayWeekMonth_ != week)
                        {
                            user_.achs_.Remove(set.id_);
                            setRecord = null;
                        }
                        break;
                    case Recurs.Monthly:
                        if (setRecord.dayWeekMonth_ != month)
                        {
                            user_.achs_.Remove(set.id_);
                            setRecord = null;
                        }
                        break;
                }
                // Records of ended sets are dropped too, which also covers Once sets.
                if (setRecord != null && now > set.ends_)
                {
                    user_.achs_.Remove(set.id_);
                    setRecord = null;
                }
            }
            if (now >= set.starts_ && now <= set.ends_)
            {
                int achievementCount = set.achievements_.Count;
                for (int j = 0; j < achievementCount; ++j)
                {
                    var ach = set.achievements_[j];
                    // Achievements already in the set record are skipped, so each completes at
                    // most once per period.
                    if (setRecord == null || !setRecord.achs_.ContainsKey(ach.id_))
                    {
                        bool pass = true;
                        int conditionCount = (ach.conditions_ != null)? ach.conditions_.Count : 0;
                        // All conditions must hold. The loop stops at the first failure, and an
                        // achievement without conditions passes at once.
                        for (int k = 0; k < conditionCount && pass; ++k)
                        {
                            var cond = ach.conditions_[k];
                            UserStat stat;
                            if (user_.stats_.TryGetValue(cond.stat_, out stat))
                            {
                                switch (cond.comparison_)
                                {
                                    case Comparison.Equal:
                                        pass = stat.value_ == cond.value_;
                                        break;
                                    case Comparison.Greater:
                                        pass = stat.value_ > cond.value_;
                                        break;
                                    case Comparison.GreaterEqual:
                                        pass = stat.value_ >= cond.value_;
                                        break;
                                    case Comparison.Less:
                                        pass = stat.value_ < cond.value_;
                                        break;
                                    case Comparison.LessEqual:
                                        pass = stat.value_ <= cond.value_;
                                        break;
                                    case Comparison.NotEqual:
                                        pass = stat.value_ != cond.value_;
                                        break;
                                }
                            }
                            else
                            {
                                // A stat the user has never recorded fails the condition, whatever
                                // the comparison.
                                pass = false;
                            }
                        }
                        if (pass)
                        {
                            // The record, made on the first completion in a period, stores the
                            // current period key; Once sets keep 0.
                            if (setRecord == null)
                            {
                                setRecord = new UserAchSet();
                                user_.achs_[set.id_] = setRecord;
                                switch (set.recurs_)
                                {
                                    case Recurs.Daily: setRecord.dayWeekMonth_ = day; break;
                                    case Recurs.Weekly: setRecord.dayWeekMonth_ = week; break;
                                    case Recurs.Monthly: setRecord.dayWeekMonth_ = month; break;
                                }
                            }
                            var achRecord = new UserAch();
                            setRecord.achs_[ach.id_] = achRecord;
                            achRecord.date_ = now;
                            // Queued, not applied: the queue has already been drained, so this
                            // counter rises on the next ApplyStatMods.
                            AddStatMod("achievements_completed", StatOp.Add, 1);
                            if (onMissionComplete != null) {
                                Language lang;
                                Func<string, string> L = null;
                                if (config_.loc_.langs_.TryGetValue(Translation.Language, out lang))
                                {
                                    L = lang.Get;
                                } else {
                                    L = Translation.Get;
                                }
                                onMissionComplete.Invoke(ach.id_, L(ach.title_), L(ach.desc_), ach.image_);
                            }

                            // check reward
                            if (ach.rewards_ != null && ach.rewards_.Count > 0 && OnGrantDigitalProductItem != null)
                            {
                                int rewardCount = ach.rewards_.Count;
                                for (int k = 0; k < rewardCount; ++k)
                                {
                                    var reward = ach.rewards_[k];
                                    if (reward.rankId_ == user_.rankId_)
                                    {
                                        OnGrantDigitalProductItem(reward.rewardId_, reward.qty_);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // Finds the highest rank after the current one whose stat threshold is met, so one
        // promotion can skip several ranks and only the reached rank's reward is granted. Ranks
        // before the current one can set nextRank while currentRank is still -1, but such a value
        // ends below currentRank and the check after the loop ignores it. If the user's rank id is
        // not in config, any met rank promotes.
        int currentRank = -1;
        int nextRank = -1;
        int rankCount = config_.ranks_.Count;
        for (int i = 0; i < rankCount; ++i)
        {
            var rank = config_.ranks_[i];
            if (rank.id_ == user_.rankId_)
                currentRank = i;
            if (i > currentRank)
            {
                UserStat stat;
                if (user_.stats_.TryGetValue(rank.stat_, out stat))
                {
                    if (stat.value_ >= rank.value_)
                    {
                        nextRank = i;
                    }
                }
            }
        }

        if (nextRank > currentRank)
        {
            var rank = config_.ranks_[nextRank];
            user_.rankId_ = rank.id_;
            if (onRankUp != null) {
                Language lang;
                Func<string, string> L = null;
                if (config_.loc_.langs_.TryGetValue(Translation.Language, out lang))
                {
                    L = lang.Get;
                } else {
                    L = Translation.Get;
                }
                onRankUp.Invoke(rank.id_, L(rank.title_), L(rank.desc_), rank.image_);
            }

            // The rank reward is granted only if a handler is attached at this moment; the rank
            // change is kept either way.
            if (OnGrantDigitalProductItem != null)
            {
                OnGrantDigitalProductItem(rank.rewardId_, rank.qty_);
            }
        }

        // Stamped at the end of every pass and saved with the user.
        user_.lastProcessed_ = now;
    }
}
