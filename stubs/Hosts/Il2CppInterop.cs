// Stand-in for Il2CppInterop: the base of every game object, with TryCast<T>(), and the struct array
// that IL2CPP methods take in place of a managed array.
namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        public T TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public class Il2CppStructArray<T> where T : struct
    {
        private readonly T[] _items;
        public Il2CppStructArray(T[] items) { _items = (T[])items.Clone(); }
        public Il2CppStructArray(long length) { _items = new T[length]; }
        public int Length => _items.Length;
        public T this[int index] { get => _items[index]; set => _items[index] = value; }
    }
}
