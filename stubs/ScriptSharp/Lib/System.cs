// Stand-in for Script#'s System API (CoreLib): the members the code calls, mapped to JavaScript.
using System.Runtime.CompilerServices;

namespace System
{
    public static partial class Script
    {
        // fmt with {n} replaced by the emitted arguments; handled by the compiler.
        public static extern object Literal(string script, params object[] args);

        [InlineCode("eval({0})")]
        public static extern object Eval(string s);

        [InlineCode("({0} || {1})")]
        public static extern T Value<T>(T value, T alternate);
    }

    public partial class Type
    {
        public extern string FullName { get; }

        [InlineCode("{0}[{1}]")]
        public static extern object GetField(object instance, string name);

        [InlineCode("{0}[{1}] = {2}")]
        public static extern void SetField(object instance, string name, object value);

        [InlineCode("typeof({0})")]
        public static extern string GetScriptType(object instance);
    }

    public sealed partial class Date
    {
        public extern Date(string text);
        public extern Date(int milliseconds);

        [InlineCode("new Date()")]
        public static extern Date Now { get; }

        public extern int GetTime();

        // "d": M/d/yyyy; "D": long date.
        [InlineCode("ss.formatDate({this}, {0})")]
        public extern string Format(string format);
    }

    public static partial class Number
    {
        [InlineCode("parseInt({0})")]
        public static extern int ParseInt(string s);

        [InlineCode("parseFloat({0})")]
        public static extern double ParseDouble(string s);

        [InlineCode("isNaN({0})")]
        public static extern bool IsNaN(double d);
    }

    [ScriptName("Math")]
    public static partial class Math
    {
        public static extern int Max(int a, int b);
        public static extern double Max(double a, double b);
    }

    [ScriptName("RegExp")]
    public sealed partial class RegularExpression
    {
        public extern int LastIndex { get; set; }
        public extern string[] Exec(string s);
        public extern bool Test(string s);
    }

    public sealed partial class String
    {
        public extern int Length { get; }

        public extern string ToLowerCase();
        public extern string Substr(int start);
        public extern bool StartsWith(string prefix);
        public extern string Trim();
        public extern string[] Split(string separator);

        [ScriptName("replaceAll")]
        public extern string Replace(string oldText, string replaceText);

        [ScriptName("replace")]
        public extern string ReplaceRegex(RegularExpression regex, string replaceText);

        [InlineCode("ss.format({0}, {*})")]
        public static extern string Format(string format, params object[] values);

        [InlineCode("ss.isNullOrEmpty({0})")]
        public static extern bool IsNullOrEmpty(string s);

        [InlineCode("ss.compareStrings({0}, {1})")]
        public static extern int Compare(string s1, string s2);
    }

    public partial struct Double
    {
        public extern string ToFixed(int fractionDigits);
    }

    [ScriptName("Error")]
    public partial class Exception { }

    public delegate void Action();
    public delegate void Action<T>(T arg);
    public delegate void Action<T1, T2>(T1 arg1, T2 arg2);
    public delegate void Action<T1, T2, T3>(T1 arg1, T2 arg2, T3 arg3);
    public delegate void Action<T1, T2, T3, T4>(T1 arg1, T2 arg2, T3 arg3, T4 arg4);

    public delegate TResult Func<TResult>();
    public delegate TResult Func<T, TResult>(T arg);
    public delegate TResult Func<T1, T2, TResult>(T1 arg1, T2 arg2);
    public delegate TResult Func<T1, T2, T3, TResult>(T1 arg1, T2 arg2, T3 arg3);
}
