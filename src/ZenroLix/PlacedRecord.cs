/*
 * Holds one placed item's data: id, position and rotation as float arrays, channel, text, extra
 * values, and an active flag that starts true.
 */
using System.Text.Json;
using S1API.Saveables;
using UnityEngine;

namespace ZenroLix;

internal sealed class PlacedRecord
{
    public string Id { get; set; }
    public float[] Pos { get; set; }
    public float[] Rot { get; set; }
    public int Channel { get; set; }
    public bool Active { get; set; } = true;
    public string Text { get; set; }
    public float[] Extra { get; set; }
}
