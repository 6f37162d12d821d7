// Stand-in for the game's own classes that the mod uses (Il2CppScheduleOne...): the singletons, the
// local player with its camera, movement and inventory, equippables and weapons, GameInput, owned
// properties, the phone's gameplay menu and notifications. The stand-in world creates them in Main.
using System.Collections.Generic;
using System.Linq;
using Il2CppScheduleOne.Equipping;
using Il2CppScheduleOne.ItemFramework;
using UnityEngine;

namespace Il2CppScheduleOne.DevUtilities
{
    public class PlayerSingleton<T> : MonoBehaviour where T : PlayerSingleton<T>
    {
        private static T _instance;
        public static T Instance { get => (Object)_instance == null ? null : _instance; internal set => _instance = value; }
    }

    public class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        private static T _instance;
        public static T Instance { get => (Object)_instance == null ? null : _instance; internal set => _instance = value; }
    }
}

namespace Il2CppScheduleOne
{
    public static class GameInput
    {
        /// <summary>
        /// Only the two clicks exist here, where the game's ButtonCode has many more buttons.
        /// </summary>
        public enum ButtonCode { PrimaryClick, SecondaryClick }
        public static bool GetButtonDown(ButtonCode button) => Input.GetMouseButtonDown(button == ButtonCode.PrimaryClick ? 0 : 1);
    }
}

namespace Il2CppScheduleOne.ItemFramework
{
    public class ItemInstance
    {
        public ItemInstance(string id, int quantity) { ID = id; Quantity = quantity; }
        public string ID { get; }
        public int Quantity { get; internal set; }
    }

    public class ItemSlot
    {
        public ItemInstance ItemInstance { get; internal set; }
        public void ChangeQuantity(int change)
        {
            if (ItemInstance == null) return;
            ItemInstance.Quantity += change;
            if (ItemInstance.Quantity <= 0) ItemInstance = null;
        }
    }
}

namespace Il2CppScheduleOne.Equipping
{
    public class Equippable : MonoBehaviour { }
    public class Equippable_RangedWeapon : Equippable { }
    public class Equippable_MeleeWeapon : Equippable { }
}

namespace Il2CppScheduleOne.PlayerScripts
{
    public class Player : MonoBehaviour
    {
        private static Player _local;
        public static Player Local { get => _local == null ? null : _local; internal set => _local = value; }
        public bool IsArrested { get; set; }
        public bool IsSleeping { get; set; }
    }

    public class PlayerCamera : DevUtilities.PlayerSingleton<PlayerCamera>
    {
        internal readonly HashSet<string> ActiveUIElements = new HashSet<string>();
        internal bool CanLook = true;
        public Camera Camera { get; internal set; }
        public void AddActiveUIElement(string name) => ActiveUIElements.Add(name);
        public void RemoveActiveUIElement(string name) => ActiveUIElements.Remove(name);
        public void SetCanLook(bool canLook) => CanLook = canLook;
    }

    public class PlayerMovement : DevUtilities.PlayerSingleton<PlayerMovement>
    {
        public bool CanMove { get; set; } = true;
    }

    // Eight hotbar slots; one of them may be in hand.
    public class PlayerInventory : DevUtilities.PlayerSingleton<PlayerInventory>
    {
        internal readonly List<ItemSlot> Slots = Enumerable.Range(0, 8).Select(_ => new ItemSlot()).ToList();
        public ItemSlot equippedSlot { get; internal set; }
        public Equippable Equippable { get; set; }

        // Stacks on a slot of the same item, else takes the first empty slot.
        public void AddItemToInventory(ItemInstance item)
        {
            var slot = Slots.FirstOrDefault(s => s.ItemInstance?.ID == item.ID) ?? Slots.FirstOrDefault(s => s.ItemInstance == null);
            if (slot == null) { Hosts.World.Print("[inventory] full: " + item.ID + " dropped"); return; }
            if (slot.ItemInstance == null) slot.ItemInstance = new ItemInstance(item.ID, 0);
            slot.ChangeQuantity(item.Quantity);
        }
    }
}

namespace Il2CppScheduleOne.Property
{
    public class Property : MonoBehaviour
    {
        public static List<Property> OwnedProperties { get; } = new List<Property>();
        public string PropertyName { get; internal set; }
    }
}

namespace Il2CppScheduleOne.UI
{
    // The phone.
    public class GameplayMenu : DevUtilities.Singleton<GameplayMenu>
    {
        internal void Open(S1API.PhoneApp.PhoneApp app)
        {
            Close();
            Hosts.World.OpenApp = app;
            app.Container.SetActive(true);
        }

        public void Close()
        {
            Hosts.World.OpenApp?.Container.SetActive(false);
            Hosts.World.OpenApp = null;
        }
    }

    public class NotificationsManager : DevUtilities.Singleton<NotificationsManager>
    {
        /// <summary>
        /// Prints the notification instead of showing it on screen, and duration and playSound are
        /// ignored.
        /// </summary>
        public void SendNotification(string title, string subtitle, Sprite icon, float duration = 5f, bool playSound = true)
            => Hosts.World.Print($"[notification] {title}: {subtitle}" + (icon != null ? $" (icon {icon.name})" : ""));
    }
}
