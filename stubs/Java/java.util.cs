// Stand-in for IKVM's java.util, java.util.concurrent(.atomic/.locks) and java.util.regex (OpenJDK class library) on .NET:
// only the members the connector calls. All collections are raw (object elements) and enumerable with foreach.
using Gen = global::System.Collections.Generic;
using CultureInfo = global::System.Globalization.CultureInfo;
using java.lang;

namespace java.util
{
    public interface Iterator
    {
        bool hasNext();
        object next();
    }

    public interface Collection : Iterable
    {
        int size();
        bool isEmpty();
        bool contains(object o);
        bool add(object o);
        bool remove(object o);
        void clear();
        object[] toArray(object[] a);
    }

    public interface List : Collection
    {
        object get(int index);
        object set(int index, object element);
        object remove(int index);
    }

    public interface Set : Collection { }

    public interface Map
    {
        int size();
        bool isEmpty();
        object get(object key);
        object put(object key, object value);
        bool containsKey(object key);
        object remove(object key);
        void clear();
        Set keySet();
        Set entrySet();

        public interface Entry
        {
            object getKey();
            object getValue();
        }
    }

    internal sealed class IteratorEnumerator : global::System.Collections.IEnumerator
    {
        private readonly Iterator it;
        private object current;
        internal IteratorEnumerator(Iterator it) { this.it = it; }
        public object Current => current;
        public bool MoveNext()
        {
            if (!it.hasNext()) return false;
            current = it.next();
            return true;
        }
        public void Reset() => throw new UnsupportedOperationException();
    }

    // Iterates over a fixed snapshot of elements.
    internal sealed class SnapshotIterator : Iterator
    {
        private readonly object[] items;
        private int pos;
        internal SnapshotIterator(object[] items) { this.items = items; }
        public bool hasNext() => pos < items.Length;
        public object next() => pos < items.Length ? items[pos++] : throw new NoSuchElementException();
    }

    internal sealed class MappingIterator : Iterator
    {
        private readonly Iterator inner;
        private readonly global::System.Func<object, object> f;
        internal MappingIterator(Iterator inner, global::System.Func<object, object> f) { this.inner = inner; this.f = f; }
        public bool hasNext() => inner.hasNext();
        public object next() => f(inner.next());
    }

    public abstract class AbstractCollection : java.lang.Object, Collection
    {
        protected AbstractCollection() { }
        public abstract Iterator iterator();
        public abstract int size();
        public virtual bool isEmpty() => size() == 0;
        public virtual bool contains(object o)
        {
            for (var it = iterator(); it.hasNext();) if (object.Equals(o, it.next())) return true;
            return false;
        }
        public virtual bool add(object o) => throw new UnsupportedOperationException();
        public virtual bool remove(object o) => throw new UnsupportedOperationException();
        public virtual void clear() => throw new UnsupportedOperationException();

        internal Gen.List<object> Snapshot()
        {
            var l = new Gen.List<object>();
            for (var it = iterator(); it.hasNext();) l.Add(it.next());
            return l;
        }

        internal void AddAllFrom(Collection c)
        {
            if (c == null) throw new NullPointerException();
            for (var it = c.iterator(); it.hasNext();) add(it.next());
        }

        public virtual object[] toArray(object[] a)
        {
            if (a == null) throw new NullPointerException();
            var items = Snapshot();
            int n = items.Count;
            object[] r = a.Length >= n ? a : (object[])global::System.Array.CreateInstance(a.GetType().GetElementType(), n);
            try
            {
                for (int i = 0; i < n; i++) r[i] = items[i];
            }
            catch (global::System.ArrayTypeMismatchException e) { throw new ArrayStoreException(e.Message); }
            if (r.Length > n) r[n] = null;
            return r;
        }

        public global::System.Collections.IEnumerator GetEnumerator() => new IteratorEnumerator(iterator());
    }

    // Array-backed list; base of ArrayList, LinkedList and Stack here.
    public abstract class AbstractList : AbstractCollection, List
    {
        internal readonly Gen.List<object> items = new Gen.List<object>();
        protected AbstractList() { }

        internal void CheckIndex(int index, int limit)
        {
            if (index < 0 || index >= limit) throw new IndexOutOfBoundsException("Index: " + index + ", Size: " + limit);
        }

        public override int size() => items.Count;
        public virtual object get(int index) { CheckIndex(index, items.Count); return items[index]; }
        public virtual object set(int index, object element)
        {
            CheckIndex(index, items.Count);
            object old = items[index];
            items[index] = element;
            return old;
        }
        public override bool add(object o) { items.Add(o); return true; }
        public virtual object remove(int index)
        {
            CheckIndex(index, items.Count);
            object old = items[index];
            items.RemoveAt(index);
            return old;
        }
        public override bool remove(object o)
        {
            int i = indexOf(o);
            if (i < 0) return false;
            items.RemoveAt(i);
            return true;
        }
        public virtual int indexOf(object o)
        {
            for (int i = 0; i < items.Count; i++) if (object.Equals(o, items[i])) return i;
            return -1;
        }
        public override bool contains(object o) => indexOf(o) >= 0;
        public override void clear() => items.Clear();
        public override Iterator iterator() => new ListItr(this);

        /// <summary>
        /// This iterator reads the list live and never throws ConcurrentModificationException,
        /// unlike Java's fail-fast list iterators.
        /// </summary>
        private sealed class ListItr : Iterator
        {
            private readonly AbstractList list;
            private int cursor;
            internal ListItr(AbstractList list) { this.list = list; }
            public bool hasNext() => cursor < list.size();
            public object next()
            {
                if (cursor >= list.size()) throw new NoSuchElementException();
                return list.get(cursor++);
            }
        }

    }

    public class ArrayList : AbstractList
    {
        public ArrayList() { }
        public ArrayList(Collection c) { AddAllFrom(c); }
    }

    public class LinkedList : AbstractList
    {
        public LinkedList() { }
        public object remove()
        {
            if (items.Count == 0) throw new NoSuchElementException();
            object o = items[0];
            items.RemoveAt(0);
            return o;
        }
    }

    public class Stack : AbstractList
    {
        public Stack() { }
        /// <summary>
        /// Only push, pop and clear take this lock, so get, add, size and the rest run unlocked
        /// here, while Java's Stack synchronizes every inherited Vector method.
        /// </summary>
        public object push(object item) { lock (items) items.Add(item); return item; }
        public object pop()
        {
            lock (items)
            {
                if (items.Count == 0) throw new EmptyStackException();
                object o = items[items.Count - 1];
                items.RemoveAt(items.Count - 1);
                return o;
            }
        }
        public override void clear() { lock (items) items.Clear(); }
    }

    public abstract class AbstractSet : AbstractCollection, Set
    {
        protected AbstractSet() { }
    }

    public class HashSet : AbstractSet
    {
        private readonly Gen.HashSet<object> set = new Gen.HashSet<object>();
        public HashSet() { }
        public override int size() => set.Count;
        public override bool add(object o) => set.Add(o);
        /// <summary>
        /// remove and clear are not overridden, so they throw UnsupportedOperationException here,
        /// unlike Java's HashSet, and contains walks this snapshot linearly.
        /// </summary>
        public override Iterator iterator()
        {
            var a = new object[set.Count];
            set.CopyTo(a);
            return new SnapshotIterator(a);
        }
    }

    public abstract class AbstractMap : java.lang.Object, Map
    {
        protected AbstractMap() { }
        public abstract Set entrySet();
        public virtual int size() => entrySet().size();
        public virtual bool isEmpty() => size() == 0;
        public virtual object get(object key)
        {
            for (var it = entrySet().iterator(); it.hasNext();)
            {
                var e = (Map.Entry)it.next();
                if (object.Equals(key, e.getKey())) return e.getValue();
            }
            return null;
        }
        public virtual bool containsKey(object key)
        {
            for (var it = entrySet().iterator(); it.hasNext();)
                if (object.Equals(key, ((Map.Entry)it.next()).getKey())) return true;
            return false;
        }
        public virtual object put(object key, object value) => throw new UnsupportedOperationException();
        public virtual object remove(object key) => throw new UnsupportedOperationException();
        public virtual void clear() => throw new UnsupportedOperationException();
        public virtual Set keySet() => new KeySetView(this);

        private sealed class KeySetView : AbstractSet
        {
            private readonly Map map;
            internal KeySetView(Map map) { this.map = map; }
            public override int size() => map.size();
            public override Iterator iterator() => new MappingIterator(map.entrySet().iterator(), e => ((Map.Entry)e).getKey());
        }

        public class SimpleEntry : java.lang.Object, Map.Entry
        {
            private readonly object key;
            private object value;
            public SimpleEntry(object key, object value) { this.key = key; this.value = value; }
            public virtual object getKey() => key;
            public virtual object getValue() => value;
            public virtual object setValue(object v) { object old = value; value = v; return old; }
        }

        internal sealed class EntrySetView : AbstractSet
        {
            private readonly Map map;
            private readonly global::System.Func<object[]> snapshot;
            internal EntrySetView(Map map, global::System.Func<object[]> snapshot) { this.map = map; this.snapshot = snapshot; }
            public override int size() => map.size();
            public override Iterator iterator() => new SnapshotIterator(snapshot());
        }
    }

    // Java HashMap; iterates in insertion order (deterministic, also for JSONObject which derives from it).
    public class HashMap : AbstractMap
    {
        private static readonly object NullKey = new object();
        private readonly Gen.Dictionary<object, Gen.LinkedListNode<SimpleEntry>> index = new Gen.Dictionary<object, Gen.LinkedListNode<SimpleEntry>>();
        private readonly Gen.LinkedList<SimpleEntry> order = new Gen.LinkedList<SimpleEntry>();

        public HashMap() { }

        private static object K(object key) => key ?? NullKey;
        public override int size() => index.Count;
        public override object get(object key) => index.TryGetValue(K(key), out var n) ? n.Value.getValue() : null;
        public override bool containsKey(object key) => index.ContainsKey(K(key));
        public override object put(object key, object value)
        {
            if (index.TryGetValue(K(key), out var n)) return n.Value.setValue(value);
            index[K(key)] = order.AddLast(new SimpleEntry(key, value));
            return null;
        }
        public override object remove(object key)
        {
            if (!index.Remove(K(key), out var n)) return null;
            order.Remove(n);
            return n.Value.getValue();
        }
        public override void clear() { index.Clear(); order.Clear(); }
        public override Set entrySet() => new EntrySetView(this, () => { var a = new object[order.Count]; int i = 0; foreach (var e in order) a[i++] = e; return a; });
    }

    public sealed class Arrays
    {
        private Arrays() { }

        public static List asList(params object[] a)
        {
            if (a == null) throw new NullPointerException();
            // The elements are copied, so set on the list does not write into the array as it does
            // in Java.
            var l = new FixedList();
            l.items.AddRange(a);
            return l;
        }

        public static string toString(object[] a)
        {
            if (a == null) return "null";
            var parts = new string[a.Length];
            for (int i = 0; i < a.Length; i++) parts[i] = java.lang.String.valueOf(a[i]);
            return "[" + string.Join(", ", parts) + "]";
        }

        private sealed class FixedList : AbstractList
        {
            /// <summary>
            /// Only add is blocked, so remove and clear still change this list, where Java's asList
            /// list throws UnsupportedOperationException for them.
            /// </summary>
            public override bool add(object o) => throw new UnsupportedOperationException();
        }
    }

    public class Date : java.lang.Object
    {
        private readonly long fastTime;
        public Date() : this(java.lang.System.currentTimeMillis()) { }
        public Date(long date) { fastTime = date; }
        public virtual long getTime() => fastTime;
        internal global::System.DateTimeOffset ToUtc() => global::System.DateTimeOffset.FromUnixTimeMilliseconds(fastTime);
        public string toGMTString() =>
            ToUtc().UtcDateTime.ToString("d MMM yyyy HH:mm:ss 'GMT'", CultureInfo.InvariantCulture);
    }

    public abstract class Calendar : java.lang.Object
    {
        protected Calendar() { }
        public static Calendar getInstance() => new Gregorian();
        public abstract Date getTime();

        private sealed class Gregorian : Calendar
        {
            private readonly long time = java.lang.System.currentTimeMillis();
            public override Date getTime() => new Date(time);
        }
    }

    public sealed class Locale : java.lang.Object
    {
        private static volatile Locale defaultLocale = FromCulture(CultureInfo.CurrentCulture);
        private readonly string language, country;

        public Locale(string language, string country)
        {
            if (language == null || country == null) throw new NullPointerException();
            this.language = language.ToLowerInvariant();
            this.country = country.ToUpperInvariant();
        }

        private static Locale FromCulture(CultureInfo c)
        {
            if (string.IsNullOrEmpty(c.Name)) return new Locale("en", "US");
            var parts = c.Name.Split('-');
            return new Locale(parts[0], parts.Length > 1 ? parts[parts.Length - 1] : "");
        }

        public static Locale getDefault() => defaultLocale;
        public static void setDefault(Locale newLocale) => defaultLocale = newLocale ?? throw new NullPointerException("Can't set default locale to NULL");

        internal CultureInfo ToCulture()
        {
            try { return CultureInfo.GetCultureInfo(country.Length > 0 ? language + "-" + country : language); }
            catch (global::System.Globalization.CultureNotFoundException) { return CultureInfo.InvariantCulture; }
        }

    }

    public class NoSuchElementException : RuntimeException
    {
        public NoSuchElementException() { }
    }

    public class EmptyStackException : RuntimeException
    {
        public EmptyStackException() { }
    }
}

namespace java.util.concurrent
{
    public interface ConcurrentMap : Map
    {
        object putIfAbsent(object key, object value);
    }

    // Weakly consistent like Java's: iteration tolerates concurrent updates. Null keys and values are refused.
    public class ConcurrentHashMap : AbstractMap, ConcurrentMap
    {
        private readonly global::System.Collections.Concurrent.ConcurrentDictionary<object, object> d = new();
        public ConcurrentHashMap() { }

        private static object N(object o) => o ?? throw new NullPointerException();
        public override int size() => d.Count;
        public override bool isEmpty() => d.IsEmpty;
        public override object get(object key) => d.TryGetValue(N(key), out var v) ? v : null;
        public override bool containsKey(object key) => d.ContainsKey(N(key));
        public override object put(object key, object value)
        {
            N(key); N(value);
            object old = null;
            d.AddOrUpdate(key, value, (k, o) => { old = o; return value; });
            return old;
        }
        public virtual object putIfAbsent(object key, object value)
        {
            N(key); N(value);
            while (true)
            {
                if (d.TryAdd(key, value)) return null;
                if (d.TryGetValue(key, out var existing)) return existing;
            }
        }
        public override object remove(object key) => d.TryRemove(N(key), out var v) ? v : null;
        public override void clear() => d.Clear();
        public override Set entrySet() => new EntrySetView(this, () =>
        {
            var l = new Gen.List<object>();
            // These entries are copies, so setValue on one leaves the map unchanged, unlike Java's
            // ConcurrentHashMap entries, which write through to the map.
            foreach (var kv in d) l.Add(new SimpleEntry(kv.Key, kv.Value));
            return l.ToArray();
        });
    }

    public sealed class TimeUnit : java.lang.Object
    {
        public static readonly TimeUnit SECONDS = new TimeUnit(1000L);
        private readonly long millis;
        private TimeUnit(long millis) { this.millis = millis; }
        /// <summary>
        /// The product wraps on overflow, where Java saturates at Long.MAX_VALUE or Long.MIN_VALUE.
        /// </summary>
        public long toMillis(long duration) => duration * millis;
    }
}

namespace java.util.concurrent.atomic
{
    public class AtomicBoolean : java.lang.Object
    {
        private volatile bool value;
        public AtomicBoolean(bool initialValue) { value = initialValue; }
        public bool get() => value;
        public void set(bool newValue) => value = newValue;
    }

    public class AtomicInteger : java.lang.Object
    {
        private int value;
        public AtomicInteger(int initialValue) { value = initialValue; }
        public int get() => global::System.Threading.Volatile.Read(ref value);
        public int incrementAndGet() => global::System.Threading.Interlocked.Increment(ref value);
        public int decrementAndGet() => global::System.Threading.Interlocked.Decrement(ref value);
    }
}

namespace java.util.concurrent.locks
{
    public static class __NamespacePlaceholder { }
}

namespace java.util.regex
{
    public sealed class Pattern : java.lang.Object
    {
        private Pattern() { }
        // Java's quoting; String.split/replaceAll translate \Q...\E for .NET Regex.
        public static string quote(string s)
        {
            if (s == null) throw new NullPointerException();
            if (s.IndexOf("\\E", global::System.StringComparison.Ordinal) < 0) return "\\Q" + s + "\\E";
            var sb = new global::System.Text.StringBuilder("\\Q");
            int cur = 0, i;
            while ((i = s.IndexOf("\\E", cur, global::System.StringComparison.Ordinal)) >= 0)
            {
                sb.Append(s, cur, i - cur).Append("\\E\\\\E\\Q");
                cur = i + 2;
            }
            return sb.Append(s, cur, s.Length - cur).Append("\\E").ToString();
        }
    }

    public class PatternSyntaxException : IllegalArgumentException
    {
        /// <summary>
        /// Java's message adds a line with a caret under the index and leaves out the index when it
        /// is negative, and this message does neither.
        /// </summary>
        public PatternSyntaxException(string desc, string regex, int index) : base(desc + (regex != null ? " near index " + index + "\n" + regex : "")) { }
    }
}
