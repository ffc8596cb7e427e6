// Stand-in for Il2CppInterop, which only the loader ships: the mod imports these namespaces and
// calls Il2CppStringArray alone. The internal markers only make the namespaces exist.
namespace Il2CppInterop.Runtime
{
    internal static class Marker { }
}

namespace Il2CppInterop.Runtime.Attributes
{
    internal static class Marker { }
}

namespace Il2CppInterop.Runtime.Injection
{
    internal static class Marker { }
}

namespace Il2CppInterop.Runtime.InteropTypes
{
    /// <summary>
    /// In the game, a managed handle on an object of the native runtime; here a plain object.
    /// </summary>
    public class Il2CppObjectBase { }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public class Il2CppStringArray : Il2CppObjectBase
    {
        readonly string[] _items;

        public Il2CppStringArray(string[] items) { _items = items; }

        public string this[int index] => _items[index];
    }
}
