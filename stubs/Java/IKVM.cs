// Stand-in for IKVM's runtime (IKVM.Runtime.ByteCodeHelper), the IKVM.Attributes metadata attributes and the ikvm.internal
// namespace: only the members the connector calls.
namespace IKVM.Runtime
{
    public static class ByteCodeHelper
    {
        public enum MapFlags
        {
            None = 0,
        }

        // IKVM's exception mapping: the exception itself if it is a T; .NET failures that Java code meets as Java
        // exceptions are turned into those; anything else gives null (the caller rethrows).
        public static T MapException<T>(global::System.Exception x, MapFlags mode) where T : global::System.Exception
        {
            if (x is T t) return t;
            global::System.Exception mapped = x switch
            {
                global::System.NullReferenceException _ => new java.lang.NullPointerException(),
                global::System.InvalidCastException e => new java.lang.ClassCastException(e.Message),
                global::System.IndexOutOfRangeException e => new java.lang.ArrayIndexOutOfBoundsException(e.Message),
                global::System.ArgumentOutOfRangeException e => new java.lang.IndexOutOfBoundsException(e.Message),
                global::System.ArrayTypeMismatchException e => new java.lang.ArrayStoreException(e.Message),
                global::System.DivideByZeroException _ => new java.lang.ArithmeticException("/ by zero"),
                global::System.Threading.ThreadInterruptedException _ => new java.lang.InterruptedException(),
                _ => null,
            };
            return mapped as T;
        }
    }
}

namespace IKVM.Attributes
{
    [global::System.Flags]
    public enum Modifiers : ushort
    {
        Private = 0x0002,
        Static = 0x0008,
        Final = 0x0010,
        Synthetic = 0x1000,
    }

    [global::System.AttributeUsage(global::System.AttributeTargets.All, AllowMultiple = false)]
    public sealed class LineNumberTableAttribute : global::System.Attribute
    {
        /// <summary>
        /// The table is dropped in this stub, unlike IKVM's attribute, which keeps it to give Java
        /// stack traces their line numbers.
        /// </summary>
        public LineNumberTableAttribute(byte[] table) { }
    }

    [global::System.AttributeUsage(global::System.AttributeTargets.All, AllowMultiple = false)]
    public sealed class ModifiersAttribute : global::System.Attribute
    {
        /// <summary>
        /// The modifiers are not stored in this stub, unlike IKVM's attribute, which keeps them and
        /// exposes them as a property.
        /// </summary>
        public ModifiersAttribute(Modifiers modifiers) { }
    }

    [global::System.AttributeUsage(global::System.AttributeTargets.All, AllowMultiple = false)]
    public sealed class SignatureAttribute : global::System.Attribute
    {
        public SignatureAttribute(string signature) { }
    }

    [global::System.AttributeUsage(global::System.AttributeTargets.All, AllowMultiple = false)]
    public sealed class InnerClassAttribute : global::System.Attribute
    {
        public InnerClassAttribute(string innerClassName, Modifiers modifiers) { }
    }
}

namespace ikvm.@internal
{
    public static class __NamespacePlaceholder { }
}
