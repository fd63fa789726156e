// Stand-in for Il2CppInterop's managed view of an Il2Cpp array: a read-only list over managed items.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Il2CppInterop.Runtime.InteropTypes.Arrays;

public class Il2CppArrayBase<T> : IEnumerable<T>
{
    private readonly T[] _items;

    public Il2CppArrayBase(IEnumerable<T> items) => _items = items.ToArray();

    public int Length => _items.Length;
    public int Count => _items.Length;
    public T this[int index] => _items[index];

    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_items).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
