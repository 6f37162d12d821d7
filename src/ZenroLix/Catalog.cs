using System;
using System.Collections.Generic;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.PlayerScripts;
using S1API.Items;
using S1API.Items.Storable;
using S1API.Shops;
using UnityEngine;

namespace ZenroLix;

internal enum PlaceKind
{
    Wall,
}

internal sealed class ItemSpec
{
    public string Id { get; set; }
    public string Name { get; set; }
    public PlaceKind Kind { get; set; }
    public float Price { get; set; }
    /// <summary>
    /// Degrees that R turns the item by while placing it; 0 means it doesn't turn.
    /// </summary>
    public float RotateStep { get; set; }
    public Color IconColor { get; set; }
    /// <summary>
    /// Builds the template that every placed copy is made from, once.
    /// </summary>
    public Func<GameObject> BuildModel { get; set; }
    public string Description { get; set; }
}

// The items a mod sells, and the player's hand and inventory as far as those items go.
internal static class Catalog
{
    private static readonly string[] Shops = { "Dan's Hardware", "Handy Hank's Hardware" };
    public static readonly List<ItemSpec> Items = new();

    public static void Add(ItemSpec spec) => Items.Add(spec);

    public static ItemSpec Find(string id) => Items.Find(s => s.Id == id);

    /// <summary>
    /// Makes each item and lists it in both hardware shops. The multiplier is read here, so a
    /// changed preference shows from the next game on: 0.5 sells a 150 camera for 75.
    /// </summary>
    internal static void Stock()
    {
        var multiplier = Kit.PriceMultiplier();
        foreach (var spec in Items)
        {
            var price = spec.Price * multiplier;
            var item = ItemCreator.CreateBuilder()
                .WithBasicInfo(spec.Id, spec.Name, spec.Description, ItemCategory.Furniture)
                .WithIcon(Models.FallbackIcon(spec.IconColor))
                .WithPricing(price, 0.5f)
                .Build();
            ShopManager.AddToShops(item, price, Shops);
        }
    }

    /// <summary>
    /// The catalog item in the player's hand, or null.
    /// </summary>
    internal static ItemSpec InHand()
    {
        var id = PlayerSingleton<PlayerInventory>.Instance?.equippedSlot?.ItemInstance?.ID;
        return id == null ? null : Find(id);
    }

    internal static void TakeFromHand() => PlayerSingleton<PlayerInventory>.Instance?.equippedSlot?.ChangeQuantity(-1);

    internal static void Give(ItemSpec spec) => PlayerSingleton<PlayerInventory>.Instance?.AddItemToInventory(new ItemInstance(spec.Id, 1));

    internal static void GiveAll()
    {
        foreach (var spec in Items)
        {
            Give(spec);
        }
        Kit.Log?.Msg("Gave one of each item.");
    }
}
