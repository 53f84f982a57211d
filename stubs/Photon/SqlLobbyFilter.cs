// Stand-in for Photon PUN (a game's server: plain): the server's SQL lobby filter for JoinRandomRoom,
// e.g. "C0 = 1 AND C1 = 2" or "C0 = \"x\" OR C1 = \"x\"", evaluated against a room's lobby properties.
// Comparisons, AND, OR, NOT and parentheses; a missing property compares as NULL (false).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

static class SqlLobbyFilter
{
    public static bool Matches(string filter, Dictionary<string, object> props)
    {
        try
        {
            var p = new Parser { tokens = Tokenize(filter), props = props };
            bool r = p.Or();
            if (p.pos != p.tokens.Count) throw new FormatException("unexpected '" + p.tokens[p.pos] + "'");
            return r;
        }
        catch (Exception e) when (e is FormatException || e is ArgumentOutOfRangeException)
        {
            Debug.LogError("SQL lobby filter error in '" + filter + "': " + e.Message);
            return false;
        }
    }

    static List<string> Tokenize(string s)
    {
        var list = new List<string>();
        foreach (Match m in Regex.Matches(s, "\\s*(\"(?:[^\"]|\"\")*\"|'(?:[^']|'')*'|<=|>=|<>|!=|==|[=<>()]|[^\\s=<>!()\"']+|\\S)"))
            list.Add(m.Groups[1].Value);
        return list;
    }

    class Parser
    {
        public List<string> tokens;
        public Dictionary<string, object> props;
        public int pos;

        string Peek() { return pos < tokens.Count ? tokens[pos] : null; }
        bool Accept(string t) { if (string.Equals(Peek(), t, StringComparison.OrdinalIgnoreCase)) { pos++; return true; } return false; }

        public bool Or() { bool r = And(); while (Accept("OR")) r = And() | r; return r; }
        bool And() { bool r = Not(); while (Accept("AND")) r = Not() & r; return r; }
        /// <summary>
        /// This is two-valued logic. NOT over a comparison that met a missing property gives true
        /// here, while in SQL the NULL stays NULL and the room does not match.
        /// </summary>
        bool Not() { return Accept("NOT") ? !Not() : Primary(); }

        bool Primary()
        {
            if (Accept("("))
            {
                bool r = Or();
                if (!Accept(")")) throw new FormatException("missing ')'");
                return r;
            }
            object a = Value();
            string op = tokens[pos++];
            object b = Value();
            if (a == null || b == null) return false;
            int c = (a is string || b is string)
                ? string.CompareOrdinal(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture))
                : Convert.ToDouble(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(b, CultureInfo.InvariantCulture));
            switch (op)
            {
                case "=": case "==": return c == 0;
                case "<>": case "!=": return c != 0;
                case "<": return c < 0;
                case "<=": return c <= 0;
                case ">": return c > 0;
                case ">=": return c >= 0;
            }
            // Only these six comparisons exist here. SQL's LIKE, IN, BETWEEN and IS NULL are not
            // understood, so filters that use them fail or are misread, unlike in SQL.
            throw new FormatException("unknown operator '" + op + "'");
        }

        object Value()
        {
            string t = tokens[pos++];
            if (t.StartsWith("\"") || t.StartsWith("'"))
                return t.Substring(1, t.Length - 2).Replace(t.Substring(0, 1) + t.Substring(0, 1), t.Substring(0, 1));
            double d;
            if (double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
            if (!Regex.IsMatch(t, "^[A-Za-z_][A-Za-z0-9_]*$")) throw new FormatException("unexpected '" + t + "'");
            object v;
            return props.TryGetValue(t, out v) ? v : null;
        }
    }
}
