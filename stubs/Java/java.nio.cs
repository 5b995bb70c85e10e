// Stand-in for IKVM's java.nio, java.nio.channels, java.nio.charset and java.nio.file (OpenJDK class library) on .NET:
// only the members the connector calls (map a whole file and decode it with the default charset; a charset by name).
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
            public static readonly MapMode READ_ONLY = new MapMode();
            private MapMode() { }
        }

        internal sealed class Impl : FileChannel
        {
            private readonly global::System.IO.FileStream stream;
            internal Impl(global::System.IO.FileStream stream) { this.stream = stream; }

            public override long size() => stream.Length;

            // The bytes from position on, read into memory.
            public override java.nio.MappedByteBuffer map(MapMode mode, long position, long size)
            {
                try
                {
                    // The mode argument is ignored, and the bytes are copied into a plain array
                    // instead of being mapped. Any failure comes out as an IOException that
                    // carries the .NET message.
                    var buf = new byte[size];
                    stream.Position = position;
                    stream.ReadExactly(buf, 0, (int)size);
                    return new java.nio.MappedByteBuffer(buf);
                }
                catch (global::System.Exception e) { throw new java.io.IOException(e.Message, e); }
            }
        }
    }
}

namespace java.nio.charset
{
    // Java 18+ default charset: UTF-8.
    public sealed class Charset : java.lang.Object
    {
        private static readonly Charset utf8 = new Charset(new global::System.Text.UTF8Encoding(false));
        internal readonly global::System.Text.Encoding encoding;
        private Charset(global::System.Text.Encoding encoding) { this.encoding = encoding; }
        public static Charset defaultCharset() => utf8;

        public static Charset forName(string charsetName)
        {
            // An unknown name gives a plain IllegalArgumentException here, where Java throws its
            // subclass UnsupportedCharsetException or IllegalCharsetNameException.
            try { return new Charset(global::System.Text.Encoding.GetEncoding(charsetName)); }
            catch (global::System.ArgumentException) { throw new IllegalArgumentException(charsetName); }
        }

        public java.nio.CharBuffer decode(java.nio.ByteBuffer bb) => new java.nio.CharBuffer(encoding.GetString(bb.data));
    }
}

namespace java.nio.file
{
    public static class __NamespacePlaceholder { }
}
