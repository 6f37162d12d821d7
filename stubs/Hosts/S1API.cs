// Stand-in for S1API: phone apps found by reflection when the game's phone starts, UIFactory and
// EventHelper, TimeManager.IsNight from the game's clock, Saveable with SaveableField (written with
// System.Text.Json into the save folder), the item builder and ShopManager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace S1API.PhoneApp
{
    public abstract class PhoneApp
    {
        internal static readonly List<PhoneApp> Apps = new List<PhoneApp>();
        internal GameObject Container;
        internal string Title => AppTitle;
        internal string Label => IconLabel;

        protected abstract string AppName { get; }
        protected abstract string AppTitle { get; }
        protected abstract string IconLabel { get; }
        /// <summary>
        /// IconFileName and IconSprite are never read in this stub, so no home-screen icon is made,
        /// unlike S1API, which builds the app's icon from them.
        /// </summary>
        protected abstract string IconFileName { get; }
        protected virtual Sprite IconSprite => null;
        protected virtual void OnCreated() { }
        protected abstract void OnCreatedUI(GameObject container);

        // Every PhoneApp in the loaded assemblies gets made, then its screen in a container that
        // stays hidden until the app is opened.
        internal static void StartAll(Transform phone)
        {
            Apps.Clear();
            foreach (var type in Hosts.World.Types().Where(t => t.IsSubclassOf(typeof(PhoneApp)) && !t.IsAbstract))
            {
                var app = (PhoneApp)Activator.CreateInstance(type, true);
                app.OnCreated();
                app.Container = new GameObject(app.AppName);
                app.Container.transform.SetParent(phone, false);
                app.Container.SetActive(false);
                app.OnCreatedUI(app.Container);
                Apps.Add(app);
            }
        }
    }
}

namespace S1API.UI
{
    public static class UIFactory
    {
        /// <summary>
        /// The anchors and fullAnchor are ignored here, so the panel gets no layout, where S1API
        /// sets them on its RectTransform.
        /// </summary>
        public static GameObject Panel(string name, Transform parent, Color bgColor, Vector2? anchorMin = null, Vector2? anchorMax = null, bool fullAnchor = false)
        {
            var go = New(name, parent);
            go.AddComponent<Image>().color = bgColor;
            return go;
        }

        public static UnityEngine.UI.Text Text(string name, string text, Transform parent, int fontSize = 14, TextAnchor anchor = TextAnchor.UpperLeft, FontStyle style = FontStyle.Normal)
        {
            var t = New(name, parent).AddComponent<UnityEngine.UI.Text>();
            t.text = text;
            t.fontSize = fontSize;
            t.alignment = anchor;
            t.fontStyle = style;
            return t;
        }

        /// <summary>
        /// Width and height are ignored here, where S1API sizes the button with them.
        /// </summary>
        public static (GameObject, Button, UnityEngine.UI.Text) ButtonWithLabel(string name, string label, Transform parent, Color bgColor, float width, float height)
        {
            var go = New(name, parent);
            go.AddComponent<Image>().color = bgColor;
            var button = go.AddComponent<Button>();
            return (go, button, Text("Label", label, go.transform));
        }

        private static GameObject New(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.AddComponent<RectTransform>();
            return go;
        }
    }
}

namespace S1API.Utils
{
    public static class EventHelper
    {
        public static void AddListener(Action listener, UnityEvent unityEvent) => unityEvent.AddListener(() => listener());
    }
}

namespace S1API.GameTime
{
    public static class TimeManager
    {
        // Night runs from 18:00 to 06:00.
        public static bool IsNight => Hosts.World.Minutes >= 18 * 60 || Hosts.World.Minutes < 6 * 60;
    }
}

namespace S1API.Saveables
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SaveableField : Attribute
    {
        public SaveableField(string saveName) { SaveName = saveName; }
        public string SaveName { get; }
    }
}

namespace S1API.Internal.Abstraction
{
    public abstract class Saveable
    {
        private static readonly List<Saveable> Loaded = new List<Saveable>();

        protected virtual void OnLoaded() { }

        // Each saveable is made anew and its fields read back from the save folder, where saved.
        internal static void LoadAll(string folder)
        {
            Loaded.Clear();
            foreach (var type in Hosts.World.Types().Where(t => t.IsSubclassOf(typeof(Saveable)) && !t.IsAbstract))
            {
                var s = (Saveable)Activator.CreateInstance(type, true);
                foreach (var (field, file) in Fields(s, folder))
                    if (File.Exists(file)) field.SetValue(s, JsonSerializer.Deserialize(File.ReadAllText(file), field.FieldType));
                Loaded.Add(s);
                s.OnLoaded();
            }
        }

        internal static void SaveAll(string folder)
        {
            foreach (var s in Loaded)
                foreach (var (field, file) in Fields(s, folder))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.WriteAllText(file, JsonSerializer.Serialize(field.GetValue(s), field.FieldType));
                }
        }

        private static IEnumerable<(FieldInfo, string)> Fields(Saveable s, string folder)
            => s.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Select(f => (f, f.GetCustomAttribute<S1API.Saveables.SaveableField>()))
                .Where(p => p.Item2 != null)
                .Select(p => (p.f, Path.Combine(folder, s.GetType().Name, p.Item2.SaveName + ".json")));
    }
}

namespace S1API.Items
{
    public enum ItemCategory { Tools, Furniture }

    public class ItemDefinition
    {
        // The game's item registry: every item made, by id.
        internal static readonly Dictionary<string, ItemDefinition> All = new Dictionary<string, ItemDefinition>();
        public string ID { get; internal set; }
        public string Name { get; internal set; }
        public string Description { get; internal set; }
        public ItemCategory Category { get; internal set; }
        public Sprite Icon { get; internal set; }
        public float BasePurchasePrice { get; internal set; }
        public float ResellMultiplier { get; internal set; }
    }
}

namespace S1API.Items.Storable
{
    public sealed class StorableItemDefinition : S1API.Items.ItemDefinition { }

    public static class ItemCreator
    {
        public static StorableItemBuilder CreateBuilder() => new StorableItemBuilder();
    }

    public sealed class StorableItemBuilder
    {
        private readonly StorableItemDefinition _item = new StorableItemDefinition();

        public StorableItemBuilder WithBasicInfo(string id, string name, string description, S1API.Items.ItemCategory category)
        {
            _item.ID = id;
            _item.Name = name;
            _item.Description = description;
            _item.Category = category;
            return this;
        }

        public StorableItemBuilder WithIcon(Sprite icon) { _item.Icon = icon; return this; }

        public StorableItemBuilder WithPricing(float basePurchasePrice, float resellMultiplier)
        {
            _item.BasePurchasePrice = basePurchasePrice;
            _item.ResellMultiplier = resellMultiplier;
            return this;
        }

        public StorableItemDefinition Build()
        {
            S1API.Items.ItemDefinition.All[_item.ID] = _item;
            return _item;
        }
    }
}

namespace S1API.Shops
{
    public static class ShopManager
    {
        // Lists the item at this price in each named shop that the game has; returns how many.
        public static int AddToShops(S1API.Items.ItemDefinition item, float price, params string[] shopNames)
        {
            int added = 0;
            foreach (var name in shopNames)
                if (Hosts.World.Shops.TryGetValue(name, out var listings))
                {
                    listings.RemoveAll(l => l.Item.ID == item.ID);
                    listings.Add((item, price));
                    added++;
                }
            return added;
        }
    }
}
