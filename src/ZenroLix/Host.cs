using System;
using System.Linq;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.UI;
using MelonLoader;
using UnityEngine;
using FortifyApi = FybCommon.FortifyApi;

namespace ZenroLix;

// Runs the kit for a mod: notices entering and leaving a game, and each frame handles what the
// player looks at or holds.
internal static class Host
{
    /// <summary>
    /// How far away the player can use, place or pick up an item, in metres.
    /// </summary>
    private const float Reach = 3f;
    /// <summary>
    /// That mod sells cameras of its own, so ours stay out of the shops while it is installed.
    /// </summary>
    private const string ConflictMelon = "Fortify Your Base";

    private static string _name, _conflictNote, _hint;
    private static Action _onLoaded, _onReset;
    private static bool _inGame, _noted;
    /// <summary>
    /// How far R has turned the item in hand, and which item that was.
    /// </summary>
    private static float _turn;
    private static string _turnFor;

    /// <summary>
    /// Set by the mod once everything has registered; until then nothing runs or draws.
    /// </summary>
    public static bool Ok;

    public static void Init(MelonMod mod, string id, string name, string prefix, string conflictNote, Action onLoaded, Action onReset)
    {
        Core.Log = mod.LoggerInstance;
        Kit.Prefix = prefix;
        _name = name;
        _conflictNote = conflictNote;
        _onLoaded = onLoaded;
        _onReset = onReset;
        MelonPreferences.CreateCategory(id, name);
    }

    /// <summary>
    /// False unless the mod is running and a game is loaded.
    /// </summary>
    public static bool Update()
    {
        if (!Ok)
        {
            return false;
        }
        var inGame = FortifyApi.InGame;
        if (inGame != _inGame)
        {
            _inGame = inGame;
            if (inGame)
            {
                Enter();
            }
            else
            {
                _onReset?.Invoke();
                Placement.Forget();
            }
        }
        _hint = null;
        if (!inGame)
        {
            return false;
        }
        if (!Kit.Busy())
        {
            Look();
        }
        return true;
    }

    private static void Enter()
    {
        if (MelonBase.RegisteredMelons.Any(m => m.Info?.Name == ConflictMelon))
        {
            // Logged and shown once a run; placed items still come back below.
            if (!_noted)
            {
                _noted = true;
                Core.Log.Msg(_conflictNote);
                var icon = Models.FallbackIcon(Catalog.Items.Count > 0 ? Catalog.Items[0].IconColor : Color.white);
                icon.name = FortifyApi.NotifyIcon;
                Singleton<NotificationsManager>.Instance?.SendNotification(_name, _conflictNote, icon);
            }
        }
        else
        {
            Catalog.Stock();
        }
        Placement.Restore();
        _onLoaded?.Invoke();
    }

    private static void Look()
    {
        var eye = Camera.main;
        if (eye == null)
        {
            return;
        }
        if (MelonDebug.IsEnabled() && InputUtil.Down(Kit.DevGiveKey))
        {
            Catalog.GiveAll();
        }
        var seen = Physics.Raycast(eye.transform.position, eye.transform.forward, out var hit, Reach);
        var placed = seen ? Placement.Of(hit.collider) : null;
        if (placed != null)
        {
            if (!(Kit.Use.TryGetValue(placed.Spec.Id, out var use) && use(placed, hit, out _hint)))
            {
                _hint = "[Hold Right Click] Pick up";
            }
            if (PickupHold.Held(placed.Go))
            {
                Placement.PickUp(placed);
            }
            return;
        }
        PickupHold.Held(null);
        var spec = Catalog.InHand();
        if (spec != null)
        {
            Place(spec, seen, hit);
        }
    }

    private static void Place(ItemSpec spec, bool seen, RaycastHit hit)
    {
        if (_turnFor != spec.Id)
        {
            _turnFor = spec.Id;
            _turn = 0f;
        }
        if (spec.RotateStep > 0f && InputUtil.Down(KeyCode.R))
        {
            _turn = (_turn + spec.RotateStep) % 360f;
        }
        if (!seen)
        {
            return;
        }
        // A wall faces sideways: a normal steeper than about 45 degrees is a floor or a ceiling.
        if (spec.Kind == PlaceKind.Wall && Mathf.Abs(hit.normal.y) > 0.7f)
        {
            _hint = spec.Name + " only goes on a wall";
            return;
        }
        _hint = "[Click] Place " + spec.Name + (spec.RotateStep > 0f ? "    [R] Turn" : "");
        if (!InputUtil.MouseDown(0))
        {
            return;
        }
        // Faces out of the wall, turned about the wall's normal: a camera's tilted head then
        // points down at 0 degrees, sideways at 90 and up at 180.
        var rot = Quaternion.LookRotation(hit.normal, Vector3.up) * Quaternion.Euler(0f, 0f, _turn);
        Placement.Add(spec, hit.point, rot);
        Catalog.TakeFromHand();
    }

    /// <summary>
    /// The hint at the bottom of the screen, and the pick-up bar below it.
    /// </summary>
    public static void DrawHint()
    {
        if (!string.IsNullOrEmpty(_hint))
        {
            Ui.Text(new Rect(0f, Screen.height * 0.68f, Screen.width, 36f), _hint, 18, Color.white, TextAnchor.MiddleCenter, true, true);
        }
        PickupHold.Draw();
    }
}
