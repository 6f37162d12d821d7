using System;
using System.Collections.Generic;
using MelonLoader;
using UnityEngine;
using static ZenroLix.Placement;

namespace ZenroLix;

/// <summary>
/// Looking at a placed item: gives the hint to show and acts on its keys. Returning false leaves the
/// plain pick-up hint.
/// </summary>
internal delegate bool UseHandler(Placed p, RaycastHit hit, out string hint);

/// <summary>
/// What a mod hands the kit: its prefix, its prices and the hooks on its placed items, keyed by item id.
/// </summary>
internal static class Kit
{
    /// <summary>
    /// Starts the names of the kit's own objects and materials, e.g. "sc_Templates".
    /// </summary>
    public static string Prefix = "";
    public static MelonLogger.Instance Log => Core.Log;
    public static Func<float> PriceMultiplier = () => 1f;
    /// <summary>
    /// Fires for every new placement, and for each one brought back from a save.
    /// </summary>
    public static event Action<Placed> Created;
    public static readonly Dictionary<string, UseHandler> Use = new();
    /// <summary>
    /// While true, the kit neither looks at, places nor picks up anything.
    /// </summary>
    public static Func<bool> Busy = () => false;
    /// <summary>
    /// With MelonLoader's debug mode on, gives one of each catalog item.
    /// </summary>
    public static KeyCode DevGiveKey = KeyCode.None;

    internal static void OnCreated(Placed p) => Created?.Invoke(p);
}

internal static class Core
{
    public static readonly KeyCode ViewKey = KeyCode.E;
    public static MelonLogger.Instance Log;
}
