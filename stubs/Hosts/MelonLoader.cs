// Stand-in for MelonLoader: MelonMod and its logger, the MelonInfo and MelonGame attributes, the
// registered melons, the loader that finds a melon through its assembly's MelonInfo, MelonPreferences
// kept in UserData/MelonPreferences.cfg (a plain "[Category]" / "Key = value" file) and MelonDebug.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace MelonLoader
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class MelonInfoAttribute : Attribute
    {
        /// <summary>
        /// Only the type and name are kept here, where MelonLoader's attribute also keeps the
        /// version, author and download link.
        /// </summary>
        public MelonInfoAttribute(Type type, string name, string version, string author, string downloadLink = null)
        {
            SystemType = type;
            Name = name;
        }
        public Type SystemType { get; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class MelonGameAttribute : Attribute
    {
        /// <summary>
        /// Both arguments are dropped here, where MelonLoader keeps the developer and the game's
        /// name.
        /// </summary>
        public MelonGameAttribute(string developer = null, string name = null) { }
    }

    public abstract class MelonBase
    {
        internal static readonly List<MelonBase> Registered = new List<MelonBase>();
        public static IReadOnlyList<MelonBase> RegisteredMelons => Registered;
        public MelonInfoAttribute Info { get; internal set; }
        public MelonLogger.Instance LoggerInstance { get; internal set; }
        public virtual void OnInitializeMelon() { }
    }

    public abstract class MelonMod : MelonBase
    {
        public virtual void OnUpdate() { }
        public virtual void OnGUI() { }
    }

    public static class MelonAssembly
    {
        // As MelonLoader does: the assembly's MelonInfo names the melon's type, which is created,
        // registered and initialised once.
        public static MelonBase LoadMelonAssembly(string path)
        {
            var info = Assembly.LoadFrom(path).GetCustomAttribute<MelonInfoAttribute>()
                ?? throw new InvalidOperationException(path + " has no MelonInfo.");
            var melon = (MelonBase)Activator.CreateInstance(info.SystemType);
            melon.Info = info;
            melon.LoggerInstance = new MelonLogger.Instance(info.Name);
            MelonBase.Registered.Add(melon);
            melon.OnInitializeMelon();
            return melon;
        }
    }

    public static class MelonLogger
    {
        public class Instance
        {
            private readonly string _name;
            public Instance(string name) { _name = name; }
            public void Msg(string text) => Hosts.World.Print($"[{_name}] {text}");
            /// <summary>
            /// Warnings and errors print just like messages here, where MelonLoader colours them
            /// apart.
            /// </summary>
            public void Warning(string text) => Hosts.World.Print($"[{_name}] {text}");
            public void Error(string text) => Hosts.World.Print($"[{_name}] {text}");
        }
    }

    public static class MelonDebug
    {
        internal static bool Enabled;
        public static bool IsEnabled() => Enabled;
    }

    public static class MelonPreferences
    {
        internal const string FilePath = "UserData/MelonPreferences.cfg";
        private static readonly List<MelonPreferences_Category> Categories = new List<MelonPreferences_Category>();

        public static MelonPreferences_Category CreateCategory(string identifier, string displayName = null)
        {
            var cat = GetCategory(identifier);
            if (cat == null) Categories.Add(cat = new MelonPreferences_Category(identifier));
            return cat;
        }

        public static MelonPreferences_Category GetCategory(string identifier) => Categories.FirstOrDefault(c => c.Identifier == identifier);

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            var lines = new List<string>();
            foreach (var cat in Categories)
            {
                lines.Add($"[{cat.Identifier}]");
                lines.AddRange(cat.Entries.Select(e => $"{e.Identifier} = {e.Text}"));
                lines.Add("");
            }
            File.WriteAllLines(FilePath, lines);
        }

        // The value saved for a key, or null when the file or the key is not there.
        internal static string Saved(string category, string key)
        {
            if (!File.Exists(FilePath)) return null;
            string current = null;
            foreach (var raw in File.ReadAllLines(FilePath))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) current = line.Substring(1, line.Length - 2);
                else if (current == category && line.Contains('=') && line.Split('=')[0].Trim() == key) return line.Substring(line.IndexOf('=') + 1).Trim();
            }
            return null;
        }
    }

    public class MelonPreferences_Category
    {
        internal readonly List<MelonPreferences_Entry> Entries = new List<MelonPreferences_Entry>();
        internal MelonPreferences_Category(string identifier) { Identifier = identifier; }
        public string Identifier { get; }

        /// <summary>
        /// The display name and description are dropped here, where MelonLoader keeps them on the
        /// entry.
        /// </summary>
        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T defaultValue, string displayName = null, string description = null)
        {
            var entry = new MelonPreferences_Entry<T> { Identifier = identifier, Value = defaultValue };
            var saved = MelonPreferences.Saved(Identifier, identifier);
            if (saved != null)
                try { entry.Value = (T)Convert.ChangeType(saved, typeof(T), CultureInfo.InvariantCulture); } catch (FormatException) { }
            Entries.Add(entry);
            return entry;
        }

        public MelonPreferences_Entry<T> GetEntry<T>(string identifier) => Entries.OfType<MelonPreferences_Entry<T>>().FirstOrDefault(e => e.Identifier == identifier);
    }

    public abstract class MelonPreferences_Entry
    {
        public string Identifier { get; internal set; }
        internal abstract string Text { get; }
    }

    public class MelonPreferences_Entry<T> : MelonPreferences_Entry
    {
        public T Value { get; set; }
        internal override string Text => Value is bool b ? (b ? "true" : "false") : Convert.ToString(Value, CultureInfo.InvariantCulture);
    }
}
