// Stand-in of the Jet OLE DB provider (System.Data.OleDb) for Mono: it runs the components' Jet SQL
// on SQLite files through Mono.Data.Sqlite. This file: the translation of the Jet constructs that the
// components' SQL uses into SQLite's dialect, token by token:
//   ?                      -> @p0, @p1, ... (bound in order)
//   @@IDENTITY             -> last_insert_rowid()
//   LEFT( / RIGHT(         -> JET_LEFT( / JET_RIGHT( (LEFT and RIGHT are join words in SQLite)
//   'text' + x, x + 'text' -> ||
//   SELECT TOP n ...       -> SELECT * FROM (SELECT ... LIMIT n), so it also works in UNION branches
//   UPDATE t INNER JOIN (...) AS x ON c SET t.a = x.b -> UPDATE t SET a = x.b FROM (...) AS x WHERE c
// The rest (brackets, derived tables without an alias, nested joins, IIF, LTRIM, ROUND, Abs, the
// two-argument InStr) SQLite runs as it is; the other Jet functions are in JetFunctions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
    internal static class JetSql
    {
        /// <summary>
        /// The one text form of dates in the data files, so that comparisons and NOW() agree.
        /// </summary>
        internal const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        private static readonly Regex _date = new Regex(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d$");

        private static readonly Regex _token = new Regex(
            @"\s+|'(?:[^']|'')*'|\[[^\]]*\]|[\p{L}_@][\p{L}\p{N}_@$]*|\d+(?:\.\d+)?|<>|<=|>=|\|\||.",
            RegexOptions.Singleline);

        internal static bool IsDate(string text)
        {
            return _date.IsMatch(text);
        }

        internal static DateTime ParseDate(string text)
        {
            DateTime date;
            if (DateTime.TryParseExact(text, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                return date;
            }
            return DateTime.Parse(text, CultureInfo.InvariantCulture);
        }

        internal static string FormatDate(DateTime date)
        {
            return date.ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        internal static string Translate(string sql, out int parameterCount)
        {
            List<string> tokens = new List<string>();
            foreach (Match match in _token.Matches(sql ?? string.Empty))
            {
                tokens.Add(match.Value);
            }

            parameterCount = 0;
            for (int i = 0; i < tokens.Count; i++)
            {
                string token = tokens[i];
                if (token == "?")
                {
                    tokens[i] = "@p" + parameterCount++;
                }
                else if (_Is(token, "@@IDENTITY"))
                {
                    tokens[i] = "last_insert_rowid()";
                }
                else if ((_Is(token, "LEFT") || _Is(token, "RIGHT")) && _Next(tokens, i) == "(")
                {
                    tokens[i] = "JET_" + token.ToUpperInvariant();
                }
                else if (token == "+" && (_IsText(_Previous(tokens, i)) || _IsText(_Next(tokens, i))))
                {
                    tokens[i] = "||";
                }
            }

            _RewriteTop(tokens);
            _RewriteUpdateJoin(tokens);
            return string.Concat(tokens.ToArray());
        }

        /// <summary>
        /// SELECT TOP n body -> SELECT * FROM (SELECT body LIMIT n). The body ends at UNION or at
        /// the parenthesis that closes it.
        /// </summary>
        private static void _RewriteTop(List<string> tokens)
        {
            for (int i = 0; i < tokens.Count; i++)
            {
                int top = _NextIndex(tokens, i);
                int count = _NextIndex(tokens, top);
                if (!_Is(tokens[i], "SELECT") || top < 0 || !_Is(tokens[top], "TOP") || count < 0
                    || !char.IsDigit(tokens[count][0]))
                {
                    continue;
                }
                int end = count + 1, depth = 0;
                for (; end < tokens.Count; end++)
                {
                    if (tokens[end] == "(")
                    {
                        depth++;
                    }
                    else if (tokens[end] == ")")
                    {
                        if (depth == 0)
                        {
                            break;
                        }
                        depth--;
                    }
                    else if (depth == 0 && _Is(tokens[end], "UNION"))
                    {
                        break;
                    }
                }
                string limit = tokens[count];
                tokens.Insert(end, " LIMIT " + limit + ")");
                tokens.RemoveRange(top, count - top + 1);
                tokens[i] = "SELECT * FROM (SELECT";
            }
        }

        /// <summary>
        /// UPDATE t INNER JOIN (sub) [AS] x ON cond SET t.a = e, ... ->
        /// UPDATE t SET a = e, ... FROM (sub) AS x WHERE cond.
        /// </summary>
        private static void _RewriteUpdateJoin(List<string> tokens)
        {
            int update = _NextIndex(tokens, -1);
            int table = _NextIndex(tokens, update);
            int inner = _NextIndex(tokens, table);
            int join = _NextIndex(tokens, inner);
            int open = _NextIndex(tokens, join);
            if (update < 0 || !_Is(tokens[update], "UPDATE") || inner < 0 || !_Is(tokens[inner], "INNER")
                || join < 0 || !_Is(tokens[join], "JOIN") || open < 0 || tokens[open] != "(")
            {
                return;
            }
            int close = open, depth = 0;
            for (; close < tokens.Count; close++)
            {
                if (tokens[close] == "(")
                {
                    depth++;
                }
                else if (tokens[close] == ")" && --depth == 0)
                {
                    break;
                }
            }
            int alias = _NextIndex(tokens, close);
            if (alias >= 0 && _Is(tokens[alias], "AS"))
            {
                alias = _NextIndex(tokens, alias);
            }
            int on = _NextIndex(tokens, alias);
            int set = on;
            for (depth = 0; set < tokens.Count; set++)
            {
                depth += tokens[set] == "(" ? 1 : tokens[set] == ")" ? -1 : 0;
                if (depth == 0 && _Is(tokens[set], "SET"))
                {
                    break;
                }
            }
            if (on < 0 || !_Is(tokens[on], "ON") || set >= tokens.Count)
            {
                return;
            }

            StringBuilder sql = new StringBuilder();
            sql.Append("UPDATE ").Append(tokens[table]).Append(" SET");
            bool target = true;
            for (int i = set + 1; i < tokens.Count; i++)
            {
                // The target's name is dropped before each assigned column: t.a = ... -> a = ...
                int dot = _NextIndex(tokens, i);
                if (target && _Is(tokens[i], tokens[table]) && dot >= 0 && tokens[dot] == ".")
                {
                    i = dot;
                    target = false;
                    continue;
                }
                if (tokens[i] == ",")
                {
                    target = true;
                }
                else if (tokens[i].Trim().Length > 0)
                {
                    target = false;
                }
                sql.Append(tokens[i]);
            }
            sql.Append(" FROM ");
            sql.Append(string.Concat(tokens.GetRange(open, close - open + 1).ToArray()));
            sql.Append(" AS ").Append(tokens[alias]).Append(" WHERE ");
            sql.Append(string.Concat(tokens.GetRange(on + 1, set - on - 1).ToArray()));
            tokens.Clear();
            tokens.Add(sql.ToString());
        }

        private static bool _Is(string token, string word)
        {
            return string.Equals(token, word, StringComparison.OrdinalIgnoreCase);
        }

        private static bool _IsText(string token)
        {
            return token != null && token.StartsWith("'");
        }

        private static int _NextIndex(List<string> tokens, int index)
        {
            if (index < -1)
            {
                return -1;
            }
            for (int i = index + 1; i < tokens.Count; i++)
            {
                if (tokens[i].Trim().Length > 0)
                {
                    return i;
                }
            }
            return -1;
        }

        private static string _Next(List<string> tokens, int index)
        {
            int next = _NextIndex(tokens, index);
            return next < 0 ? null : tokens[next];
        }

        private static string _Previous(List<string> tokens, int index)
        {
            for (int i = index - 1; i >= 0; i--)
            {
                if (tokens[i].Trim().Length > 0)
                {
                    return tokens[i];
                }
            }
            return null;
        }
    }
}
