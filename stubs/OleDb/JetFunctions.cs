// Stand-in of the Jet OLE DB provider (System.Data.OleDb) for Mono: it runs the components' Jet SQL
// on SQLite files through Mono.Data.Sqlite. This file: the Jet functions that SQLite lacks, as
// SQLite user functions (Left, Right, three-argument InStr, Len, Val, Str, NOW, datepart,
// dateserial), and the NOCASE collation made case-insensitive beyond ASCII, as text compares in Jet.
// A function never throws into SQLite: a value it cannot take gives NULL.
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    internal static class JetFunctions
    {
        private static bool _registered;

        internal static void Register()
        {
            if (_registered)
            {
                return;
            }
            _registered = true;
            foreach (Type type in new Type[] { typeof(JetLeft), typeof(JetRight), typeof(JetInStr), typeof(JetLen),
                typeof(JetVal), typeof(JetStr), typeof(JetNow), typeof(JetDatePart), typeof(JetDateSerial), typeof(JetNoCase) })
            {
                SqliteFunction.RegisterFunction(type);
            }
        }

        internal static bool IsNull(object[] args)
        {
            foreach (object arg in args)
            {
                if (arg == null || arg is DBNull)
                {
                    return true;
                }
            }
            return false;
        }

        internal static string Text(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        internal static int Number(object value)
        {
            return Convert.ToInt32(Convert.ToDouble(value, CultureInfo.InvariantCulture));
        }

        internal static DateTime? Date(object value)
        {
            DateTime date;
            if (DateTime.TryParseExact(Text(value), JetSql.DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                || DateTime.TryParse(Text(value), CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                return date;
            }
            return null;
        }
    }

    [SqliteFunction(Name = "JET_LEFT", Arguments = 2, FuncType = FunctionType.Scalar)]
    internal sealed class JetLeft : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            try
            {
                if (JetFunctions.IsNull(args)) return null;
                string text = JetFunctions.Text(args[0]);
                int length = JetFunctions.Number(args[1]);
                return length < 0 ? null : text.Substring(0, Math.Min(length, text.Length));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    [SqliteFunction(Name = "JET_RIGHT", Arguments = 2, FuncType = FunctionType.Scalar)]
    internal sealed class JetRight : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            try
            {
                if (JetFunctions.IsNull(args)) return null;
                string text = JetFunctions.Text(args[0]);
                int length = JetFunctions.Number(args[1]);
                return length < 0 ? null : text.Substring(text.Length - Math.Min(length, text.Length));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// InStr(start, text, find): the 1-based position of find at or after start, 0 when absent.
    /// SQLite's own instr serves the two-argument form.
    /// </summary>
    [SqliteFunction(Name = "INSTR", Arguments = 3, FuncType = FunctionType.Scalar)]
    internal sealed class JetInStr : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            try
            {
                if (JetFunctions.IsNull(args)) return null;
                int start = JetFunctions.Number(args[0]);
                string text = JetFunctions.Text(args[1]);
                string find = JetFunctions.Text(args[2]);
                if (start < 1) return null;
                if (start > text.Length) return 0L;
                return (long)(text.IndexOf(find, start - 1, StringComparison.OrdinalIgnoreCase) + 1);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    [SqliteFunction(Name = "LEN", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class JetLen : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return JetFunctions.IsNull(args) ? null : (object)(long)JetFunctions.Text(args[0]).Length;
        }
    }

    /// <summary>
    /// Val: the number at the start of the text, spaces ignored, 0 when there is none.
    /// </summary>
    [SqliteFunction(Name = "VAL", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class JetVal : SqliteFunction
    {
        /// <summary>
        /// Jet's Val also reads &amp;H and &amp;O prefixes as hexadecimal and octal numbers, but
        /// this pattern matches only decimal digits, so text such as &amp;HFF gives 0.0 here.
        /// </summary>
        private static readonly Regex _number = new Regex(@"^[+-]?(\d+\.?\d*|\.\d+)([eE][+-]?\d+)?");

        public override object Invoke(object[] args)
        {
            if (JetFunctions.IsNull(args)) return null;
            if (args[0] is long || args[0] is double) return Convert.ToDouble(args[0]);
            Match match = _number.Match(Regex.Replace(JetFunctions.Text(args[0]), @"\s", string.Empty));
            double value;
            return match.Success && double.TryParse(match.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0.0;
        }
    }

    /// <summary>
    /// Str: the number as text, with a leading space when it is not negative.
    /// </summary>
    [SqliteFunction(Name = "STR", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class JetStr : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            try
            {
                if (JetFunctions.IsNull(args)) return null;
                double value = Convert.ToDouble(args[0], CultureInfo.InvariantCulture);
                return (value < 0 ? string.Empty : " ") + value.ToString(CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    [SqliteFunction(Name = "NOW", Arguments = 0, FuncType = FunctionType.Scalar)]
    internal sealed class JetNow : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            // Jet's Now() returns a date/time value, while this returns text in JetSql.DateFormat,
            // to the second, as the dates stored in the data files are kept.
            return JetSql.FormatDate(DateTime.Now);
        }
    }

    /// <summary>
    /// datepart('yyyy' | 'q' | 'm' | 'd', date).
    /// </summary>
    [SqliteFunction(Name = "DATEPART", Arguments = 2, FuncType = FunctionType.Scalar)]
    internal sealed class JetDatePart : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            if (JetFunctions.IsNull(args)) return null;
            DateTime? date = JetFunctions.Date(args[1]);
            if (!date.HasValue) return null;
            switch (JetFunctions.Text(args[0]).ToLowerInvariant())
            {
                case "yyyy": return (long)date.Value.Year;
                case "q": return (long)((date.Value.Month + 2) / 3);
                case "m": return (long)date.Value.Month;
                case "d": return (long)date.Value.Day;
                // Jet's DatePart also takes the intervals ww, w, y, h, n and s, and raises an
                // error on an unknown interval; here every interval but the four above gives NULL.
                default: return null;
            }
        }
    }

    /// <summary>
    /// dateserial(year, month, day), months and days past their range carried over as in Jet.
    /// </summary>
    [SqliteFunction(Name = "DATESERIAL", Arguments = 3, FuncType = FunctionType.Scalar)]
    internal sealed class JetDateSerial : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            try
            {
                if (JetFunctions.IsNull(args)) return null;
                // Jet reads a year from 0 to 99 as a year of the 1900s or 2000s, but here the year
                // is taken literally, so dateserial(5, 1, 1) gives year 5, and year 0 makes
                // DateTime throw and so gives NULL; the result is text in JetSql.DateFormat, not a
                // date value as in Jet.
                return JetSql.FormatDate(new DateTime(JetFunctions.Number(args[0]), 1, 1)
                    .AddMonths(JetFunctions.Number(args[1]) - 1).AddDays(JetFunctions.Number(args[2]) - 1));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    [SqliteFunction(Name = "NOCASE", FuncType = FunctionType.Collation)]
    internal sealed class JetNoCase : SqliteFunction
    {
        public override int Compare(string param1, string param2)
        {
            return string.Compare(param1, param2, StringComparison.OrdinalIgnoreCase);
        }
    }
}
