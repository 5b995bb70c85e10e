// Stand-in for IKVM's java.nio, java.nio.channels, java.nio.charset and java.nio.file (OpenJDK class library) on .NET:
// only the members the connector calls (map a whole file and decode it with the default charset).
using java.lang;

namespace java.nio
{
    public class ByteBuffer : java.lang.Object
    {
        internal readonly byte[] data;
        internal ByteBuffer(byte[] data) { this.data = data; }
    }

    public class MappedByteBuffer : ByteBuffer
    {
        internal MappedByteBuffer(byte[] data) : base(data) { }
    }

    public sealed class CharBuffer : java.lang.Object
    {
        private readonly string text;
        internal CharBuffer(string text) { this.text = text; }
        public override string toString() => text;
    }
}

namespace java.nio.channels
{
    public abstract class FileChannel : java.lang.Object
    {
        protected FileChannel() { }
        public abstract long size();
        public abstract java.nio.MappedByteBuffer map(MapMode mode, long position, long size);

        public class MapMode : java.lang.Object
        {
            public static readonly MapMode READ_ONLY = new MapMode("READ_ONLY");
            private readonly string name;
            private MapMode(string name) { this.name = name; }
            public override string toString() => name;
        }

        internal sealed class Impl : FileChannel
        {
            private readonly global::System.IO.FileStream stream;
            internal Impl(global::System.IO.FileStream stream) { this.stream = stream; }

            public override long size()
            {
                try { return stream.Length; }
                catch (global::System.ObjectDisposedException) { throw new ClosedChannelException(); }
                catch (global::System.Exception e) { throw new java.io.IOException(e.Message, e); }
            }

            public override java.nio.MappedByteBuffer map(MapMode mode, long position, long size)
            {
                if (mode == null) throw new NullPointerException("Mode is null");
                if (position < 0) throw new IllegalArgumentException("Negative position");
                if (size < 0) throw new IllegalArgumentException("Negative size");
                if (size > int.MaxValue) throw new IllegalArgumentException("Size exceeds Integer.MAX_VALUE");
                try
                {
                    var buf = new byte[size];
                    long saved = stream.Position;
                    stream.Position = position;
                    int n = 0;
                    while (n < size)
                    {
                        int r = stream.Read(buf, n, (int)size - n);
                        if (r <= 0) break;
                        n += r;
                    }
                    stream.Position = saved;
                    return new java.nio.MappedByteBuffer(buf);
                }
                catch (global::System.ObjectDisposedException) { throw new ClosedChannelException(); }
                catch (global::System.Exception e) { throw new java.io.IOException(e.Message, e); }
            }
        }
    }

    public class ClosedChannelException : java.io.IOException
    {
        public ClosedChannelException() { }
    }
}

namespace java.nio.charset
{
    public abstract class Charset : java.lang.Object
    {
        protected Charset() { }
        private static readonly Charset utf8 = new Impl(new global::System.Text.UTF8Encoding(false));

        // Java 18+ default charset: UTF-8.
        public static Charset defaultCharset() => utf8;

        public abstract java.nio.CharBuffer decode(java.nio.ByteBuffer bb);

        private sealed class Impl : Charset
        {
            private readonly global::System.Text.Encoding enc;
            internal Impl(global::System.Text.Encoding enc) { this.enc = enc; }
            public override java.nio.CharBuffer decode(java.nio.ByteBuffer bb) => new java.nio.CharBuffer(enc.GetString(bb.data));
            public override string toString() => "UTF-8";
        }
    }
}

namespace java.nio.file
{
    public static class __NamespacePlaceholder { }
}
