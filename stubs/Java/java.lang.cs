// Stand-in for IKVM's java.lang (OpenJDK class library) on .NET: only the members the connector calls.
// Inside this namespace "System" means java.lang.System, so .NET is written global::System.
using Regex = global::System.Text.RegularExpressions.Regex;
using Match = global::System.Text.RegularExpressions.Match;
using CultureInfo = global::System.Globalization.CultureInfo;
using SerializationInfo = global::System.Runtime.Serialization.SerializationInfo;
using StreamingContext = global::System.Runtime.Serialization.StreamingContext;

namespace java.lang
{
    public class Object
    {
        public Object() { }
        public virtual string toString() => JavaText.ClassName(GetType()) + "@" + hashCode().ToString("x");
        public virtual bool equals(object obj) => ReferenceEquals(this, obj);
        public virtual int hashCode() => global::System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => toString();
        public override bool Equals(object obj) => equals(obj);
        public override int GetHashCode() => hashCode();

        public static string instancehelper_toString(object o)
        {
            if (o == null) throw new NullPointerException();
            return JavaText.ToJavaString(o);
        }

        public static bool instancehelper_equals(object o, object other)
        {
            if (o == null) throw new NullPointerException();
            return o.Equals(other);
        }
    }

    // Java text of .NET values (Java's toString / String.valueOf).
    internal static class JavaText
    {
        internal static string ClassName(global::System.Type t)
        {
            if (t.IsArray)
            {
                var e = t.GetElementType();
                string inner = e == typeof(int) ? "I" : e == typeof(long) ? "J" : e == typeof(bool) ? "Z" : e == typeof(byte) || e == typeof(sbyte) ? "B"
                    : e == typeof(char) ? "C" : e == typeof(double) ? "D" : e == typeof(float) ? "F" : e == typeof(short) ? "S"
                    : e.IsArray ? ClassName(e) : "L" + ClassName(e) + ";";
                return "[" + inner;
            }
            if (t == typeof(string)) return "java.lang.String";
            if (t == typeof(object)) return "java.lang.Object";
            return t.FullName?.Replace('+', '$') ?? t.Name;
        }

        internal static string ToJavaString(object o)
        {
            switch (o)
            {
                case null: return "null";
                case string s: return s;
                case Object jo: return jo.toString();
                case Throwable t: return t.toString();
                case global::System.Exception e: return ClassName(e.GetType()) + (e.Message != null ? ": " + e.Message : "");
                case bool b: return b ? "true" : "false";
                case double d: return Double.toString(d);
                case char c: return c.ToString();
                case global::System.IFormattable fm: return fm.ToString(null, CultureInfo.InvariantCulture);
                case global::System.Array a: return ClassName(a.GetType()) + "@" + global::System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(a).ToString("x");
                default: return o.ToString();
            }
        }
    }

    /// <summary>
    /// Runnable declares no run method in this stub, unlike Java's Runnable, where run() is its one
    /// method.
    /// </summary>
    public interface Runnable { }

    public class Class : Object
    {
        private Class() { }
    }

    public interface Iterable : global::System.Collections.IEnumerable
    {
        java.util.Iterator iterator();
    }

    public sealed class StackTraceElement : Object
    {
        private readonly string declaringClass, methodName, fileName;
        private readonly int lineNumber;
        public StackTraceElement(string declaringClass, string methodName, string fileName, int lineNumber)
        {
            this.declaringClass = declaringClass; this.methodName = methodName; this.fileName = fileName; this.lineNumber = lineNumber;
        }
        /// <summary>
        /// A line number of 0 is left out here, where Java prints it (as in "Foo.java:0"), and this
        /// stub never produces Java's "(Native Method)" form.
        /// </summary>
        public override string toString() =>
            declaringClass + "." + methodName + (fileName == null ? "(Unknown Source)" : "(" + fileName + (lineNumber > 0 ? ":" + lineNumber : "") + ")");
    }

    // ---- Throwable hierarchy (real CLR exceptions) ----

    public class Throwable : global::System.Exception
    {
        private readonly string detailMessage;
        public Throwable() : base(null) { }
        public Throwable(string message) : base(message) { detailMessage = message; }
        public Throwable(string message, global::System.Exception cause) : base(message, cause) { detailMessage = message; }
        protected Throwable(SerializationInfo info, StreamingContext context) : base(info, context) { detailMessage = base.Message; }

        public virtual string getMessage() => detailMessage;
        public override string Message => getMessage() ?? JavaText.ClassName(GetType());
        public virtual string toString()
        {
            string m = getMessage();
            return JavaText.ClassName(GetType()) + (m != null ? ": " + m : "");
        }

        public static string instancehelper_getMessage(global::System.Exception e)
        {
            if (e == null) throw new NullPointerException();
            return e is Throwable t ? t.getMessage() : e.Message;
        }

        public static void instancehelper_printStackTrace(global::System.Exception e, java.io.PrintWriter s)
        {
            if (e == null || s == null) throw new NullPointerException();
            s.println(JavaText.ToJavaString(e));
            foreach (var el in instancehelper_getStackTrace(e)) s.println("\tat " + el.toString());
            // Only the cause's own first line is printed, without its frames or any deeper causes,
            // where Java's printStackTrace also prints the cause's stack trace and each further
            // "Caused by" entry.
            if (e.InnerException != null) s.println("Caused by: " + JavaText.ToJavaString(e.InnerException));
            s.flush();
        }

        public static StackTraceElement[] instancehelper_getStackTrace(global::System.Exception e)
        {
            if (e == null) throw new NullPointerException();
            var frames = new global::System.Diagnostics.StackTrace(e, true).GetFrames();
            var list = new global::System.Collections.Generic.List<StackTraceElement>();
            foreach (var f in frames)
            {
                var m = f.GetMethod();
                if (m == null) continue;
                string file = f.GetFileName();
                if (file != null) file = global::System.IO.Path.GetFileName(file);
                list.Add(new StackTraceElement(m.DeclaringType == null ? "" : JavaText.ClassName(m.DeclaringType), m.Name, file, f.GetFileLineNumber()));
            }
            return list.ToArray();
        }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
        public Exception(string message, global::System.Exception cause) : base(message, cause) { }
        protected Exception(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
        public RuntimeException(string message, global::System.Exception cause) : base(message, cause) { }
        protected RuntimeException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    public class InterruptedException : Exception
    {
        public InterruptedException() { }
        public InterruptedException(string message) : base(message) { }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message) : base(message) { }
        public IllegalArgumentException(string message, global::System.Exception cause) : base(message, cause) { }
    }

    public class NumberFormatException : IllegalArgumentException
    {
        public NumberFormatException(string message) : base(message) { }
        internal static NumberFormatException forInputString(string s) =>
            new NumberFormatException(s == null ? "null" : "For input string: \"" + s + "\"");
    }

    public class NullPointerException : RuntimeException
    {
        public NullPointerException() { }
        public NullPointerException(string message) : base(message) { }
    }

    public class ClassCastException : RuntimeException
    {
        public ClassCastException(string message) : base(message) { }
    }

    public class ArithmeticException : RuntimeException
    {
        public ArithmeticException(string message) : base(message) { }
    }

    public class UnsupportedOperationException : RuntimeException
    {
        public UnsupportedOperationException() { }
        public UnsupportedOperationException(string message) : base(message) { }
    }

    public class IndexOutOfBoundsException : RuntimeException
    {
        public IndexOutOfBoundsException(string message) : base(message) { }
    }

    public class ArrayIndexOutOfBoundsException : IndexOutOfBoundsException
    {
        public ArrayIndexOutOfBoundsException(string message) : base(message) { }
    }

    public class StringIndexOutOfBoundsException : IndexOutOfBoundsException
    {
        public StringIndexOutOfBoundsException(string message) : base(message) { }
    }

    public class ArrayStoreException : RuntimeException
    {
        public ArrayStoreException(string message) : base(message) { }
    }

    // ---- boxed primitives ----

    public sealed class Boolean : Object
    {
        public static readonly Boolean TRUE = new Boolean(true);
        public static readonly Boolean FALSE = new Boolean(false);
        private readonly bool value;
        private Boolean(bool value) { this.value = value; }
        public static Boolean valueOf(bool b) => b ? TRUE : FALSE;
        public bool booleanValue() => value;
        public override string toString() => value ? "true" : "false";
        /// <summary>
        /// equals compares by value as in Java, but hashCode is not overridden, so it stays the
        /// identity hash rather than Java's 1231 for true and 1237 for false.
        /// </summary>
        public override bool equals(object obj) => obj is Boolean b && b.value == value;
    }

    public sealed class Long : Object
    {
        private readonly long value;
        public Long(long value) { this.value = value; }
        /// <summary>
        /// valueOf always allocates a new Long here, whereas Java's Long.valueOf returns cached
        /// instances for -128 to 127.
        /// </summary>
        public static Long valueOf(long l) => new Long(l);
        public int intValue() => unchecked((int)value);
        public long longValue() => value;
        public override string toString() => value.ToString(CultureInfo.InvariantCulture);
        /// <summary>
        /// hashCode is not overridden, so equal Long values get identity hashes, unlike Java's
        /// Long.hashCode, which is computed from the value.
        /// </summary>
        public override bool equals(object obj) => obj is Long l && l.value == value;

        public static long parseLong(string s, int radix)
        {
            // A radix outside 2..36 gets the "For input string" message here, while Java's message
            // names the radix instead.
            if (s == null || radix < 2 || radix > 36) throw NumberFormatException.forInputString(s);
            int i = 0;
            bool neg = false;
            if (s.Length > 0 && (s[0] == '-' || s[0] == '+')) { neg = s[0] == '-'; i = 1; }
            if (i >= s.Length) throw NumberFormatException.forInputString(s);
            global::System.Numerics.BigInteger acc = 0;
            for (; i < s.Length; i++)
            {
                int d = global::System.Globalization.CharUnicodeInfo.GetDecimalDigitValue(s[i]);
                char c = char.ToLowerInvariant(s[i]);
                if (d < 0 && c >= 'a' && c <= 'z') d = c - 'a' + 10;
                if (d < 0 || d >= radix) throw NumberFormatException.forInputString(s);
                acc = acc * radix + d;
            }
            if (neg) acc = -acc;
            if (acc < long.MinValue || acc > long.MaxValue) throw NumberFormatException.forInputString(s);
            return (long)acc;
        }
    }

    public sealed class Integer : Object
    {
        private readonly int value;
        public Integer(int value) { this.value = value; }
        public static Integer valueOf(int i) => new Integer(i);
        public static Integer valueOf(string s) => new Integer(parseInt(s));
        public static int parseInt(string s)
        {
            long v = Long.parseLong(s, 10);
            if (v < int.MinValue || v > int.MaxValue) throw NumberFormatException.forInputString(s);
            return (int)v;
        }
        public static int signum(int i) => i > 0 ? 1 : i < 0 ? -1 : 0;
        public static string toString(int i) => i.ToString(CultureInfo.InvariantCulture);
        /// <summary>
        /// Integer overrides neither equals nor hashCode in this stub, so two Integers of the same
        /// value are unequal, unlike Java's value-based Integer.equals.
        /// </summary>
        public int compareTo(Integer other) => value.CompareTo(other.value);
        public int intValue() => value;
        public override string toString() => value.ToString(CultureInfo.InvariantCulture);
    }

    public sealed class Double : Object
    {
        private readonly double value;
        public Double(double value) { this.value = value; }
        public static Double valueOf(double d) => new Double(d);
        public override string toString() => toString(value);
        /// <summary>
        /// NaN payloads are compared bit for bit here, while Java's Double.equals uses
        /// doubleToLongBits, which folds every NaN into one canonical value, so any two NaNs are
        /// equal there. hashCode is not overridden either.
        /// </summary>
        public override bool equals(object obj) => obj is Double d && global::System.BitConverter.DoubleToInt64Bits(d.value) == global::System.BitConverter.DoubleToInt64Bits(value);

        // Java's Double.toString: shortest digits; plain notation for 1e-3 <= |d| < 1e7, else d.dddE±n.
        public static string toString(double d)
        {
            if (double.IsNaN(d)) return "NaN";
            if (double.IsPositiveInfinity(d)) return "Infinity";
            if (double.IsNegativeInfinity(d)) return "-Infinity";
            if (d == 0) return global::System.BitConverter.DoubleToInt64Bits(d) < 0 ? "-0.0" : "0.0";
            string sign = d < 0 ? "-" : "";
            string shortest = global::System.Math.Abs(d).ToString("R", CultureInfo.InvariantCulture);
            // digits and exponent from the shortest round-trip text
            string mant = shortest, expPart = "0";
            int ei = shortest.IndexOfAny(new[] { 'E', 'e' });
            if (ei >= 0) { mant = shortest.Substring(0, ei); expPart = shortest.Substring(ei + 1); }
            int exp = int.Parse(expPart, CultureInfo.InvariantCulture);
            int dot = mant.IndexOf('.');
            string intPart = dot < 0 ? mant : mant.Substring(0, dot);
            string frac = dot < 0 ? "" : mant.Substring(dot + 1);
            string digits = (intPart + frac).TrimStart('0');
            int lead = (intPart + frac).Length - digits.Length;
            int pointPos = intPart.Length + exp - lead; // position of the decimal point relative to digits
            digits = digits.TrimEnd('0');
            if (digits.Length == 0) digits = "0";
            double abs = global::System.Math.Abs(d);
            if (abs >= 1e-3 && abs < 1e7)
            {
                string ip, fp;
                if (pointPos <= 0) { ip = "0"; fp = new string('0', -pointPos) + digits; }
                else if (pointPos >= digits.Length) { ip = digits + new string('0', pointPos - digits.Length); fp = "0"; }
                else { ip = digits.Substring(0, pointPos); fp = digits.Substring(pointPos); }
                return sign + ip + "." + fp;
            }
            string m = digits.Substring(0, 1) + "." + (digits.Length > 1 ? digits.Substring(1) : "0");
            return sign + m + "E" + (pointPos - 1).ToString(CultureInfo.InvariantCulture);
        }
    }

    // ---- String helpers (IKVM's instancehelper_* statics; Java strings are System.String) ----

    public static class String
    {
        public static string valueOf(object obj) => JavaText.ToJavaString(obj);

        private static string Npe(string s) => s ?? throw new NullPointerException();

        public static string[] instancehelper_split(string s, string regex)
        {
            Npe(s);
            if (regex == null) throw new NullPointerException();
            var list = new global::System.Collections.Generic.List<string>();
            int start = 0;
            foreach (Match m in JavaRegex.Get(regex).Matches(s))
            {
                if (m.Length == 0 && (m.Index == 0 || m.Index >= s.Length)) continue;
                if (m.Index == 0 && m.Length > 0 && start == 0) { list.Add(""); start = m.Index + m.Length; continue; }
                list.Add(s.Substring(start, m.Index - start));
                start = m.Index + m.Length;
            }
            if (list.Count == 0) return new[] { s };
            list.Add(s.Substring(start));
            int n = list.Count;
            while (n > 0 && list[n - 1].Length == 0) n--;
            return list.GetRange(0, n).ToArray();
        }

        public static string instancehelper_replaceAll(string s, string regex, string replacement)
        {
            Npe(s);
            if (regex == null || replacement == null) throw new NullPointerException();
            return JavaRegex.Get(regex).Replace(s, m => JavaRegex.ExpandReplacement(m, replacement));
        }

        public static string instancehelper_substring(string s, int beginIndex)
        {
            Npe(s);
            if (beginIndex < 0 || beginIndex > s.Length)
                throw new StringIndexOutOfBoundsException("String index out of range: " + (s.Length - beginIndex));
            return s.Substring(beginIndex);
        }

        public static string instancehelper_substring(string s, int beginIndex, int endIndex)
        {
            Npe(s);
            if (beginIndex < 0 || endIndex > s.Length || beginIndex > endIndex)
                throw new StringIndexOutOfBoundsException("begin " + beginIndex + ", end " + endIndex + ", length " + s.Length);
            return s.Substring(beginIndex, endIndex - beginIndex);
        }

        public static int instancehelper_indexOf(string s, string str)
        {
            Npe(s); if (str == null) throw new NullPointerException();
            return s.IndexOf(str, global::System.StringComparison.Ordinal);
        }

        public static int instancehelper_lastIndexOf(string s, string str)
        {
            Npe(s); if (str == null) throw new NullPointerException();
            return str.Length == 0 ? s.Length : s.LastIndexOf(str, global::System.StringComparison.Ordinal);
        }

        /// <summary>
        /// The code point is cast to char, so a value above 0xFFFF is truncated rather than
        /// searched as a surrogate pair as Java does.
        /// </summary>
        public static int instancehelper_lastIndexOf(string s, int ch) => Npe(s).LastIndexOf((char)ch);

        public static string instancehelper_replace(string s, char oldChar, char newChar) => Npe(s).Replace(oldChar, newChar);

        public static int instancehelper_length(string s) => Npe(s).Length;

        public static bool instancehelper_startsWith(string s, string prefix)
        {
            Npe(s); if (prefix == null) throw new NullPointerException();
            return s.StartsWith(prefix, global::System.StringComparison.Ordinal);
        }

        public static bool instancehelper_endsWith(string s, string suffix)
        {
            Npe(s); if (suffix == null) throw new NullPointerException();
            return s.EndsWith(suffix, global::System.StringComparison.Ordinal);
        }

        public static string instancehelper_trim(string s)
        {
            Npe(s);
            int b = 0, e = s.Length;
            while (b < e && s[b] <= ' ') b++;
            while (e > b && s[e - 1] <= ' ') e--;
            return s.Substring(b, e - b);
        }

        /// <summary>
        /// Invariant casing is used whatever the default locale, while Java's toLowerCase() follows
        /// the default locale, which gives other results in Turkish, for example.
        /// </summary>
        public static string instancehelper_toLowerCase(string s) => Npe(s).ToLowerInvariant();

        public static bool instancehelper_isEmpty(string s) => Npe(s).Length == 0;

        // A null receiver gives false (the code's comments rely on it) instead of Java's NullPointerException.
        public static bool instancehelper_equals(string s, object other) => s != null && other is string o && string.Equals(s, o, global::System.StringComparison.Ordinal);

        /// <summary>
        /// As with equals above, a null receiver gives false here instead of Java's
        /// NullPointerException.
        /// </summary>
        public static bool instancehelper_equalsIgnoreCase(string s, string other) =>
            s != null && other != null && string.Equals(s, other, global::System.StringComparison.OrdinalIgnoreCase);
    }

    // Java regex dialect on .NET Regex (\Q..\E quoting, cached).
    internal static class JavaRegex
    {
        private static readonly global::System.Collections.Concurrent.ConcurrentDictionary<string, Regex> cache = new();

        internal static Regex Get(string javaRegex)
        {
            return cache.GetOrAdd(javaRegex, r =>
            {
                try { return new Regex(Translate(r), global::System.Text.RegularExpressions.RegexOptions.CultureInvariant); }
                catch (global::System.ArgumentException e) { throw new java.util.regex.PatternSyntaxException(e.Message, r, -1); }
            });
        }

        /// <summary>
        /// Only \Q...\E quoting is translated. Any other Java syntax goes to .NET Regex as written,
        /// so a construct .NET lacks, such as a possessive quantifier like a*+, ends as a
        /// PatternSyntaxException instead of being matched as Java would.
        /// </summary>
        internal static string Translate(string r)
        {
            if (r.IndexOf("\\Q", global::System.StringComparison.Ordinal) < 0) return r;
            var sb = new global::System.Text.StringBuilder();
            int i = 0;
            while (i < r.Length)
            {
                if (r[i] == '\\' && i + 1 < r.Length)
                {
                    if (r[i + 1] == 'Q')
                    {
                        int end = r.IndexOf("\\E", i + 2, global::System.StringComparison.Ordinal);
                        string lit = end < 0 ? r.Substring(i + 2) : r.Substring(i + 2, end - i - 2);
                        sb.Append(Regex.Escape(lit));
                        i = end < 0 ? r.Length : end + 2;
                        continue;
                    }
                    sb.Append(r, i, 2); i += 2; continue;
                }
                sb.Append(r[i]); i++;
            }
            return sb.ToString();
        }

        internal static string ExpandReplacement(Match m, string rep)
        {
            var sb = new global::System.Text.StringBuilder();
            for (int i = 0; i < rep.Length; i++)
            {
                char c = rep[i];
                if (c == '\\')
                {
                    if (++i >= rep.Length) throw new IllegalArgumentException("character to be escaped is missing");
                    sb.Append(rep[i]);
                }
                else if (c == '$')
                {
                    // A $ must be followed by a digit here, so named references such as ${name},
                    // which Java's replaceAll accepts, throw "Illegal group reference".
                    if (++i >= rep.Length || !char.IsDigit(rep[i])) throw new IllegalArgumentException("Illegal group reference");
                    int g = rep[i] - '0';
                    if (g >= m.Groups.Count) throw new IndexOutOfBoundsException("No group " + g);
                    while (i + 1 < rep.Length && char.IsDigit(rep[i + 1]) && g * 10 + (rep[i + 1] - '0') < m.Groups.Count) g = g * 10 + (rep[++i] - '0');
                    sb.Append(m.Groups[g].Value);
                }
                else sb.Append(c);
            }
            return sb.ToString();
        }
    }

    public sealed class StringBuilder : Object
    {
        private readonly global::System.Text.StringBuilder sb = new();
        public StringBuilder() { }
        public StringBuilder append(string s) { sb.Append(s ?? "null"); return this; }
        public StringBuilder append(object o) { sb.Append(JavaText.ToJavaString(o)); return this; }
        public int length() => sb.Length;
        public StringBuilder deleteCharAt(int index)
        {
            if (index < 0 || index >= sb.Length) throw new StringIndexOutOfBoundsException("index " + index + ",length " + sb.Length);
            sb.Remove(index, 1); return this;
        }
        public int lastIndexOf(string str) => String.instancehelper_lastIndexOf(sb.ToString(), str);
        public override string toString() => sb.ToString();
    }

    public sealed class StringBuffer : Object
    {
        private readonly global::System.Text.StringBuilder sb = new();
        public StringBuffer() { }
        public StringBuffer append(string s) { lock (sb) sb.Append(s ?? "null"); return this; }
        public int length() { lock (sb) return sb.Length; }
        public override string toString() { lock (sb) return sb.ToString(); }
    }

    public static class System
    {
        public static readonly java.io.PrintStream @out = new java.io.PrintStream(global::System.Console.Out);
        private static readonly global::System.Collections.Concurrent.ConcurrentDictionary<string, string> props = new();

        public static long currentTimeMillis() => global::System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        public static string getenv(string name) => global::System.Environment.GetEnvironmentVariable(name ?? throw new NullPointerException());
        /// <summary>
        /// The value goes only into this class's own map, and an empty key is accepted, while
        /// Java's setProperty rejects an empty key with IllegalArgumentException.
        /// </summary>
        public static string setProperty(string key, string value)
        {
            if (key == null || value == null) throw new NullPointerException();
            string old = null;
            props.AddOrUpdate(key, value, (k, o) => { old = o; return value; });
            return old;
        }
    }

    public class Thread : Object
    {
        private readonly global::System.Threading.Thread thread;
        private Thread(global::System.Threading.Thread t) { thread = t; }
        [global::System.ThreadStatic] private static Thread current;
        public static Thread currentThread() => current ??= new Thread(global::System.Threading.Thread.CurrentThread);
        public long getId() => thread.ManagedThreadId;
        public static void sleep(long millis)
        {
            if (millis < 0) throw new IllegalArgumentException("timeout value is negative");
            try { global::System.Threading.Thread.Sleep(global::System.TimeSpan.FromMilliseconds(millis)); }
            catch (global::System.Threading.ThreadInterruptedException) { throw new InterruptedException("sleep interrupted"); }
        }
    }
}

namespace java.lang.reflect
{
    public interface Type { }
}
