// Stand-in for Script#'s metadata attributes, which steer how the compiler names and emits members.
using System;

namespace System.Runtime.CompilerServices
{
    // JS name of a type (its global name) or of a member.
    [AttributeUsage(AttributeTargets.All)]
    public sealed partial class ScriptNameAttribute : Attribute
    {
        public extern ScriptNameAttribute(string name);
    }

    // Template for a call: {this}, {0}.., {name}, {*} (the params arguments, comma separated).
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property)]
    public sealed partial class InlineCodeAttribute : Attribute
    {
        public extern InlineCodeAttribute(string template);
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed partial class PreserveCaseAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public sealed partial class PreserveNameAttribute : Attribute { }

    // An extra call shape of a method; emits nothing, calls go to the real method.
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed partial class AlternateSignatureAttribute : Attribute { }

    // A declaration-only type (no emitted code).
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Enum | AttributeTargets.Delegate)]
    public sealed partial class ImportedAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed partial class ExtensionAttribute : Attribute { }
}
