// Stand-in for Script#'s mscorlib: the types the C# compiler itself needs (this compilation has no
// metadata references). Declarations only; nothing here is emitted.

namespace System
{
    public partial class Object { }
    public abstract partial class ValueType { }
    public abstract partial class Enum : ValueType { }
    public partial struct Void { }
    public partial struct Boolean { }
    public partial struct Char { }
    public partial struct Int32 { }
    public partial struct Int64 { }
    public partial struct Double { }
    public partial struct IntPtr { }
    public partial struct RuntimeTypeHandle { }
    public sealed partial class String { }
    public abstract partial class Array { public extern int Length { get; } }
    public partial class Type { }
    public abstract partial class Attribute { }
    public abstract partial class Delegate { }
    public abstract partial class MulticastDelegate : Delegate { }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed partial class ParamArrayAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class AttributeUsageAttribute : Attribute
    {
        /// <summary>
        /// Only the targets can be given: AllowMultiple and Inherited, which the .NET attribute
        /// exposes as settable properties, are not declared here.
        /// </summary>
        public extern AttributeUsageAttribute(AttributeTargets validOn);
    }

    public enum AttributeTargets
    {
        Assembly = 1, Module = 2, Class = 4, Struct = 8, Enum = 16, Constructor = 32, Method = 64, Property = 128,
        Field = 256, Event = 512, Interface = 1024, Parameter = 2048, Delegate = 4096, ReturnValue = 8192,
        GenericParameter = 16384, All = 32767
    }
}

namespace System.Reflection
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public sealed partial class DefaultMemberAttribute : Attribute
    {
        public extern DefaultMemberAttribute(string memberName);
    }
}

namespace System.Collections
{
    public partial interface IEnumerator
    {
        object Current { get; }
        bool MoveNext();
    }

    public partial interface IEnumerable
    {
        IEnumerator GetEnumerator();
    }
}
