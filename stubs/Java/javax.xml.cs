// Stand-in for JAXP (javax.xml.parsers, javax.xml.transform, .dom, .stream) on System.Xml: only the members the
// connector calls. Documents are built in memory or parsed from a file, and written the way the JDK serializer writes them.
using System.Text;
using System.Xml;

namespace javax.xml.parsers
{
    public class DocumentBuilderFactory
    {
        internal DocumentBuilderFactory() { }
        public static DocumentBuilderFactory newInstance() => new DocumentBuilderFactory();
        public virtual DocumentBuilder newDocumentBuilder() => new DocumentBuilder();
    }

    public class DocumentBuilder
    {
        internal DocumentBuilder() { }
        public virtual org.w3c.dom.Document newDocument() => (org.w3c.dom.Document)org.w3c.dom.DomNode.Wrap(new XmlDocument());

        // Like the JDK's default builder: not validating, whitespace text kept, no external DTD fetched.
        public virtual org.w3c.dom.Document parse(java.io.File f)
        {
            if (f == null) throw new java.lang.IllegalArgumentException("File cannot be null");
            var doc = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
            try
            {
                using (var stream = new System.IO.FileStream(f.FsPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                using (var reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null }))
                    doc.Load(reader);
            }
            catch (XmlException e) { throw new org.xml.sax.SAXException(e.Message); }
            catch (System.Exception e) when (e is System.IO.IOException || e is System.UnauthorizedAccessException) { throw java.io.IOException.From(e, f.getPath()); }
            return (org.w3c.dom.Document)org.w3c.dom.DomNode.Wrap(doc);
        }
    }
}

namespace javax.xml.transform
{
    public interface Source { }
    public interface Result { }

    public static class OutputKeys
    {
        public const string ENCODING = "encoding";
        public const string OMIT_XML_DECLARATION = "omit-xml-declaration";
        public const string INDENT = "indent";
    }

    public class TransformerException : java.lang.Exception
    {
        public TransformerException(string message) : base(message) { }
    }

    public class TransformerFactory
    {
        internal TransformerFactory() { }
        public static TransformerFactory newInstance() => new TransformerFactory();
        public virtual Transformer newTransformer() => new Transformer();
    }

    // Identity transform of a DOM tree to a file, laid out like the JDK's serializer: declaration with
    // standalone="no", root on the same line, children indented by indent-amount, empty elements as <x/>,
    // attributes in Xerces order (sorted by name), a line separator at the end. Only elements and their attributes are
    // written: the connector serializes documents it built itself, which hold nothing else.
    public class Transformer
    {
        readonly System.Collections.Generic.Dictionary<string, string> props = new System.Collections.Generic.Dictionary<string, string>();
        internal Transformer() { }

        public virtual void setOutputProperty(string name, string value)
        {
            if (name == null) throw new java.lang.NullPointerException();
            props[name] = value;
        }

        string Prop(string name, string def) => props.TryGetValue(name, out string v) && v != null ? v : def;

        public virtual void transform(Source source, Result result)
        {
            XmlNode node = (source as dom.DOMSource)?.node is org.w3c.dom.DomNode n ? n.x : null;
            java.io.File file = (result as stream.StreamResult)?.file;
            if (node == null || file == null) throw new TransformerException("Unsupported source or result");
            string encName = Prop(OutputKeys.ENCODING, "UTF-8");
            Encoding enc;
            try { enc = Encoding.GetEncoding(encName); } catch (System.ArgumentException) { enc = Encoding.UTF8; }
            if (enc is UTF8Encoding) enc = new UTF8Encoding(false);
            bool indent = Prop(OutputKeys.INDENT, "no") == "yes";
            int amount = 0;
            int.TryParse(Prop("{http://xml.apache.org/xslt}indent-amount", Prop("{http://xml.apache.org/xalan}indent-amount", "0")), out amount);
            string nl = System.Environment.NewLine;
            var sb = new StringBuilder();
            if (node is XmlDocument && Prop(OutputKeys.OMIT_XML_DECLARATION, "no") != "yes")
                sb.Append("<?xml version=\"1.0\" encoding=\"").Append(encName).Append("\" standalone=\"")
                  .Append(Prop("standalone", "no") == "yes" ? "yes" : "no").Append("\"?>");
            bool first = true;
            foreach (XmlNode top in node is XmlDocument ? (System.Collections.IEnumerable)node.ChildNodes : new[] { node })
            {
                if (top is XmlElement e)
                {
                    if (!first && indent) sb.Append(nl);
                    Write(sb, e, 0, indent, amount, nl);
                    first = false;
                }
            }
            if (indent) sb.Append(nl);
            try { System.IO.File.WriteAllBytes(file.FsPath, enc.GetBytes(sb.ToString())); }
            catch (System.Exception ex) when (ex is System.IO.IOException || ex is System.UnauthorizedAccessException || ex is System.ArgumentException || ex is System.NotSupportedException)
            {
                throw new TransformerException("java.io.FileNotFoundException: " + file.getPath() + " (" + ex.Message + ")");
            }
        }

        static void Write(StringBuilder sb, XmlElement e, int depth, bool indent, int amount, string nl)
        {
            sb.Append('<').Append(e.Name);
            foreach (XmlAttribute a in e.Attributes)
            {
                sb.Append(' ').Append(a.Name).Append("=\"");
                foreach (char c in a.Value)
                {
                    switch (c)
                    {
                        case '&': sb.Append("&amp;"); break;
                        case '<': sb.Append("&lt;"); break;
                        case '>': sb.Append("&gt;"); break;
                        case '"': sb.Append("&quot;"); break;
                        default:
                            if (c < 0x20 || (c >= 0x7F && c <= 0x9F) || c == '\u2028') sb.Append("&#").Append((int)c).Append(';');
                            else sb.Append(c);
                            break;
                    }
                }
                sb.Append('"');
            }
            bool any = false;
            foreach (XmlNode child in e.ChildNodes)
            {
                if (!(child is XmlElement ce)) continue;
                if (!any) sb.Append('>');
                any = true;
                if (indent) sb.Append(nl).Append(' ', (depth + 1) * amount);
                Write(sb, ce, depth + 1, indent, amount, nl);
            }
            if (!any) { sb.Append("/>"); return; }
            if (indent) sb.Append(nl).Append(' ', depth * amount);
            sb.Append("</").Append(e.Name).Append('>');
        }
    }
}

namespace javax.xml.transform.dom
{
    public class DOMSource : Source
    {
        internal readonly org.w3c.dom.Node node;
        public DOMSource(org.w3c.dom.Node n) { node = n; }
    }
}

namespace javax.xml.transform.stream
{
    public class StreamResult : Result
    {
        internal readonly java.io.File file;
        public StreamResult(java.io.File f) { file = f; }
    }
}
