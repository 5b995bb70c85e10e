// Stand-in for IKVM's java.io (OpenJDK class library) on .NET: only the members the connector calls.
// java.io.File accepts '\\' (the code builds Windows paths) as well as '/' as separator; getPath()/toString() keep the
// text as given, '\\' becomes '/' only when the real file system is touched (on hosts whose separator is '/').
using IO = global::System.IO;
using java.lang;

namespace java.io
{
    public class IOException : java.lang.Exception
    {
        public IOException() { }
        public IOException(string message) : base(message) { }
        public IOException(string message, global::System.Exception cause) : base(message, cause) { }

        // Java exception for a .NET I/O failure.
        internal static IOException From(global::System.Exception e, string path)
        {
            switch (e)
            {
                case IOException j: return j;
                case IO.FileNotFoundException _:
                case IO.DirectoryNotFoundException _:
                    return new FileNotFoundException(path + " (No such file or directory)");
                case global::System.UnauthorizedAccessException _:
                    return new FileNotFoundException(path + " (Permission denied)");
                default: return new IOException(e.Message, e);
            }
        }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message) { }
    }

    public class UnsupportedEncodingException : IOException
    {
        public UnsupportedEncodingException(string message) : base(message) { }

        internal static global::System.Text.Encoding Lookup(string charsetName)
        {
            if (charsetName == null) throw new NullPointerException("charsetName");
            try
            {
                var enc = global::System.Text.Encoding.GetEncoding(charsetName);
                return enc is global::System.Text.UTF8Encoding ? new global::System.Text.UTF8Encoding(false) : enc;
            }
            catch (global::System.ArgumentException) { throw new UnsupportedEncodingException(charsetName); }
        }
    }

    public class File : java.lang.Object
    {
        private readonly string path;

        public File(string pathname)
        {
            if (pathname == null) throw new NullPointerException();
            path = StripTrailing(pathname);
        }

        // The connector hands in a local path, which is no absolute "file:" URI.
        public File(java.net.URI uri)
        {
            if (!uri.isAbsolute()) throw new IllegalArgumentException("URI is not absolute");
            if (!"file".Equals(uri.getScheme(), global::System.StringComparison.OrdinalIgnoreCase)) throw new IllegalArgumentException("URI scheme is not \"file\"");
            path = StripTrailing(uri.getPath());
        }

        private static bool IsSep(char c) => c == '/' || c == '\\';

        private static string StripTrailing(string p)
        {
            int n = p.Length;
            while (n > 1 && IsSep(p[n - 1]) && !(n == 3 && p[1] == ':')) n--;
            return n == p.Length ? p : p.Substring(0, n);
        }

        // The path as the host file system understands it.
        internal string FsPath => ToFs(path);
        internal static string ToFs(string p) => IO.Path.DirectorySeparatorChar == '/' ? p.Replace('\\', '/') : p;

        private int LastSep()
        {
            for (int i = path.Length - 1; i >= 0; i--) if (IsSep(path[i])) return i;
            return -1;
        }

        public string getPath() => path;
        public override string toString() => path;

        public string getName()
        {
            int i = LastSep();
            return i < 0 ? path : path.Substring(i + 1);
        }

        public File getParentFile()
        {
            int i = LastSep();
            if (i < 0) return null;
            if (i == 0) return path.Length > 1 ? new File(path.Substring(0, 1)) : null;
            if (i == 2 && path[1] == ':') return path.Length > 3 ? new File(path.Substring(0, 3)) : null;
            return new File(path.Substring(0, i));
        }

        public string getAbsolutePath()
        {
            if (IO.Path.IsPathRooted(FsPath)) return path;
            string cwd = IO.Directory.GetCurrentDirectory();
            return path.Length == 0 ? cwd : cwd + IO.Path.DirectorySeparatorChar + path;
        }

        public File getAbsoluteFile() => new File(getAbsolutePath());

        public string getCanonicalPath()
        {
            // Only GetFullPath's normalisation of the text is done here, so symbolic links stay
            // unresolved, unlike Java's getCanonicalPath on Unix-like systems, which resolves
            // them.
            try { return StripTrailing(IO.Path.GetFullPath(FsPath)); }
            catch (global::System.Exception e) { throw new IOException(e.Message, e); }
        }

        public bool exists() => IO.File.Exists(FsPath) || IO.Directory.Exists(FsPath);
        public bool isFile() => IO.File.Exists(FsPath);

        public long lastModified() => exists() ? new global::System.DateTimeOffset(IO.File.GetLastWriteTimeUtc(FsPath)).ToUnixTimeMilliseconds() : 0L;

        public bool mkdir()
        {
            try
            {
                if (exists()) return false;
                string parent = IO.Path.GetDirectoryName(IO.Path.GetFullPath(FsPath));
                if (parent != null && !IO.Directory.Exists(parent)) return false;
                IO.Directory.CreateDirectory(FsPath);
                return true;
            }
            catch (global::System.Exception) { return false; }
        }

        public bool mkdirs()
        {
            try
            {
                if (exists()) return false;
                IO.Directory.CreateDirectory(FsPath);
                return true;
            }
            catch (global::System.Exception) { return false; }
        }

        public bool delete()
        {
            try
            {
                if (IO.File.Exists(FsPath)) { IO.File.Delete(FsPath); return true; }
                if (IO.Directory.Exists(FsPath)) { IO.Directory.Delete(FsPath); return true; }
            }
            catch (global::System.Exception) { }
            return false;
        }

        private static readonly global::System.Collections.Concurrent.ConcurrentQueue<string> toDeleteOnExit = new();
        private static int exitHookInstalled;

        public void deleteOnExit()
        {
            toDeleteOnExit.Enqueue(IO.Path.GetFullPath(FsPath));
            if (global::System.Threading.Interlocked.Exchange(ref exitHookInstalled, 1) == 0)
                global::System.AppDomain.CurrentDomain.ProcessExit += (s, e) =>
                {
                    foreach (var p in global::System.Linq.Enumerable.Reverse(toDeleteOnExit.ToArray()))
                    {
                        try
                        {
                            if (IO.File.Exists(p)) IO.File.Delete(p);
                            else if (IO.Directory.Exists(p)) IO.Directory.Delete(p);
                        }
                        catch (global::System.Exception) { }
                    }
                };
        }

        public bool createNewFile()
        {
            try
            {
                using (new IO.FileStream(FsPath, IO.FileMode.CreateNew, IO.FileAccess.Write)) { }
                return true;
            }
            catch (IO.IOException) when (exists()) { return false; }
            catch (global::System.Exception e) { throw new IOException(IO.Directory.Exists(IO.Path.GetDirectoryName(IO.Path.GetFullPath(FsPath)) ?? "") ? e.Message : "No such file or directory", e); }
        }

        public bool setReadOnly()
        {
            try
            {
                var a = IO.File.GetAttributes(FsPath);
                IO.File.SetAttributes(FsPath, a | IO.FileAttributes.ReadOnly);
                return true;
            }
            catch (global::System.Exception) { return false; }
        }

        public bool setWritable(bool writable)
        {
            try
            {
                var a = IO.File.GetAttributes(FsPath);
                IO.File.SetAttributes(FsPath, writable ? a & ~IO.FileAttributes.ReadOnly : a | IO.FileAttributes.ReadOnly);
                return true;
            }
            catch (global::System.Exception) { return false; }
        }

        // Renaming a file onto itself succeeds only when nobody holds it open exclusively (used as a lock probe).
        public bool renameTo(File dest)
        {
            try
            {
                string src = IO.Path.GetFullPath(FsPath), dst = IO.Path.GetFullPath(dest.FsPath);
                if (src == dst)
                {
                    using (new IO.FileStream(src, IO.FileMode.Open, IO.FileAccess.ReadWrite, IO.FileShare.None)) { }
                    return true;
                }
                // An existing destination is never replaced in this stub, so the move fails and
                // false comes back, whereas Java on Unix-like systems renames over it.
                IO.File.Move(src, dst, false);
                return true;
            }
            catch (global::System.Exception) { return false; }
        }

        /// <summary>
        /// Slash and backslash count as the same separator here, and letter case always matters,
        /// unlike Java, whose comparison follows the platform and ignores case on Windows.
        /// </summary>
        public override bool equals(object obj) => obj is File f && Norm(f.path) == Norm(path);
        private static string Norm(string p) => p.Replace('\\', '/');
    }

    // ---- byte streams ----

    public abstract class InputStream : java.lang.Object
    {
        protected InputStream() { }
        public abstract int read(byte[] b, int off, int len);
        public virtual void close() { }
    }

    public abstract class OutputStream : java.lang.Object
    {
        protected OutputStream() { }
        public abstract void write(byte[] b, int off, int len);
    }

    // .NET Stream adapters used inside the layer.
    internal sealed class JavaInputAsStream : IO.Stream
    {
        private readonly InputStream input;
        internal JavaInputAsStream(InputStream input) { this.input = input; }
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (count == 0) return 0;
            int n = input.read(buffer, offset, count);
            return n < 0 ? 0 : n;
        }
        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new global::System.NotSupportedException();
        public override long Position { get => throw new global::System.NotSupportedException(); set => throw new global::System.NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long o, IO.SeekOrigin s) => throw new global::System.NotSupportedException();
        public override void SetLength(long v) => throw new global::System.NotSupportedException();
        public override void Write(byte[] b, int o, int c) => throw new global::System.NotSupportedException();
    }

    public class FileInputStream : InputStream
    {
        private readonly IO.FileStream stream;
        private readonly string name;

        public FileInputStream(File file) : this(file == null ? throw new NullPointerException() : file.getPath()) { }

        public FileInputStream(string name)
        {
            if (name == null) throw new NullPointerException();
            this.name = name;
            try
            {
                if (IO.Directory.Exists(File.ToFs(name))) throw new FileNotFoundException(name + " (Is a directory)");
                stream = new IO.FileStream(File.ToFs(name), IO.FileMode.Open, IO.FileAccess.Read, IO.FileShare.ReadWrite | IO.FileShare.Delete);
            }
            catch (global::System.Exception e) { throw IOException.From(e, name); }
        }

        public override int read(byte[] b, int off, int len)
        {
            try
            {
                int n = stream.Read(b, off, len);
                // A zero len reads no bytes and so gives -1 here, where Java's FileInputStream
                // returns 0 for it.
                return n == 0 ? -1 : n;
            }
            catch (global::System.Exception e) { throw IOException.From(e, name); }
        }

        public java.nio.channels.FileChannel getChannel() => new java.nio.channels.FileChannel.Impl(stream);

        public override void close() => stream.Dispose();
    }

    public class FileOutputStream : OutputStream
    {
        private readonly IO.FileStream stream;
        private readonly string name;

        public FileOutputStream(File file)
        {
            if (file == null) throw new NullPointerException();
            name = file.getPath();
            try
            {
                if (IO.Directory.Exists(file.FsPath)) throw new FileNotFoundException(name + " (Is a directory)");
                stream = new IO.FileStream(file.FsPath, IO.FileMode.Create, IO.FileAccess.Write, IO.FileShare.ReadWrite | IO.FileShare.Delete);
            }
            catch (global::System.Exception e) { throw IOException.From(e, name); }
        }

        public override void write(byte[] b, int off, int len)
        {
            // FileStream buffers the bytes, so they may reach the file only at flush or close,
            // whereas Java's FileOutputStream hands each write straight to the system.
            try { stream.Write(b, off, len); }
            catch (global::System.Exception e) { throw IOException.From(e, name); }
        }

        public void flush()
        {
            try { stream.Flush(); }
            catch (global::System.Exception e) { throw IOException.From(e, name); }
        }

        public void close()
        {
            try { stream.Dispose(); }
            catch (global::System.Exception e) { throw IOException.From(e, name); }
        }
    }

    // ---- character streams ----

    public abstract class Reader : java.lang.Object
    {
        protected Reader() { }
        public abstract int read(char[] cbuf, int off, int len);
    }

    public class InputStreamReader : Reader
    {
        private readonly IO.StreamReader reader;

        public InputStreamReader(InputStream @in) : this(@in, new global::System.Text.UTF8Encoding(false)) { }
        public InputStreamReader(InputStream @in, string charsetName) : this(@in, UnsupportedEncodingException.Lookup(charsetName)) { }

        private InputStreamReader(InputStream @in, global::System.Text.Encoding enc)
        {
            if (@in == null) throw new NullPointerException();
            reader = new IO.StreamReader(new JavaInputAsStream(@in), enc, false);
        }

        public override int read(char[] cbuf, int off, int len)
        {
            if (len == 0) return 0;
            try
            {
                int n = reader.Read(cbuf, off, len);
                return n == 0 ? -1 : n;
            }
            catch (IOException) { throw; }
            catch (global::System.Exception e) { throw new IOException(e.Message, e); }
        }
    }

    public class BufferedReader : Reader
    {
        private readonly Reader @in;
        private readonly char[] buf = new char[8192];
        private int pos, lim;
        private bool skipLF;

        public BufferedReader(Reader @in) { this.@in = @in ?? throw new NullPointerException(); }

        private bool Fill()
        {
            if (pos < lim) return true;
            int n = @in.read(buf, 0, buf.Length);
            if (n <= 0) return false;
            pos = 0; lim = n;
            return true;
        }

        public override int read(char[] cbuf, int off, int len)
        {
            if (len == 0) return 0;
            if (skipLF) { if (!Fill()) return -1; if (buf[pos] == '\n') pos++; skipLF = false; }
            if (!Fill()) return -1;
            int n = global::System.Math.Min(len, lim - pos);
            global::System.Array.Copy(buf, pos, cbuf, off, n);
            pos += n;
            return n;
        }

        // Line without terminator ('\n', '\r' or "\r\n"); null at end of stream.
        public string readLine()
        {
            var sb = new global::System.Text.StringBuilder();
            bool any = false;
            while (Fill())
            {
                if (skipLF) { skipLF = false; if (buf[pos] == '\n') { pos++; continue; } }
                any = true;
                char c = buf[pos++];
                if (c == '\n') return sb.ToString();
                if (c == '\r') { skipLF = true; return sb.ToString(); }
                sb.Append(c);
            }
            return any ? sb.ToString() : null;
        }
    }

    public abstract class Writer : java.lang.Object
    {
        protected Writer() { }
        public abstract void write(string str);
        public virtual void flush() { }
        public abstract void close();
    }

    /// <summary>
    /// Opened for appending, each flush lands at the end of the file as it stands then, so writers
    /// that have the same file open at once lose none of each other's text (Java's append mode).
    /// </summary>
    public class FileWriter : Writer
    {
        private static readonly object appendLock = new object();
        private readonly global::System.Text.StringBuilder pending = new global::System.Text.StringBuilder();
        private readonly string path;
        private readonly string name;

        public FileWriter(File file, bool append)
        {
            if (file == null) throw new NullPointerException();
            name = file.getPath();
            path = file.FsPath;
            try
            {
                if (IO.Directory.Exists(path)) throw new FileNotFoundException(name + " (Is a directory)");
                // The file is only created, truncated or checked here. With append false, each
                // later flush still adds at the file's current end, so text another writer put
                // there meanwhile is kept, where Java writes from its own position and would
                // overwrite it.
                new IO.FileStream(path, append ? IO.FileMode.Append : IO.FileMode.Create, IO.FileAccess.Write, IO.FileShare.ReadWrite | IO.FileShare.Delete).Dispose();
            }
            catch (global::System.Exception e) { throw IOException.From(e, name); }
        }

        public override void write(string str)
        {
            if (str == null) throw new NullPointerException();
            // All text stays in memory until flush or close, with no size limit, where Java's
            // writer passes bytes on whenever its buffer fills.
            pending.Append(str);
        }

        public override void flush()
        {
            try
            {
                lock (appendLock)
                {
                    // Text is always written as UTF-8 without a byte order mark here, whereas
                    // Java's FileWriter encodes with the default charset.
                    IO.File.AppendAllText(path, pending.ToString(), new global::System.Text.UTF8Encoding(false));
                }
                pending.Clear();
            }
            catch (global::System.Exception e) { throw IOException.From(e, name); }
        }

        public override void close()
        {
            // Nothing is marked closed, so later write and flush calls still go through, where
            // Java's writer throws IOException after close.
            flush();
        }
    }

    // The writer it wraps (a FileWriter here) already keeps the text until it is flushed or closed.
    public class BufferedWriter : Writer
    {
        private readonly Writer @out;
        /// <summary>
        /// A null writer is accepted here, where Java's BufferedWriter throws NullPointerException
        /// when constructed.
        /// </summary>
        public BufferedWriter(Writer @out) { this.@out = @out; }
        /// <summary>
        /// flush is Writer's empty one in this stub, so text reaches the wrapped writer's file only
        /// on close, unlike Java's BufferedWriter, whose flush also flushes the writer it wraps.
        /// </summary>
        public override void write(string str) => @out.write(str);
        public override void close() => @out.close();
    }

    public class StringWriter : Writer
    {
        private readonly global::System.Text.StringBuilder sb = new();
        public StringWriter() { }
        /// <summary>
        /// A null string throws here, where Java's StringWriter appends the text null.
        /// </summary>
        public override void write(string str) { if (str == null) throw new NullPointerException(); lock (sb) sb.Append(str); }
        public override void close() { }
        public override string toString() { lock (sb) return sb.ToString(); }
    }

    public class PrintWriter : Writer
    {
        private readonly Writer @out;
        public PrintWriter(Writer @out) { this.@out = @out ?? throw new NullPointerException(); }
        /// <summary>
        /// write and println pass failures of the wrapped writer on as exceptions here, whereas
        /// Java's PrintWriter swallows IOException and only sets its error flag.
        /// </summary>
        public override void write(string str) => @out.write(str);
        public virtual void println(string x) => @out.write((x ?? "null") + global::System.Environment.NewLine);
        public override void flush() => @out.flush();
        public override void close() => @out.close();
    }

    public class PrintStream : java.lang.Object
    {
        private readonly IO.TextWriter writer;
        internal PrintStream(IO.TextWriter writer) { this.writer = writer; }
        public virtual void println(string x) { lock (this) writer.WriteLine(x ?? "null"); }
        public virtual void println(object x) { lock (this) writer.WriteLine(java.lang.String.valueOf(x)); }
    }
}
