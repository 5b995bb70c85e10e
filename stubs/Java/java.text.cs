// Stand-in for IKVM's java.text (OpenJDK class library) on .NET: only the members the connector calls.
// SimpleDateFormat interprets Java pattern letters itself (format and lenient parse) in the default time zone.
using Gen = global::System.Collections.Generic;
using CultureInfo = global::System.Globalization.CultureInfo;
using DateTime = global::System.DateTime;
using TimeSpan = global::System.TimeSpan;
using java.lang;

namespace java.text
{
    public class ParseException : java.lang.Exception
    {
        /// <summary>
        /// The offset is dropped here, unlike Java, which keeps it for getErrorOffset.
        /// </summary>
        public ParseException(string s, int errorOffset) : base(s) { }
    }

    public abstract class DateFormat : java.lang.Object
    {
        protected DateFormat() { }
        public abstract string format(java.util.Date date);
        public abstract java.util.Date parse(string source);
    }

    public class SimpleDateFormat : DateFormat
    {
        private struct Tok { public char letter; public int count; public string literal; }

        private readonly Gen.List<Tok> toks = new Gen.List<Tok>();
        private readonly CultureInfo culture;
        private readonly global::System.TimeZoneInfo zone = global::System.TimeZoneInfo.Local;

        public SimpleDateFormat(string pattern) : this(pattern, java.util.Locale.getDefault()) { }

        public SimpleDateFormat(string pattern, java.util.Locale locale)
        {
            if (pattern == null || locale == null) throw new NullPointerException();
            culture = locale.ToCulture();
            Compile(pattern);
        }

        private void Compile(string p)
        {
            var lit = new global::System.Text.StringBuilder();
            void flush() { if (lit.Length > 0) { toks.Add(new Tok { literal = lit.ToString() }); lit.Clear(); } }
            for (int i = 0; i < p.Length; i++)
            {
                char c = p[i];
                if (c == '\'')
                {
                    if (i + 1 < p.Length && p[i + 1] == '\'') { lit.Append('\''); i++; continue; }
                    int end = p.IndexOf('\'', i + 1);
                    while (end >= 0 && end + 1 < p.Length && p[end + 1] == '\'') { lit.Append(p, i + 1, end - i); i = end + 1; end = p.IndexOf('\'', i + 1); }
                    if (end < 0) throw new IllegalArgumentException("Unterminated quote");
                    lit.Append(p, i + 1, end - i - 1);
                    i = end;
                }
                else if (char.IsAsciiLetter(c))
                {
                    // Letters outside this set throw here even where Java accepts them as pattern
                    // letters, such as a, S or Z.
                    if ("yMdHmsEz".IndexOf(c) < 0) throw new IllegalArgumentException("Illegal pattern character '" + c + "'");
                    flush();
                    int n = 1;
                    while (i + 1 < p.Length && p[i + 1] == c) { n++; i++; }
                    toks.Add(new Tok { letter = c, count = n });
                }
                else lit.Append(c);
            }
            flush();
        }

        private static string Pad(long v, int n) => v.ToString(CultureInfo.InvariantCulture).PadLeft(n, '0');

        public override string format(java.util.Date date)
        {
            if (date == null) throw new NullPointerException();
            var t = global::System.TimeZoneInfo.ConvertTime(date.ToUtc(), zone);
            var dtf = culture.DateTimeFormat;
            var sb = new global::System.Text.StringBuilder();
            foreach (var k in toks)
            {
                int n = k.count;
                // A z token writes nothing here, while Java writes the time zone's name.
                switch (k.letter)
                {
                    case '\0': sb.Append(k.literal); break;
                    // Every y count pads the whole year, so yy gives all four digits of a
                    // four-digit year, where Java writes only the last two.
                    case 'y': sb.Append(Pad(t.Year, n)); break;
                    case 'M': sb.Append(n >= 4 ? dtf.GetMonthName(t.Month) : n == 3 ? dtf.GetAbbreviatedMonthName(t.Month) : Pad(t.Month, n)); break;
                    case 'd': sb.Append(Pad(t.Day, n)); break;
                    case 'H': sb.Append(Pad(t.Hour, n)); break;
                    case 'm': sb.Append(Pad(t.Minute, n)); break;
                    case 's': sb.Append(Pad(t.Second, n)); break;
                    case 'E': sb.Append(n >= 4 ? dtf.GetDayName(t.DayOfWeek) : dtf.GetAbbreviatedDayName(t.DayOfWeek)); break;
                }
            }
            return sb.ToString();
        }

        private static bool IsNumeric(Tok k) => "yMdHms".IndexOf(k.letter) >= 0 && !(k.letter == 'M' && k.count >= 3);

        public override java.util.Date parse(string source)
        {
            if (source == null) throw new NullPointerException();
            int pos = 0;
            long year = 1970, month = 1, day = 1, hour = 0, minute = 0, second = 0;
            int? offsetMinutes = null;
            ParseException fail() => new ParseException("Unparseable date: \"" + source + "\"", pos);

            foreach (var k in toks)
            {
                if (k.letter == '\0')
                {
                    foreach (char c in k.literal)
                    {
                        if (char.IsWhiteSpace(c))
                        {
                            if (pos >= source.Length || !char.IsWhiteSpace(source[pos])) throw fail();
                            while (pos < source.Length && char.IsWhiteSpace(source[pos])) pos++;
                        }
                        else
                        {
                            if (pos >= source.Length || source[pos] != c) throw fail();
                            pos++;
                        }
                    }
                    continue;
                }
                while (pos < source.Length && char.IsWhiteSpace(source[pos])) pos++;
                if (IsNumeric(k))
                {
                    int start = pos;
                    while (pos < source.Length && pos - start < 18 && char.IsAsciiDigit(source[pos])) pos++;
                    if (pos == start) throw fail();
                    long v = long.Parse(source.Substring(start, pos - start), CultureInfo.InvariantCulture);
                    switch (k.letter)
                    {
                        case 'y': year = v; break;
                        case 'M': month = v; break;
                        case 'd': day = v; break;
                        case 'H': hour = v; break;
                        case 'm': minute = v; break;
                        case 's': second = v; break;
                    }
                    continue;
                }
                var dtf = culture.DateTimeFormat;
                switch (k.letter)
                {
                    case 'M':
                        {
                            int m = MatchName(source, ref pos, i => dtf.GetMonthName(i), i => dtf.GetAbbreviatedMonthName(i), 1, 12);
                            if (m < 0) throw fail();
                            month = m;
                            break;
                        }
                    case 'E':
                        if (MatchName(source, ref pos, i => dtf.GetDayName((global::System.DayOfWeek)i), i => dtf.GetAbbreviatedDayName((global::System.DayOfWeek)i), 0, 6) < 0) throw fail();
                        break;
                    case 'z':
                        offsetMinutes = ParseOffset(source, ref pos) ?? throw fail();
                        break;
                }
            }
            try
            {
                var dt = new DateTime((int)year, 1, 1, 0, 0, 0, global::System.DateTimeKind.Unspecified)
                    .AddMonths((int)(month - 1)).AddDays(day - 1).AddHours(hour).AddMinutes(minute).AddSeconds(second);
                TimeSpan off = offsetMinutes.HasValue ? TimeSpan.FromMinutes(offsetMinutes.Value) : zone.GetUtcOffset(dt);
                return new java.util.Date(new global::System.DateTimeOffset(dt, off).ToUnixTimeMilliseconds());
            }
            catch (global::System.ArgumentException) { throw fail(); }
        }

        private static int MatchName(string s, ref int pos, global::System.Func<int, string> full, global::System.Func<int, string> abbr, int from, int to)
        {
            int best = -1, bestLen = 0;
            for (int i = from; i <= to; i++)
            {
                foreach (var name in new[] { full(i), abbr(i) })
                {
                    if (!string.IsNullOrEmpty(name) && name.Length > bestLen && string.Compare(s, pos, name, 0, name.Length, global::System.StringComparison.OrdinalIgnoreCase) == 0
                        && pos + name.Length <= s.Length)
                    { best = i; bestLen = name.Length; }
                }
            }
            if (best >= 0) pos += bestLen;
            return best;
        }

        // "+0100" (what follows the server's "GMT"); minutes east of UTC.
        private static int? ParseOffset(string s, ref int pos)
        {
            // Only a sign and four digits are read here, while Java's z parsing also takes zone
            // names and GMT-prefixed offsets.
            var m = global::System.Text.RegularExpressions.Regex.Match(s.Substring(pos), @"^([+-])(\d\d)(\d\d)");
            if (!m.Success) return null;
            pos += m.Length;
            int minutes = int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) * 60 + int.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture);
            return m.Groups[1].Value == "-" ? -minutes : minutes;
        }
    }
}
