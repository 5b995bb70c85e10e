// Stand-in for the namespace org.json (JSON-java): the connector imports it but uses no type from it.
namespace org.json { public static class __NamespacePlaceholder { } }
