// Stand-in for the game's server: the in-memory users, saves, energy, rewards, leaderboards and IAP packs
// that the <Method>.php pages answer from.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace ServerStandIn
{
    public class ServerState
    {
        public class User
        {
            public string id, name, region, save;
            public int energy, maxEnergy;
            public DateTime refillStart;
        }

        public class Pack
        {
            public string bundleId, currency;
            public int amount, bonus;
            public bool isHit;
        }

        public const string ReceiptPrefix = "receipt:";
        public int startEnergy = 5, maxEnergy = 5;
        public int energyRefillSeconds = 300;
        public TimeSpan clockOffset = TimeSpan.Zero; // tests move the server's clock forward with this
        public string serverVersion = "1.0";
        public float serverVersionIndex = 1;
        public int configsRevision = 1; // the configs' meta page: their revision and the oldest app version that may use them
        public float minAppVersion = 1;
        public readonly List<Pack> packs = new List<Pack>
        {
            new Pack { bundleId = "coins_pack_1", currency = "coins", amount = 1000 },
            new Pack { bundleId = "coins_pack_2", currency = "coins", amount = 5000, bonus = 1000, isHit = true },
            new Pack { bundleId = "energy_pack_1", currency = "energy", amount = 5 },
            new Pack { bundleId = "energy_pack_2", currency = "energy", amount = 15, bonus = 5, isHit = true },
        };
        // (item, amount): "energy", "coins", "xp" or an inventory item id
        public readonly List<(string item, int amount)> winRewards = new List<(string, int)>
            { ("energy", 1), ("coins", 100), ("xp", 100), ("Bomb", 1) };
        public Random random = new Random();

        readonly Dictionary<string, User> _users = new Dictionary<string, User>();
        readonly List<(string userId, DateTime time, int scores)> _scores = new List<(string, DateTime, int)>();
        int _nextId = 1;

        public DateTime now { get { return DateTime.UtcNow + clockOffset; } }

        public XElement Handle(string method, Func<string, string> arg)
        {
            lock (this)
            {
                switch (method)
                {
                    case "CreateUser": return CreateUser(arg("name"), arg("region"));
                    case "GetServerVersion": return Ok(new XElement("version", new XAttribute("versionString", serverVersion), new XAttribute("versionIndex", serverVersionIndex)));
                    case "GetIAPValues": return Ok(new XElement("iaps", packs.Select(p => new XElement("iap_entry",
                        new XAttribute("bundleId", p.bundleId), new XAttribute("amount", p.amount), new XAttribute("bonus", p.bonus),
                        new XAttribute("currency", p.currency), new XAttribute("isHit", p.isHit)))));
                }
                User user;
                var userId = arg("userId");
                if (userId == null || !_users.TryGetValue(userId, out user))
                    return Error("SignUp required");
                switch (method)
                {
                    case "RenameUser":
                        if (!string.IsNullOrEmpty(arg("name")))
                            user.name = arg("name");
                        return UserAnswer(user);
                    case "SubmitSaveFile":
                        user.save = arg("file") ?? string.Empty;
                        return Ok(new XElement("saved", new XAttribute("userId", user.id)));
                    case "GetSaveFile":
                        if (user.save == null)
                            return Error("No save file");
                        return Ok(new XElement("save", new XAttribute("userId", user.id), new XElement("save_data", user.save)));
                    case "UpdateEnergyResource": return UpdateEnergy(user, arg("spend"));
                    case "GetWinReward": return WinReward(user);
                    case "SubmitScores": return SubmitScores(user, arg("scores"));
                    case "GetPositionInLeaderboard":
                    case "GetScores":
                        DateTime from;
                        if (!PeriodStart(arg("type"), out from))
                            return Error("Unknown leaderboard type");
                        var board = Board(from);
                        if (method == "GetScores")
                            return Ok(new XElement("scores", board.Take(10).Select(e => new XElement("score",
                                new XAttribute("type", arg("type")), new XAttribute("val", e.scores), new XAttribute("pos", e.pos),
                                new XAttribute("name", _users[e.userId].name), new XAttribute("id", e.userId)))));
                        var myScores = board.Where(e => e.userId == user.id).Sum(e => e.scores);
                        return Ok(new XElement("position", new XAttribute("type", arg("type")),
                            new XAttribute("val", 1 + board.Count(e => e.scores > myScores)), new XAttribute("scores", myScores)));
                    case "IAP_Validate": return ValidateIAP(user, arg("bundleId"), arg("receipt"));
                }
                return Error("Unknown method " + method);
            }
        }

        XElement CreateUser(string name, string region)
        {
            var user = new User { id = (_nextId++).ToString(), name = name, region = region,
                energy = startEnergy, maxEnergy = maxEnergy, refillStart = now };
            _users[user.id] = user;
            return UserAnswer(user);
        }

        XElement UpdateEnergy(User user, string spendText)
        {
            int spend;
            if (!int.TryParse(spendText ?? "0", out spend) || spend < 0)
                return Error("Invalid spend");
            Refill(user);
            if (spend > user.energy)
                return Error("Not enough energy");
            if (spend > 0 && user.energy >= user.maxEnergy)
                user.refillStart = now;
            user.energy -= spend;
            var remain = user.energy < user.maxEnergy ? energyRefillSeconds - (int)(now - user.refillStart).TotalSeconds : 0;
            return Ok(new XElement("energy", new XAttribute("id", user.id), new XAttribute("amount", user.energy),
                new XAttribute("max", user.maxEnergy), new XAttribute("remain_seconds", remain)));
        }

        // one energy per energyRefillSeconds while below max
        void Refill(User user)
        {
            if (user.energy >= user.maxEnergy)
                return;
            var refills = (int)((now - user.refillStart).TotalSeconds / energyRefillSeconds);
            user.energy = Math.Min(user.maxEnergy, user.energy + refills);
            user.refillStart = user.energy >= user.maxEnergy ? now : user.refillStart.AddSeconds(refills * energyRefillSeconds);
        }

        XElement WinReward(User user)
        {
            var reward = winRewards[random.Next(winRewards.Count)];
            if (reward.item == "energy")
            {
                Refill(user);
                user.energy += reward.amount;
            }
            return Ok(new XElement("reward", new XAttribute("id", user.id), new XAttribute("amount", reward.amount), new XAttribute("item", reward.item)));
        }

        XElement SubmitScores(User user, string scoresText)
        {
            int scores;
            if (!int.TryParse(scoresText, out scores))
                return Error("Invalid scores");
            _scores.Add((user.id, now, scores));
            var totals = new XElement("scores");
            foreach (var type in new[] { "DAILY", "WEEKLY", "MONTHLY" })
            {
                DateTime from;
                PeriodStart(type, out from);
                totals.Add(new XElement("score", new XAttribute("type", type),
                    new XAttribute("val", _scores.Where(s => s.userId == user.id && s.time >= from).Sum(s => s.scores))));
            }
            return Ok(totals);
        }

        XElement ValidateIAP(User user, string bundleId, string receipt)
        {
            var pack = packs.FirstOrDefault(p => p.bundleId == bundleId);
            string failReason = null;
            if (pack == null)
                failReason = "Unknown bundle";
            else if (receipt != ReceiptPrefix + bundleId)
                failReason = "Receipt does not match";
            var iap = new XElement("iap", new XAttribute("userId", user.id), new XAttribute("valid", failReason == null));
            if (failReason != null)
                iap.Add(new XAttribute("fail_reason", failReason));
            else
            {
                if (pack.currency == "energy")
                {
                    Refill(user);
                    user.energy += pack.amount + pack.bonus;
                }
                iap.Add(new XAttribute("amount", pack.amount + pack.bonus), new XAttribute("currency", pack.currency));
            }
            return Ok(iap);
        }

        bool PeriodStart(string type, out DateTime from)
        {
            var today = now.Date;
            switch (type)
            {
                case "DAILY": from = today; return true;
                case "WEEKLY": from = today.AddDays(-(((int)today.DayOfWeek + 6) % 7)); return true;
                case "MONTHLY": from = new DateTime(today.Year, today.Month, 1); return true;
            }
            from = DateTime.MaxValue;
            return false;
        }

        // users' totals since `from`, best first, with their positions
        List<(string userId, int scores, int pos)> Board(DateTime from)
        {
            var totals = _scores.Where(s => s.time >= from).GroupBy(s => s.userId)
                .Select(g => (userId: g.Key, scores: g.Sum(s => s.scores))).OrderByDescending(e => e.scores).ToList();
            return totals.Select(e => (e.userId, e.scores, 1 + totals.Count(o => o.scores > e.scores))).ToList();
        }

        static XElement UserAnswer(User user)
        {
            return Ok(new XElement("user", new XAttribute("id", user.id), new XAttribute("name", user.name ?? string.Empty),
                new XAttribute("region", user.region ?? string.Empty)));
        }

        static XElement Ok(params object[] content) { return new XElement("response", content); }

        static XElement Error(string error) { return new XElement("response", new XAttribute("error", error)); }
    }
}
