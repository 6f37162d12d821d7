// The typed commands of the stand-in game, one a line; each returns what it did or what is asked,
// with whatever the game and the mod printed meanwhile.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI;
using MelonLoader;
using S1API.Internal.Abstraction;
using S1API.Items;
using S1API.PhoneApp;
using UnityEngine;
using UnityEngine.UI;

namespace Hosts
{
    public static class Commands
    {
        public const string Help = "load | menu | save | quit | wait SECONDS | pos X Y Z | look YAW PITCH | key NAME | click [right] | "
            + "hold right SECONDS | shop NAME | buy ITEM [COUNT] | inv | equip ITEM | phone APP | phone close | tap NAME | time HH:MM | gui | app | screens";

        public static string Run(string line)
        {
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return World.TakeOutput();
            var rest = string.Join(" ", words.Skip(1));
            string said;
            try { said = Do(words[0].ToLowerInvariant(), words.Skip(1).ToArray(), rest); }
            catch (FormatException) { said = "what? " + Help; }
            catch (IndexOutOfRangeException) { said = "what? " + Help; }
            return World.TakeOutput() + (said == null ? "" : said + Environment.NewLine);
        }

        private static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        private static string Do(string verb, string[] a, string rest)
        {
            bool inGame = World.InGame;
            if (!inGame && verb is "save" or "pos" or "look" or "shop" or "buy" or "inv" or "equip" or "phone" or "tap" or "time")
                return "not in a game: type load";
            switch (verb)
            {
                case "load":
                    if (inGame) { World.LoadMenu(); World.Frame(); }
                    bool saved = Directory.Exists(World.SaveFolder);
                    World.LoadMain();
                    World.Frame();
                    return saved ? "in Main, loaded from Saves/" : "in Main, a new game";
                case "menu":
                    World.LoadMenu();
                    World.Frame();
                    return "in the menu";
                case "save":
                    Saveable.SaveAll(World.SaveFolder);
                    return "saved to Saves/";
                case "quit":
                    MelonPreferences.Save();
                    return "bye";
                case "wait":
                    // A second here is always 60 frames, unlike Unity, where frame time varies:
                    // "wait 0.5" runs round(0.5 × 60) = 30 calls to World.Frame.
                    int frames = (int)Math.Round(Num(a[0]) * 60f);
                    for (int i = 0; i < frames; i++) World.Frame();
                    return $"waited {a[0]} s";
                case "pos":
                    if (!PlayerMovement.Instance.CanMove) return "the player can't move now";
                    Player.Local.transform.position = new Vector3(Num(a[0]), Num(a[1]), Num(a[2]));
                    World.Frame();
                    return "feet at " + Player.Local.transform.position;
                case "look":
                    if (!PlayerCamera.Instance.CanLook) return "the player can't look around now";
                    PlayerCamera.Instance.transform.localRotation = Quaternion.Euler(Num(a[1]), Num(a[0]), 0f);
                    World.Frame();
                    var eye = Camera.main.transform;
                    return Physics.Raycast(eye.position, eye.forward, out var hit, 100f)
                        ? $"looking at {hit.collider.gameObject.name}, {hit.distance:0.00} m away, at {hit.point}"
                        : "looking at nothing";
                case "key":
                    if (!Enum.TryParse<KeyCode>(rest, true, out var key)) return "no key " + rest;
                    // Input.KeysDown and Input.ButtonsDown are this stub's own members, which
                    // World.Frame empties after each frame, so a press lasts one frame; Unity's
                    // Input has no such members and reads the device instead.
                    Input.KeysDown.Add(key);
                    World.Frame();
                    return "pressed " + key;
                case "click":
                    int button = rest == "right" ? 1 : 0;
                    Input.ButtonsDown[button] = Input.ButtonsHeld[button] = true;
                    World.Frame();
                    Input.ButtonsHeld[button] = false;
                    return rest == "right" ? "right-clicked" : "clicked";
                case "hold":
                    if (a[0] != "right") return "what? hold right SECONDS";
                    int held = (int)Math.Round(Num(a[1]) * 60f);
                    Input.ButtonsDown[1] = Input.ButtonsHeld[1] = true;
                    for (int i = 0; i < held; i++) World.Frame();
                    Input.ButtonsHeld[1] = false;
                    World.Frame();
                    return $"held the right button {a[1]} s";
                case "shop":
                    if (!World.Shops.TryGetValue(rest, out var listings)) return "no shop " + rest + "; there are " + string.Join(" and ", World.Shops.Keys);
                    if (listings.Count == 0) return rest + " sells nothing";
                    return rest + " sells:" + string.Concat(listings.Select(l => $"{Environment.NewLine}  {l.Item.Name} {l.Price.ToString(CultureInfo.InvariantCulture)} ({l.Item.ID})"));
                case "buy":
                    var listing = World.Shops.Values.SelectMany(l => l).FirstOrDefault(l => l.Item.ID == a[0]);
                    if (listing.Item == null) return "no shop sells " + a[0];
                    int count = a.Length > 1 ? int.Parse(a[1], CultureInfo.InvariantCulture) : 1;
                    PlayerInventory.Instance.AddItemToInventory(new ItemInstance(a[0], count));
                    return $"bought {count} {listing.Item.Name} for {(listing.Price * count).ToString(CultureInfo.InvariantCulture)}";
                case "inv":
                    var inv = PlayerInventory.Instance;
                    var items = inv.Slots.Where(s => s.ItemInstance != null).Select(s => $"  {s.ItemInstance.ID} x{s.ItemInstance.Quantity}").ToList();
                    return "inventory:" + (items.Count == 0 ? " empty" : Environment.NewLine + string.Join(Environment.NewLine, items))
                        + Environment.NewLine + "in hand: " + (inv.equippedSlot?.ItemInstance?.ID ?? "nothing");
                case "equip":
                    var slot = PlayerInventory.Instance.Slots.FirstOrDefault(s => s.ItemInstance?.ID == a[0]);
                    if (slot == null) return "no " + a[0] + " in the inventory";
                    PlayerInventory.Instance.equippedSlot = slot;
                    World.Frame();
                    return "in hand: " + a[0];
                case "phone":
                    if (rest == "close") { GameplayMenu.Instance.Close(); World.Frame(); return "phone closed"; }
                    var app = PhoneApp.Apps.FirstOrDefault(p => p.Title == rest || p.Label == rest);
                    if (app == null) return "no app " + rest + "; the phone has " + string.Join(", ", PhoneApp.Apps.Select(p => p.Label));
                    GameplayMenu.Instance.Open(app);
                    World.Frame();
                    return "phone open on " + rest;
                case "tap":
                    var tapped = World.OpenApp?.Container.GetComponentsInChildren<Button>().FirstOrDefault(b => b.name == rest);
                    if (tapped == null) return "no button " + rest + " on the open app";
                    tapped.onClick.Invoke();
                    World.Frame();
                    return "tapped " + rest;
                case "time":
                    var hm = rest.Split(':');
                    World.Minutes = int.Parse(hm[0], CultureInfo.InvariantCulture) * 60 + int.Parse(hm[1], CultureInfo.InvariantCulture);
                    World.Frame();
                    return $"the time is {rest}" + (S1API.GameTime.TimeManager.IsNight ? ", night" : ", day");
                case "gui":
                    // Unity's GUI keeps no record of what was drawn; this stub's GUI.Drawn holds
                    // only the last frame's OnGUI output, because World.Frame clears it just
                    // before OnGUI runs.
                    return GUI.Drawn.Count == 0 ? "nothing drawn" : string.Join(Environment.NewLine, GUI.Drawn);
                case "app":
                    if (World.OpenApp == null) return "no app open";
                    var shown = new List<string>();
                    Describe(World.OpenApp.Container, shown);
                    return string.Join(Environment.NewLine, shown);
                case "screens":
                    // UnityEngine.Object.Live exists only in this stub; Unity's Object offers no
                    // such list of live objects.
                    var screens = UnityEngine.Object.Live.OfType<Renderer>()
                        .Where(r => r.name == "Screen" && r.gameObject.activeInHierarchy)
                        .Select(r => $"{r.transform.parent.name} at {r.transform.parent.position}: {r.sharedMaterial?.mainTexture?.picture}").ToList();
                    return screens.Count == 0 ? "no screens" : string.Join(Environment.NewLine, screens);
                default:
                    return "what? " + Help;
            }
        }

        // Texts, pictures and buttons in hierarchy order; a button carries what is drawn on it.
        private static void Describe(GameObject go, List<string> shown)
        {
            if (!go.activeSelf) return;
            if (go.GetComponent<Button>() != null)
            {
                var on = new List<string>();
                foreach (var t in go.GetComponentsInChildren<UnityEngine.UI.Text>()) if (t.text != "") on.Add(t.text.Trim());
                foreach (var p in go.GetComponentsInChildren<RawImage>()) on.Add("picture: " + p.texture?.picture);
                shown.Add($"button {go.name}: " + string.Join(" | ", on));
                return;
            }
            var text = go.GetComponent<UnityEngine.UI.Text>();
            if (text != null && text.text != "") shown.Add("text: " + text.text);
            var pic = go.GetComponent<RawImage>();
            if (pic != null) shown.Add("picture: " + pic.texture?.picture);
            foreach (var child in go.transform.Children) Describe(child.gameObject, shown);
        }
    }
}
