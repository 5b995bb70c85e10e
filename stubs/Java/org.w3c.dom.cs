// Stand-in for the W3C DOM API (org.w3c.dom) on System.Xml.XmlDocument: only the members the connector calls.
using System.Runtime.CompilerServices;
using System.Xml;

namespace org.w3c.dom
{
    public interface Node
    {
        Node appendChild(Node newChild);
        Node insertBefore(Node newChild, Node refChild);
        Node getFirstChild();
        Node getNextSibling();
        NodeList getChildNodes();
        short getNodeType();
        string getNodeValue();
        NamedNodeMap getAttributes();
    }

    public interface Element : Node
    {
        void setAttribute(string name, string value);
        string getAttribute(string name);
        NodeList getElementsByTagName(string name);
    }

    public interface Document : Node
    {
        Element createElement(string tagName);
        Element getDocumentElement();
        NodeList getElementsByTagName(string tagname);
        void setStrictErrorChecking(bool strictErrorChecking);
    }

    public interface NodeList
    {
        int getLength();
        Node item(int index);
    }

    public interface NamedNodeMap
    {
        Node getNamedItem(string name);
    }

    public class DOMException : java.lang.RuntimeException
    {
        public DOMException(short code, string message) : base(message) { }
    }

    // One wrapper per System.Xml node, so the same DOM node is always the same object (as in Java).
    internal class DomNode : Node
    {
        static readonly ConditionalWeakTable<XmlNode, DomNode> wrappers = new ConditionalWeakTable<XmlNode, DomNode>();
        internal readonly XmlNode x;
        internal DomNode(XmlNode x) { this.x = x; }

        internal static DomNode Wrap(XmlNode x)
        {
            if (x == null) return null;
            return wrappers.GetValue(x, n => n is XmlDocument d ? new DomDocument(d) : n is XmlElement e ? new DomElement(e) : new DomNode(n));
        }

        // The connector only moves nodes of the document they came from; a reference node that is not a child is
        // Xerces' NOT_FOUND_ERR.
        public Node appendChild(Node newChild)
        {
            x.AppendChild(((DomNode)newChild).x);
            return newChild;
        }

        public Node insertBefore(Node newChild, Node refChild)
        {
            XmlNode r = ((DomNode)refChild)?.x;
            if (r != null && r.ParentNode != x)
                throw new DOMException(8, "NOT_FOUND_ERR: An attempt is made to reference a node in a context where it does not exist.");
            x.InsertBefore(((DomNode)newChild).x, r);
            return newChild;
        }

        public Node getFirstChild() => Wrap(x.FirstChild);
        public Node getNextSibling() => Wrap(x.NextSibling);
        public NodeList getChildNodes() => new DomNodeList(x.ChildNodes);
        // Children of elements: element 1, text 3, CDATA 4, processing instruction 7, comment 8.
        public short getNodeType() => x.NodeType switch
        {
            XmlNodeType.Element => 1, XmlNodeType.Text or XmlNodeType.Whitespace or XmlNodeType.SignificantWhitespace => 3, XmlNodeType.CDATA => 4,
            XmlNodeType.ProcessingInstruction => 7, XmlNodeType.Comment => 8, _ => 0
        };
        public string getNodeValue() => x.Value;
        public NamedNodeMap getAttributes() => new DomAttributes(x.Attributes);
    }

    internal sealed class DomElement : DomNode, Element
    {
        internal DomElement(XmlElement e) : base(e) { }
        XmlElement E => (XmlElement)x;

        // Xerces keeps the attributes of an element sorted by name, so the serializer writes them in that order.
        public void setAttribute(string name, string value)
        {
            XmlAttribute old = E.GetAttributeNode(name);
            if (old != null) { old.Value = value; return; }
            XmlAttribute a = E.OwnerDocument.CreateAttribute(name);
            a.Value = value;
            XmlAttribute before = null;
            foreach (XmlAttribute other in E.Attributes)
                if (string.CompareOrdinal(other.Name, name) > 0) { before = other; break; }
            if (before == null) E.Attributes.Append(a); else E.Attributes.InsertBefore(a, before);
        }

        public string getAttribute(string name) => E.GetAttribute(name);
        public NodeList getElementsByTagName(string name) => new DomNodeList(E.GetElementsByTagName(name));
    }

    internal sealed class DomDocument : DomNode, Document
    {
        internal DomDocument(XmlDocument d) : base(d) { }

        public Element createElement(string tagName) => (Element)Wrap(((XmlDocument)x).CreateElement(tagName));

        public Element getDocumentElement() => (Element)Wrap(((XmlDocument)x).DocumentElement);
        public NodeList getElementsByTagName(string tagname) => new DomNodeList(((XmlDocument)x).GetElementsByTagName(tagname));
        // System.Xml always checks names; the connector only creates elements and attributes with fixed, valid names.
        public void setStrictErrorChecking(bool strictErrorChecking) { }
    }

    // Live list, like the Java one: System.Xml's XmlNodeLists (ChildNodes, GetElementsByTagName) are live too.
    internal sealed class DomNodeList : NodeList
    {
        readonly XmlNodeList list;
        internal DomNodeList(XmlNodeList list) { this.list = list; }
        public int getLength() => list.Count;
        public Node item(int index) => DomNode.Wrap(list.Item(index));
    }

    internal sealed class DomAttributes : NamedNodeMap
    {
        readonly XmlAttributeCollection attrs;
        internal DomAttributes(XmlAttributeCollection attrs) { this.attrs = attrs; }
        public Node getNamedItem(string name) => DomNode.Wrap(attrs[name]);
    }
}
