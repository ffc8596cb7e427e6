// Stand-in for the mod loader (MelonLoader), which no registry serves: the base class a mod
// overrides, the attribute that registers it, and a logger that writes to the console.
// stubs/GameHost does the loader's part of finding, creating and calling the mod.
using System;

namespace MelonLoader
{
    public abstract class MelonMod
    {
        public virtual void OnInitializeMelon() { }
        public virtual void OnUpdate() { }
    }

    /// <summary>
    /// Names the mod class of an assembly; the loader only loads assemblies that carry it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class MelonInfoAttribute : Attribute
    {
        public readonly Type SystemType;
        public readonly string Name, Version, Author;

        public MelonInfoAttribute(Type type, string name, string version, string author)
        {
            SystemType = type;
            Name = name;
            Version = version;
            Author = author;
        }
    }

    public static class MelonLogger
    {
        public static void Msg(string text) => Console.WriteLine(text);
        public static void Warning(string text) => Console.WriteLine("[Warning] " + text);
        public static void Error(string text) => Console.WriteLine("[Error] " + text);
    }
}
