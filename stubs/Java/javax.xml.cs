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
            props[name] = value;
        }

        string Prop(string name, string def) => props.TryGetValue(name, out string v) && v != null ? v : def;

        // The connector always hands in a document it built, with one root element.
        public virtual void transform(dom.DOMSource source, stream.StreamResult result)
        {
            var doc = (XmlDocument)((org.w3c.dom.DomNode)source.node).x;
            java.io.File file = result.file;
            string encName = Prop(OutputKeys.ENCODING, "UTF-8");
            Encoding enc = java.io.UnsupportedEncodingException.Lookup(encName);
            bool indent = Prop(OutputKeys.INDENT, "no") == "yes";
            int.TryParse(Prop("{http://xml.apache.org/xslt}indent-amount", Prop("{http://xml.apache.org/xalan}indent-amount", "0")), out int amount);
            string nl = System.Environment.NewLine;
            var sb = new StringBuilder();
            if (Prop(OutputKeys.OMIT_XML_DECLARATION, "no") != "yes")
                sb.Append("<?xml version=\"1.0\" encoding=\"").Append(encName).Append("\" standalone=\"")
                  .Append(Prop("standalone", "no") == "yes" ? "yes" : "no").Append("\"?>");
            Write(sb, doc.DocumentElement, 0, indent, amount, nl);
            if (indent) sb.Append(nl);
            try { System.IO.File.WriteAllBytes(file.FsPath, enc.GetBytes(sb.ToString())); }
            catch (System.Exception ex) when (ex is System.IO.IOException || ex is System.UnauthorizedAccessException)
            {
                java.io.IOException io = java.io.IOException.From(ex, file.getPath());
                throw new TransformerException(io.GetType().FullName + ": " + io.Message);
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
    public class DOMSource
    {
        internal readonly org.w3c.dom.Node node;
        public DOMSource(org.w3c.dom.Node n) { node = n; }
    }
}

namespace javax.xml.transform.stream
{
    public class StreamResult
    {
        internal readonly java.io.File file;
        public StreamResult(java.io.File f) { file = f; }
    }
}
