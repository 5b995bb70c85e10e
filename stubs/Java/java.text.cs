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
                    if ("GyMdHhkKmsSEazZX".IndexOf(c) < 0) throw new IllegalArgumentException("Illegal pattern character '" + c + "'");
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

        private static string Offset(TimeSpan off, bool colon, bool minutes)
        {
            string sign = off < TimeSpan.Zero ? "-" : "+";
            off = off.Duration();
            return sign + Pad(off.Hours, 2) + (minutes ? (colon ? ":" : "") + Pad(off.Minutes, 2) : "");
        }

        public override string format(java.util.Date date)
        {
            if (date == null) throw new NullPointerException();
            var t = global::System.TimeZoneInfo.ConvertTime(date.ToUtc(), zone);
            var dtf = culture.DateTimeFormat;
            var sb = new global::System.Text.StringBuilder();
            foreach (var k in toks)
            {
                int n = k.count;
                switch (k.letter)
                {
                    case '\0': sb.Append(k.literal); break;
                    case 'G': sb.Append("AD"); break;
                    case 'y': sb.Append(n == 2 ? Pad(t.Year % 100, 2) : Pad(t.Year, n)); break;
                    case 'M': sb.Append(n >= 4 ? dtf.GetMonthName(t.Month) : n == 3 ? dtf.GetAbbreviatedMonthName(t.Month) : Pad(t.Month, n)); break;
                    case 'd': sb.Append(Pad(t.Day, n)); break;
                    case 'H': sb.Append(Pad(t.Hour, n)); break;
                    case 'k': sb.Append(Pad(t.Hour == 0 ? 24 : t.Hour, n)); break;
                    case 'K': sb.Append(Pad(t.Hour % 12, n)); break;
                    case 'h': sb.Append(Pad(t.Hour % 12 == 0 ? 12 : t.Hour % 12, n)); break;
                    case 'm': sb.Append(Pad(t.Minute, n)); break;
                    case 's': sb.Append(Pad(t.Second, n)); break;
                    case 'S': sb.Append(Pad(t.Millisecond, n)); break;
                    case 'E': sb.Append(n >= 4 ? dtf.GetDayName(t.DayOfWeek) : dtf.GetAbbreviatedDayName(t.DayOfWeek)); break;
                    case 'a': sb.Append(t.Hour < 12 ? "AM" : "PM"); break;
                    case 'z':
                        if (t.Offset == TimeSpan.Zero) sb.Append(zone.Id == "UTC" || zone.Id == "Etc/UTC" || zone.Id == "Coordinated Universal Time" ? "UTC" : "GMT");
                        else sb.Append("GMT" + Offset(t.Offset, true, true));
                        break;
                    case 'Z': sb.Append(Offset(t.Offset, false, true)); break;
                    case 'X': sb.Append(t.Offset == TimeSpan.Zero ? "Z" : Offset(t.Offset, n == 3, n >= 2)); break;
                }
            }
            return sb.ToString();
        }

        private static readonly Gen.Dictionary<string, int> zoneNames = new Gen.Dictionary<string, int>(global::System.StringComparer.OrdinalIgnoreCase)
        {
            ["UTC"] = 0, ["GMT"] = 0, ["UT"] = 0, ["Z"] = 0, ["EST"] = -300, ["EDT"] = -240, ["CST"] = -360, ["CDT"] = -300,
            ["MST"] = -420, ["MDT"] = -360, ["PST"] = -480, ["PDT"] = -420, ["CET"] = 60, ["CEST"] = 120, ["BST"] = 60,
            ["EET"] = 120, ["EEST"] = 180, ["WET"] = 0, ["WEST"] = 60, ["IST"] = 330, ["JST"] = 540,
        };

        private static bool IsNumeric(Tok k) => k.letter != '\0' && ("yMdHhkKmsS".IndexOf(k.letter) >= 0) && !(k.letter == 'M' && k.count >= 3);

        public override java.util.Date parse(string source)
        {
            if (source == null) throw new NullPointerException();
            int pos = 0;
            long year = 1970, month = 1, day = 1, hour = 0, minute = 0, second = 0, milli = 0;
            int ampm = -1;
            bool twoDigitYear = false;
            int? offsetMinutes = null;
            ParseException fail() => new ParseException("Unparseable date: \"" + source + "\"", pos);

            for (int ti = 0; ti < toks.Count; ti++)
            {
                var k = toks[ti];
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
                    bool abut = ti + 1 < toks.Count && IsNumeric(toks[ti + 1]);
                    int start = pos, max = abut ? k.count : int.MaxValue;
                    bool neg = false;
                    if (k.letter == 'y' && pos < source.Length && source[pos] == '-') { neg = true; pos++; start++; }
                    while (pos < source.Length && pos - start < max && char.IsAsciiDigit(source[pos])) pos++;
                    if (pos == start || pos - start > 18) throw fail();
                    long v = long.Parse(source.Substring(start, pos - start), CultureInfo.InvariantCulture);
                    if (neg) v = -v;
                    switch (k.letter)
                    {
                        case 'y': year = v; twoDigitYear = k.count <= 2 && pos - start == 2 && !neg; break;
                        case 'M': month = v; break;
                        case 'd': day = v; break;
                        case 'H': hour = v; break;
                        case 'k': hour = v == 24 ? 0 : v; break;
                        case 'K': hour = v; break;
                        case 'h': hour = v == 12 ? 0 : v; break;
                        case 'm': minute = v; break;
                        case 's': second = v; break;
                        case 'S': milli = v; break;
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
                    case 'a':
                        {
                            int m = MatchName(source, ref pos, i => i == 0 ? "AM" : "PM", i => i == 0 ? "AM" : "PM", 0, 1);
                            if (m < 0) throw fail();
                            ampm = m;
                            break;
                        }
                    case 'G':
                        if (MatchName(source, ref pos, i => i == 0 ? "BC" : "AD", i => i == 0 ? "BC" : "AD", 0, 1) < 0) throw fail();
                        break;
                    case 'z':
                    case 'Z':
                    case 'X':
                        {
                            int? off = ParseZone(source, ref pos);
                            if (off == null) throw fail();
                            offsetMinutes = off;
                            break;
                        }
                }
            }
            if (pos == 0 && toks.Count > 0) throw fail();
            if (ampm == 1 && hour < 12) hour += 12;
            if (twoDigitYear)
            {
                int now = DateTime.Now.Year, century = (now - 80) / 100 * 100;
                year += century;
                if (year < now - 80) year += 100;
            }
            try
            {
                var dt = new DateTime((int)year, 1, 1, 0, 0, 0, global::System.DateTimeKind.Unspecified)
                    .AddMonths((int)(month - 1)).AddDays(day - 1).AddHours(hour).AddMinutes(minute).AddSeconds(second).AddMilliseconds(milli);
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

        // "GMT+01:00", "GMT+0100", "+0100", "+01:00", "+01", "Z", "UTC", "CET"...; result in minutes east of UTC.
        private static int? ParseZone(string s, ref int pos)
        {
            int p = pos;
            int? baseOff = null;
            foreach (var prefix in new[] { "GMT", "UTC", "UT" })
            {
                if (string.Compare(s, p, prefix, 0, prefix.Length, global::System.StringComparison.OrdinalIgnoreCase) == 0 && p + prefix.Length <= s.Length)
                {
                    p += prefix.Length; baseOff = 0; break;
                }
            }
            if (p < s.Length && (s[p] == '+' || s[p] == '-'))
            {
                int sign = s[p] == '-' ? -1 : 1;
                int q = p + 1, start = q;
                while (q < s.Length && char.IsAsciiDigit(s[q]) && q - start < 4) q++;
                int digits = q - start;
                int h, m = 0;
                if (digits == 4) { h = int.Parse(s.Substring(start, 2)); m = int.Parse(s.Substring(start + 2, 2)); }
                else if (digits == 1 || digits == 2)
                {
                    h = int.Parse(s.Substring(start, digits));
                    if (q + 3 <= s.Length && s[q] == ':' && char.IsAsciiDigit(s[q + 1]) && char.IsAsciiDigit(s[q + 2]))
                    {
                        m = int.Parse(s.Substring(q + 1, 2)); q += 3;
                    }
                }
                else return baseOff == null ? null : Done(ref pos, p, 0);
                if (h > 23 || m > 59) return null;
                return Done(ref pos, q, sign * (h * 60 + m));
            }
            if (baseOff != null) return Done(ref pos, p, 0);
            int e = p;
            while (e < s.Length && char.IsAsciiLetter(s[e])) e++;
            if (e > p && zoneNames.TryGetValue(s.Substring(p, e - p), out int named)) return Done(ref pos, e, named);
            return null;
        }

        private static int? Done(ref int pos, int newPos, int value) { pos = newPos; return value; }
    }
}
