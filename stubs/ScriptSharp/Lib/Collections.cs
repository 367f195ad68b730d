// Stand-in for Script#'s collections: List<T> is a JavaScript array, both dictionaries are plain
// JavaScript objects.
using System;
using System.Runtime.CompilerServices;

namespace System.Collections.Generic
{
    public partial interface IEnumerator<T> : IEnumerator
    {
        new T Current { get; }
    }

    public partial interface IEnumerable<T> : IEnumerable
    {
        new IEnumerator<T> GetEnumerator();
    }

    public delegate int CompareCallback<T>(T x, T y);

    [ScriptName("Array")]
    public partial class List<T>
    {
        /// <summary>
        /// This List declares no Insert, Remove, Contains, IndexOf or Clear, all of which the
        /// Script# List&lt;T&gt; provides.
        /// </summary>
        [InlineCode("[]")]
        public extern List();

        [InlineCode("[{*}]")]
        public extern List(params T[] items);

        [ScriptName("length")]
        public extern int Count { get; }

        public extern T this[int index] { get; set; }

        [InlineCode("{this}.push({0})")]
        public extern void Add(T item);

        [InlineCode("{this}.splice({0}, 1)")]
        public extern void RemoveAt(int index);

        [InlineCode("ss.extract({this}, {0}, {1})")]
        public extern List<T> Extract(int index, int count);

        public extern void Sort();
        public extern void Sort(CompareCallback<T> compare);

        public extern IEnumerator<T> GetEnumerator();
    }

    [ScriptName("Object")]
    public partial class Dictionary<TKey, TValue>
    {
        /// <summary>
        /// This Dictionary declares no Keys or Clear, which the Script# Dictionary has.
        /// </summary>
        [InlineCode("({})")]
        public extern Dictionary();

        [InlineCode("ss.dict({*})")]
        public extern Dictionary(params object[] nameValuePairs);

        [InlineCode("ss.keyCount({this})")]
        public extern int Count { get; }

        public extern TValue this[TKey key] { get; set; }

        [InlineCode("ss.keyExists({this}, {0})")]
        public extern bool ContainsKey(TKey key);

        [InlineCode("delete {this}[{0}]")]
        public extern void Remove(TKey key);

        public extern IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator();

        [InlineCode("{0}")]
        public static extern implicit operator global::Dictionary(Dictionary<TKey, TValue> dictionary);

        [InlineCode("{0}")]
        public static extern implicit operator Dictionary<TKey, TValue>(global::Dictionary dictionary);
    }

    // foreach over a Dictionary yields {key, value} entries.
    public sealed partial class KeyValuePair<TKey, TValue>
    {
        public extern TKey Key { get; }
        public extern TValue Value { get; }
    }
}

namespace System.Collections
{
    [ScriptName("Object")]
    public sealed partial class Dictionary
    {
        public extern object this[string key] { get; set; }
    }
}

// The non-generic Dictionary the code names without importing System.Collections.
[ScriptName("Object")]
public sealed partial class Dictionary
{
    [InlineCode("({})")]
    public extern Dictionary();

    [InlineCode("ss.dict({*})")]
    public extern Dictionary(params object[] nameValuePairs);

    public extern object this[string key] { get; set; }
}
