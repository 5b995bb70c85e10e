// Stand-in for Apache Commons HttpClient 3.x (org.apache.commons.httpclient: URIUtil) and Apache Commons IO
// 2.x (org.apache.commons.io: FilenameUtils, FileUtils, IOUtils): only the members the connector calls.
using System.Text;

namespace org.apache.commons.httpclient.util
{
    public static class URIUtil
    {
        // URI.allowed_query = uric without '%': reserved ";/?:@&=+$,", unreserved alphanum and "-_.!~*'()".
        static bool Allowed(int b) =>
            (b >= 'a' && b <= 'z') || (b >= 'A' && b <= 'Z') || (b >= '0' && b <= '9') || ";/?:@&=+$,-_.!~*'()".IndexOf((char)b) >= 0;

        public static string encodeQuery(string unescaped) => encodeQuery(unescaped, "UTF-8");

        // Percent-encodes (uppercase hex, bytes of the charset) every character not allowed in a query; '+' stays.
        public static string encodeQuery(string unescaped, string charset)
        {
            // A null string throws a NullReferenceException here, whereas URIUtil's encoding
            // rejects null with an IllegalArgumentException.
            var sb = new StringBuilder(unescaped.Length);
            // An unknown charset name fails in Lookup here. Commons HttpClient 3.x's URIUtil
            // instead takes the bytes in the platform's default charset and logs a warning.
            foreach (byte b in java.io.UnsupportedEncodingException.Lookup(charset).GetBytes(unescaped))
            {
                if (Allowed(b)) sb.Append((char)b);
                else sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }
    }
}

namespace org.apache.commons.io
{
    public static class FilenameUtils
    {
        static readonly char SystemSeparator = System.IO.Path.DirectorySeparatorChar;
        static bool IsSeparator(char c) => c == '/' || c == '\\';

        public static string normalize(string filename) => DoNormalize(filename, SystemSeparator, true);
        public static string normalizeNoEndSeparator(string filename) => DoNormalize(filename, SystemSeparator, false);
        public static string separatorsToUnix(string path) => path == null || path.IndexOf('\\') < 0 ? path : path.Replace('\\', '/');
        public static string separatorsToWindows(string path) => path == null || path.IndexOf('/') < 0 ? path : path.Replace('/', '\\');

        public static string getExtension(string filename)
        {
            if (filename == null) return null;
            int ext = filename.LastIndexOf('.');
            int sep = System.Math.Max(filename.LastIndexOf('/'), filename.LastIndexOf('\\'));
            return ext < 0 || sep > ext ? "" : filename.Substring(ext + 1);
        }

        static int GetPrefixLength(string filename)
        {
            int len = filename.Length;
            if (len == 0) return 0;
            char ch0 = filename[0];
            if (ch0 == ':') return -1;
            if (len == 1) return ch0 == '~' ? 2 : IsSeparator(ch0) ? 1 : 0;
            if (ch0 == '~')
            {
                int posUnix = filename.IndexOf('/', 1), posWin = filename.IndexOf('\\', 1);
                if (posUnix == -1 && posWin == -1) return len + 1;
                posUnix = posUnix == -1 ? posWin : posUnix;
                posWin = posWin == -1 ? posUnix : posWin;
                return System.Math.Min(posUnix, posWin) + 1;
            }
            char ch1 = filename[1];
            if (ch1 == ':')
            {
                ch0 = char.ToUpperInvariant(ch0);
                if (ch0 >= 'A' && ch0 <= 'Z') return len == 2 || !IsSeparator(filename[2]) ? 2 : 3;
                return -1;
            }
            if (IsSeparator(ch0) && IsSeparator(ch1))
            {
                int posUnix = filename.IndexOf('/', 2), posWin = filename.IndexOf('\\', 2);
                if ((posUnix == -1 && posWin == -1) || posUnix == 2 || posWin == 2) return -1;
                posUnix = posUnix == -1 ? posWin : posUnix;
                posWin = posWin == -1 ? posUnix : posWin;
                return System.Math.Min(posUnix, posWin) + 1;
            }
            return IsSeparator(ch0) ? 1 : 0;
        }

        // Commons IO's algorithm: unify separators, drop doubled separators, "." segments and "x/.." pairs;
        // null when ".." would climb above the prefix.
        static string DoNormalize(string filename, char separator, bool keepSeparator)
        {
            if (filename == null) return null;
            int size = filename.Length;
            if (size == 0) return filename;
            int prefix = GetPrefixLength(filename);
            if (prefix < 0) return null;
            char[] array = new char[size + 2];
            filename.CopyTo(0, array, 0, size);
            char other = separator == '/' ? '\\' : '/';
            for (int i = 0; i < array.Length; i++) if (array[i] == other) array[i] = separator;
            bool lastIsDirectory = true;
            if (array[size - 1] != separator) { array[size++] = separator; lastIsDirectory = false; }
            for (int i = prefix + 1; i < size; i++)
            {
                if (array[i] == separator && array[i - 1] == separator)
                {
                    System.Array.Copy(array, i, array, i - 1, size - i);
                    size--; i--;
                }
            }
            for (int i = prefix + 1; i < size; i++)
            {
                if (array[i] == separator && array[i - 1] == '.' && (i == prefix + 1 || array[i - 2] == separator))
                {
                    if (i == size - 1) lastIsDirectory = true;
                    System.Array.Copy(array, i + 1, array, i - 1, size - i);
                    size -= 2; i--;
                }
            }
            for (int i = prefix + 2; i < size; i++)
            {
                if (array[i] == separator && array[i - 1] == '.' && array[i - 2] == '.' && (i == prefix + 2 || array[i - 3] == separator))
                {
                    if (i == prefix + 2) return null;
                    if (i == size - 1) lastIsDirectory = true;
                    int j;
                    for (j = i - 4; j >= prefix; j--)
                    {
                        if (array[j] == separator)
                        {
                            System.Array.Copy(array, i + 1, array, j + 1, size - i);
                            size -= i - j;
                            i = j + 1;
                            break;
                        }
                    }
                    if (j >= prefix) continue;
                    System.Array.Copy(array, i + 1, array, prefix, size - i);
                    size -= i + 1 - prefix;
                    i = prefix + 1;
                }
            }
            if (size <= 0) return "";
            if (size <= prefix) return new string(array, 0, size);
            if (lastIsDirectory && keepSeparator) return new string(array, 0, size);
            return new string(array, 0, size - 1);
        }
    }

    public static class FileUtils
    {
        public static void forceDelete(java.io.File file)
        {
            string fs = file.FsPath;
            if (System.IO.Directory.Exists(fs))
            {
                try { System.IO.Directory.Delete(fs, true); }
                catch (System.Exception e) when (e is System.IO.IOException || e is System.UnauthorizedAccessException)
                {
                    throw new java.io.IOException("Unable to delete directory " + file + ".", e);
                }
                return;
            }
            bool present = file.exists();
            if (!file.delete())
            {
                if (!present) throw new java.io.FileNotFoundException("File does not exist: " + file);
                throw new java.io.IOException("Unable to delete file: " + file);
            }
        }
    }

    public static class IOUtils
    {
        public static int copy(java.io.Reader input, java.io.Writer output)
        {
            char[] buf = new char[4096];
            long count = 0;
            int n;
            while ((n = input.read(buf, 0, buf.Length)) != -1)
            {
                output.write(new string(buf, 0, n));
                count += n;
            }
            return count > int.MaxValue ? -1 : (int)count;
        }

        public static long copyLarge(java.io.InputStream input, java.io.OutputStream output)
        {
            byte[] buf = new byte[4096];
            long count = 0;
            int n;
            while ((n = input.read(buf, 0, buf.Length)) != -1)
            {
                output.write(buf, 0, n);
                count += n;
            }
            return count;
        }

        public static string toString(java.io.InputStream input, string encoding)
        {
            Encoding enc = java.io.UnsupportedEncodingException.Lookup(encoding);
            var bytes = new System.IO.MemoryStream();
            byte[] buf = new byte[4096];
            int n;
            while ((n = input.read(buf, 0, buf.Length)) != -1) bytes.Write(buf, 0, n);
            return enc.GetString(bytes.GetBuffer(), 0, (int)bytes.Length);
        }
    }
}
