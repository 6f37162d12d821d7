using System.Collections.Generic;
using S1API.Internal.Abstraction;
using S1API.Saveables;
using UnityEngine;

namespace ZenroLix;

// The items placed in the current game, each backed by a PlacedRecord in the save.
internal static class Placement
{
    internal sealed class Placed
    {
        public ItemSpec Spec;
        public GameObject Go;
        /// <summary>
        /// Set by the mod for items that carry a camera.
        /// </summary>
        public Camera Feed;
        public string Label;
        /// <summary>
        /// Whatever the mod keeps per item, e.g. a screen's material.
        /// </summary>
        public object State;
        public int Channel;
        internal PlacedRecord Record;
    }

    public static readonly List<Placed> All = new();
    /// <summary>
    /// Changes with every placement added or removed, so callers can tell when to rebuild.
    /// </summary>
    public static int Version { get; private set; }

    /// <summary>
    /// One hidden template per item id, built once with its BuildModel and copied for each placement.
    /// </summary>
    private static readonly Dictionary<string, GameObject> Templates = new();

    /// <summary>
    /// The placement that owns this collider, or null.
    /// </summary>
    internal static Placed Of(Collider c)
    {
        for (var t = c != null ? c.transform : null; t != null; t = t.parent)
        {
            foreach (var p in All)
            {
                if (p.Go != null && p.Go.transform == t)
                {
                    return p;
                }
            }
        }
        return null;
    }

    internal static void Add(ItemSpec spec, Vector3 pos, Quaternion rot)
    {
        var rec = new PlacedRecord { Id = spec.Id, Pos = new[] { pos.x, pos.y, pos.z }, Rot = new[] { rot.x, rot.y, rot.z, rot.w } };
        PlacementSave.Current.Records.Add(rec);
        Spawn(spec, rec);
    }

    private static void Spawn(ItemSpec spec, PlacedRecord rec)
    {
        if (!Templates.TryGetValue(spec.Id, out var template) || template == null)
        {
            Templates[spec.Id] = template = spec.BuildModel();
        }
        var go = Object.Instantiate(template);
        go.transform.SetPositionAndRotation(new Vector3(rec.Pos[0], rec.Pos[1], rec.Pos[2]), new Quaternion(rec.Rot[0], rec.Rot[1], rec.Rot[2], rec.Rot[3]));
        var p = new Placed { Spec = spec, Go = go, Channel = rec.Channel, Record = rec };
        All.Add(p);
        Version++;
        Kit.OnCreated(p);
    }

    /// <summary>
    /// Takes the item off the wall and out of the save, and puts it back in the inventory.
    /// </summary>
    internal static void PickUp(Placed p)
    {
        Object.Destroy(p.Go);
        All.Remove(p);
        PlacementSave.Current.Records.Remove(p.Record);
        Version++;
        Catalog.Give(p.Spec);
    }

    /// <summary>
    /// Stores what the mod changed on a placement (its channel) in its record.
    /// </summary>
    public static void UpdateRecord(Placed p)
    {
        if (p.Record != null)
        {
            p.Record.Channel = p.Channel;
        }
    }

    /// <summary>
    /// Brings back the placements of the game just loaded. Records of items no longer in the
    /// catalog stay in the save untouched.
    /// </summary>
    internal static void Restore()
    {
        foreach (var rec in PlacementSave.Current.Records.ToArray())
        {
            var spec = Catalog.Find(rec.Id);
            if (spec != null)
            {
                Spawn(spec, rec);
            }
        }
    }

    /// <summary>
    /// The scene is gone, and the objects with it.
    /// </summary>
    internal static void Forget()
    {
        All.Clear();
        Version++;
    }
}

/// <summary>
/// The placements of the current game. S1API makes one for each game loaded and fills it from the save.
/// </summary>
internal sealed class PlacementSave : Saveable
{
    internal static PlacementSave Current;

    [SaveableField("placed")]
    public List<PlacedRecord> Records = new();

    public PlacementSave()
    {
        Current = this;
    }
}
