// The stand-in game's world and frame loop. Scenes "Menu" (at start) and "Main"; Main holds the owned
// property "Motel Room": a floor whose top is y = 0 spanning x and z from -5 to 5, and four walls 2.5
// high whose inner faces stand at x = ±5 and z = ±5. The player starts at (0, 0, 0), eyes 1.6 above
// the feet, looking along +Z. The clock starts at 07:00 and runs one game minute per second, at
// sixty frames a second. Everything printed goes to one buffer that the typed commands hand back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI;
using MelonLoader;
using S1API.Internal.Abstraction;
using S1API.Items;
using S1API.PhoneApp;
using UnityEngine;
using UnityEngine.SceneManagement;
using Property = Il2CppScheduleOne.Property.Property;

namespace Hosts
{
    public static class World
    {
        internal const string SaveFolder = "Saves";
        private static readonly StringBuilder Out = new StringBuilder();
        internal static int Minutes = 7 * 60;
        internal static readonly Dictionary<string, List<(ItemDefinition Item, float Price)>> Shops = new Dictionary<string, List<(ItemDefinition, float)>>();
        internal static PhoneApp OpenApp;

        public static bool InGame => SceneManager.GetActiveScene().name == "Main";

        internal static void Print(string line) => Out.AppendLine(line);

        // What was printed since the last call.
        public static string TakeOutput()
        {
            var s = Out.ToString();
            Out.Clear();
            return s;
        }

        internal static IEnumerable<Type> Types() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a =>
        {
            try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        });

        // Loads the mod as MelonLoader does; --melonloader.debug turns on MelonLoader's debug mode.
        public static void Start(string modPath, string[] args)
        {
            MelonDebug.Enabled = args.Contains("--melonloader.debug");
            MelonAssembly.LoadMelonAssembly(modPath);
        }

        // One frame: the melons' OnUpdate, the cameras that have a target texture, then OnGUI.
        internal static void Frame()
        {
            Time.frameCount++;
            if (InGame && Time.frameCount % 60 == 0) Minutes = (Minutes + 1) % (24 * 60);
            var mods = MelonBase.Registered.OfType<MelonMod>().ToList();
            foreach (var mod in mods) Guard(mod, mod.OnUpdate);
            foreach (var cam in Camera.allCameras)
                if (cam.targetTexture != null) cam.Render();
            GUI.Drawn.Clear();
            foreach (var mod in mods) Guard(mod, mod.OnGUI);
            Input.KeysDown.Clear();
            Array.Clear(Input.ButtonsDown);
        }

        private static void Guard(MelonMod mod, Action call)
        {
            try { call(); }
            catch (Exception e) { Print($"[{mod.Info.Name}] {e.GetType().Name}: {e.Message}"); }
        }

        internal static void LoadMain()
        {
            SceneManager.Load("Main");
            Minutes = 7 * 60;
            Block("Floor", new Vector3(0f, -0.05f, 0f), new Vector3(10f, 0.1f, 10f));
            Block("North Wall", new Vector3(0f, 1.25f, 5.1f), new Vector3(10.4f, 2.5f, 0.2f));
            Block("South Wall", new Vector3(0f, 1.25f, -5.1f), new Vector3(10.4f, 2.5f, 0.2f));
            Block("East Wall", new Vector3(5.1f, 1.25f, 0f), new Vector3(0.2f, 2.5f, 10.4f));
            Block("West Wall", new Vector3(-5.1f, 1.25f, 0f), new Vector3(0.2f, 2.5f, 10.4f));
            var motel = new GameObject("Motel Room").AddComponent<Property>();
            motel.PropertyName = "Motel Room";
            Property.OwnedProperties.Clear();
            Property.OwnedProperties.Add(motel);

            var body = new GameObject("Player");
            Player.Local = body.AddComponent<Player>();
            PlayerMovement.Instance = body.AddComponent<PlayerMovement>();
            PlayerInventory.Instance = body.AddComponent<PlayerInventory>();
            var eyes = new GameObject("Main Camera");
            eyes.transform.SetParent(body.transform, false);
            eyes.transform.localPosition = new Vector3(0f, 1.6f, 0f);
            PlayerCamera.Instance = eyes.AddComponent<PlayerCamera>();
            PlayerCamera.Instance.Camera = Camera.main = eyes.AddComponent<Camera>();

            var phone = new GameObject("Phone");
            GameplayMenu.Instance = phone.AddComponent<GameplayMenu>();
            NotificationsManager.Instance = phone.AddComponent<NotificationsManager>();
            OpenApp = null;
            Shops.Clear();
            Shops["Dan's Hardware"] = new List<(ItemDefinition, float)>();
            Shops["Handy Hank's Hardware"] = new List<(ItemDefinition, float)>();

            Saveable.LoadAll(SaveFolder);
            PhoneApp.StartAll(phone.transform);
        }

        internal static void LoadMenu()
        {
            SceneManager.Load("Menu");
            Property.OwnedProperties.Clear();
            Shops.Clear();
            OpenApp = null;
        }

        private static void Block(string name, Vector3 center, Vector3 size)
        {
            var go = new GameObject(name);
            go.transform.localPosition = center;
            go.transform.localScale = size;
            go.AddComponent<BoxCollider>();
        }
    }
}
