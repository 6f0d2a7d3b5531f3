// Stand-in for the Jet OLE DB provider: the Jet functions that eMis's SQL calls, registered as SQLite functions with
// Jet's meaning. Dates they produce are 'yyyy-MM-dd HH:mm:ss' text. date() and iif() are SQLite's own.
using System.Globalization;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    internal static class JetFunctions
    {
        private static readonly string[] formats = {
            "yyyy-M-d H:m:s", "yyyy-M-d H:m", "yyyy-M-d", "M/d/yyyy H:m:s", "M/d/yyyy h:m:s tt", "M/d/yyyy H:m", "M/d/yyyy" };

        public static void Register()
        {
            foreach (Type type in typeof(JetFunctions).GetNestedTypes(Reflection.BindingFlags.NonPublic))
                SqliteFunction.RegisterFunction(type);
        }

        public static DateTime ToDate(object value)
        {
            if (value is DateTime) return (DateTime)value;
            string str = Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
            DateTime dt;
            if (DateTime.TryParseExact(str, formats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out dt)) return dt;
            return DateTime.Parse(str, CultureInfo.InvariantCulture);
        }

        public static string CDate(object value)
        {
            return ToDate(value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        private static bool HasNull(object[] args)
        {
            foreach (object arg in args) if (arg == null || arg is DBNull) return true;
            return false;
        }

        private abstract class JetFunction : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                return HasNull(args) ? null : Call(args);
            }
            protected abstract object Call(object[] args);
            protected static int I(object value) { return Convert.ToInt32(value, CultureInfo.InvariantCulture); }
            protected static string S(object value) { return Convert.ToString(value, CultureInfo.InvariantCulture); }
        }

        [SqliteFunction(Name = "cdate", Arguments = 1, FuncType = FunctionType.Scalar)]
        private class FCDate : JetFunction { protected override object Call(object[] a) { return CDate(a[0]); } }

        // A value that Jet stores in a Date/Time column, or null when the text is no date (see OleDbConnection.KeepDates).
        [SqliteFunction(Name = "jetdate", Arguments = 1, FuncType = FunctionType.Scalar)]
        private class FJetDate : JetFunction
        {
            protected override object Call(object[] a) { try { return CDate(a[0]); } catch (FormatException) { return null; } }
        }

        [SqliteFunction(Name = "cstr", Arguments = 1, FuncType = FunctionType.Scalar)]
        private class FCStr : JetFunction { protected override object Call(object[] a) { return S(a[0]); } }

        [SqliteFunction(Name = "datediff", Arguments = 3, FuncType = FunctionType.Scalar)]
        private class FDateDiff : JetFunction
        {
            protected override object Call(object[] a)
            {
                DateTime d1 = ToDate(a[1]), d2 = ToDate(a[2]);
                // Only the intervals d, m and n are known here. Jet's DateDiff also takes yyyy, q,
                // y, w, ww, h and s, which in this stub fall through to the ArgumentException
                // below.
                switch (S(a[0]).ToLowerInvariant())
                {
                    case "d": return (d2.Date - d1.Date).TotalDays;
                    case "m": return (double)((d2.Year - d1.Year) * 12 + d2.Month - d1.Month);
                    case "n": return Math.Floor(d2.Ticks / (double)TimeSpan.TicksPerMinute) - Math.Floor(d1.Ticks / (double)TimeSpan.TicksPerMinute);
                }
                throw new ArgumentException("datediff interval " + a[0]);
            }
        }

        [SqliteFunction(Name = "dateadd", Arguments = 3, FuncType = FunctionType.Scalar)]
        private class FDateAdd : JetFunction
        {
            protected override object Call(object[] a)
            {
                // Only minutes can be added. Any other interval that Jet's DateAdd accepts, such
                // as d or m, throws here.
                if (S(a[0]).ToLowerInvariant() != "n") throw new ArgumentException("dateadd interval " + a[0]);
                return CDate(ToDate(a[2]).AddMinutes(Convert.ToDouble(a[1], CultureInfo.InvariantCulture)));
            }
        }

        [SqliteFunction(Name = "datepart", Arguments = 2, FuncType = FunctionType.Scalar)]
        private class FDatePart : JetFunction
        {
            protected override object Call(object[] a)
            {
                // Only quarters are given. Jet's DatePart also gives years, months, days,
                // weekdays, hours and more, which throw here.
                if (S(a[0]).ToLowerInvariant() != "q") throw new ArgumentException("datepart interval " + a[0]);
                return (ToDate(a[1]).Month + 2) / 3;
            }
        }

        [SqliteFunction(Name = "year", Arguments = 1, FuncType = FunctionType.Scalar)]
        private class FYear : JetFunction { protected override object Call(object[] a) { return ToDate(a[0]).Year; } }

        [SqliteFunction(Name = "month", Arguments = 1, FuncType = FunctionType.Scalar)]
        private class FMonth : JetFunction { protected override object Call(object[] a) { return ToDate(a[0]).Month; } }

        [SqliteFunction(Name = "day", Arguments = 1, FuncType = FunctionType.Scalar)]
        private class FDay : JetFunction { protected override object Call(object[] a) { return ToDate(a[0]).Day; } }

        [SqliteFunction(Name = "hour", Arguments = 1, FuncType = FunctionType.Scalar)]
        private class FHour : JetFunction { protected override object Call(object[] a) { return ToDate(a[0]).Hour; } }

        [SqliteFunction(Name = "minute", Arguments = 1, FuncType = FunctionType.Scalar)]
        private class FMinute : JetFunction { protected override object Call(object[] a) { return ToDate(a[0]).Minute; } }

        [SqliteFunction(Name = "jetleft", Arguments = 2, FuncType = FunctionType.Scalar)]
        private class FLeft : JetFunction
        {
            protected override object Call(object[] a) { string s = S(a[0]); return s.Substring(0, Math.Min(Math.Max(I(a[1]), 0), s.Length)); }
        }

        [SqliteFunction(Name = "len", Arguments = 1, FuncType = FunctionType.Scalar)]
        private class FLen : JetFunction { protected override object Call(object[] a) { return S(a[0]).Length; } }

        /// <summary>
        /// Only the three-argument form is registered, so the two-argument InStr(string, find) that
        /// Jet also takes finds no function here.
        /// </summary>
        [SqliteFunction(Name = "instr", Arguments = 3, FuncType = FunctionType.Scalar)]
        private class FInStr : JetFunction
        {
            protected override object Call(object[] a)
            {
                string s = S(a[1]);
                int start = I(a[0]);
                return start > s.Length ? 0 : s.IndexOf(S(a[2]), start - 1, StringComparison.OrdinalIgnoreCase) + 1;
            }
        }
    }
}
