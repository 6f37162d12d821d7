/*
 * Tracks a timed right-button hold on one target across frames and draws its progress bar. Held
 * must be called every frame with the current target; it keeps the start time, target id and last
 * call frame in static fields. Draw reads Progress and shows the bar only while Held was called
 * within the last two frames.
 */
using ElleFen;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Equipping;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;
using FortifyApi = FybCommon.FortifyApi;

namespace ZenroLix;

// Holding the right mouse button on a target fills a short bar and reports a pickup when it
// completes; ignored while a weapon is equipped.
internal static class PickupHold
{
    private const float Seconds = 0.6f;

    private static float _start = -1f;
    private static int _target;
    private static int _lastFrame = -10;

    public static float Progress { get; private set; }
    public static bool Showing => Progress > 0f && Time.frameCount - _lastFrame <= 2;

    public static bool Held(GameObject target)
    {
        var id = target != null ? target.GetInstanceID() : 0;
        var frame = Time.frameCount;
        // More than two frames since the previous call counts as a gap.
        var stale = frame - _lastFrame > 2;
        _lastFrame = frame;
        if (id == 0 || !MouseHeld() || HoldingWeapon())
        {
            _start = -1f;
            Progress = 0f;
            _target = id;
            return false;
        }
        // A new target or a gap in calls needs a fresh press.
        if (_start < 0f || id != _target || stale)
        {
            _target = id;
            Progress = 0f;
            // A hold can only start on the frame the button goes down, so a button already held
            // when the target changes does not count.
            if (!Keys.MouseDown(1))
            {
                _start = -1f;
                return false;
            }
            // Unscaled time keeps the hold length fixed when the time scale changes; e.g. 0.3 s in
            // gives Progress 0.5.
            _start = Time.unscaledTime;
        }
        Progress = Mathf.Clamp01((Time.unscaledTime - _start) / Seconds);
        if (Progress < 1f)
        {
            return false;
        }
        // Resetting after success means the next pickup needs a new press.
        _start = -1f;
        Progress = 0f;
        return true;
    }

    private static bool MouseHeld()
    {
        try
        {
            // If the legacy Input call throws, this falls back to the Input System mouse, and
            // reports not held if that fails too.
            return Input.GetMouseButton(1);
        }
        catch
        {
            try
            {
                return UnityEngine.InputSystem.Mouse.current?.rightButton.isPressed == true;
            }
            catch
            {
                return false;
            }
        }
    }

    private static bool HoldingWeapon()
    {
        try
        {
            var eq = PlayerSingleton<PlayerInventory>.Instance?.Equippable;
            return eq != null && (eq.TryCast<Equippable_RangedWeapon>() != null || eq.TryCast<Equippable_MeleeWeapon>() != null);
        }
        catch
        {
            return false;
        }
    }

    public static void Draw()
    {
        if (!Showing)
        {
            return;
        }
        const float w = 220f;
        var x = Screen.width * 0.5f - w * 0.5f;
        // The bar sits 40 pixels below 68% of screen height; on a 1080-pixel screen y is 774.4.
        var y = Screen.height * 0.68f + 40f;
        FortifyApi.UiFill(new Rect(x, y, w, 8f), new Color(0f, 0f, 0f, 0.6f));
        FortifyApi.UiFill(new Rect(x, y, w * Progress, 8f), new Color(1f, 1f, 1f, 0.9f));
    }
}
