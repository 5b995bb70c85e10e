// Stand-in namespaces of the Java class library that the connector imports but uses nothing from (java.security, sun.io).
namespace java.security
{
    public static class __NamespacePlaceholder { }
}

namespace sun.io
{
    public static class __NamespacePlaceholder { }
}
