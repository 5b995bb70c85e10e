// Stand-in for SAX (org.xml.sax): only SAXException, the parse failure of javax.xml.parsers.DocumentBuilder.parse.
namespace org.xml.sax
{
    public class SAXException : java.lang.Exception
    {
        public SAXException(string message) : base(message) { }
    }
}
