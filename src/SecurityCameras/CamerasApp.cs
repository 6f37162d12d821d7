/*
 * Builds a phone screen that shows the placed camera feeds as a paged 3x2 grid of live thumbnails,
 * with three layout buttons at the top and previous/next paging at the bottom. OnCreatedUI builds
 * the controls once, and Fill writes the current feed list, layout highlight and page state into
 * them. Tick, driven from Feeds.Update, calls Fill at most every half second through the static
 * _instance. The page index is static and checked against the feed count on every Fill. Tapping a
 * tile passes the feed's absolute index to Feeds.WatchFromPhone. If building throws, a message
 * panel replaces the grid.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using S1API.PhoneApp;
using S1API.UI;
using S1API.Utils;
using ZenroLix;

namespace SecurityCameras
{
    /// <summary>
    /// A phone app that lists every placed camera as a live thumbnail; tap one to watch its feed.
    /// There can be more cameras than this screen has room for, so it pages: previous/next at the
    /// bottom step six slots along.
    /// </summary>
    public sealed class CamerasApp : PhoneApp
    {
        /// <summary>
        /// Must match the six tiles built in Build; FirstShown, ShownCount, tile taps and Fill all
        /// turn a page into an index by multiplying by it.
        /// </summary>
        private const int PerPage = 6;

        private static Sprite _icon;
        private static CamerasApp _instance;
        /// <summary>
        /// Unscaled time at which Tick may next refresh, so refreshes keep running when game time
        /// is paused or scaled.
        /// </summary>
        private static float _nextFill;

        private static GameObject _root;
        /// <summary>
        /// Any exception here, such as touching a destroyed panel, reads as not showing.
        /// </summary>
        internal static bool Showing { get { try { return _root != null && _root.activeInHierarchy && !Cameras.ViewerOpen; } catch { return false; } } }

        /// <summary>
        /// Can run past the last page (Next has no upper bound) until Fill clamps it. Example: on
        /// page 2 of 13 feeds, dropping to 5 feeds gives one page, so Fill resets it to 0.
        /// </summary>
        private static int _page;

        internal static int FirstShown { get { return _page * PerPage; } }
        /// <summary>
        /// Example: 8 feeds on page 1 gives 8 - 6 = 2; on page 0 it gives 8, clamped to 6.
        /// </summary>
        internal static int ShownCount { get { return Mathf.Clamp(Feeds.All.Count - _page * PerPage, 0, PerPage); } }
        private readonly List<GameObject> _tiles = new List<GameObject>();
        private readonly List<RawImage> _pics = new List<RawImage>();
        private readonly List<Text> _labels = new List<Text>();
        private readonly List<Button> _layoutButtons = new List<Button>();
        private readonly List<Text> _layoutLabels = new List<Text>();
        private Text _head;
        private Text _pageText;
        private GameObject _prev, _next;

        protected override string AppName { get { return "SecurityCameras_Cameras"; } }
        protected override string AppTitle { get { return "Cameras"; } }
        protected override string IconLabel { get { return "Cameras"; } }
        protected override string IconFileName { get { return "SecurityCameras_Cameras.png"; } }
        /// <summary>
        /// Drawn on first request and cached statically, so every instance shares one sprite.
        /// </summary>
        protected override Sprite IconSprite { get { return _icon ?? (_icon = MakeIcon()); } }

        /// <summary>
        /// Lets the static Tick reach this instance's tiles and labels.
        /// </summary>
        protected override void OnCreated() { base.OnCreated(); _instance = this; }

        protected override void OnCreatedUI(GameObject container)
        {
            try { Build(container); }
            catch (Exception e)
            {
                try { Kit.Log?.Warning("Cameras app: couldn't build its screen (" + e.Message + ")."); } catch { }
                // If the grid fails to build, show *something* explaining rather than a dead icon.
                try
                {
                    // Clears whatever the failed Build left so the message panel isn't drawn over
                    // half a grid.
                    for (int i = container.transform.childCount - 1; i >= 0; i--) UnityEngine.Object.Destroy(container.transform.GetChild(i).gameObject);
                    var panel = UIFactory.Panel("CamPanel", container.transform, new Color(0.06f, 0.07f, 0.08f), null, null, true);
                    _head = UIFactory.Text("Head", "Security Cameras isn't running.\n\nIt needs S1API (Bars fork) 3.2.3 or newer. Check MelonLoader/Latest.log for what went wrong.",
                        panel.transform, 16, TextAnchor.UpperCenter, FontStyle.Normal);
                    _head.horizontalOverflow = HorizontalWrapMode.Wrap;
                    Place(_head.rectTransform, -30, 300);
                }
                catch { }
            }
        }

        /// <summary>
        /// Returns the object's RectTransform, adding one if none is found.
        /// </summary>
        private static RectTransform Rt(GameObject go) { return go.GetComponent<RectTransform>() ?? go.AddComponent<RectTransform>(); }

        /// <summary>
        /// Example: the title's (0.03, 0.01, 0.97, 0.07) becomes anchorMin (0.03, 0.93) and
        /// anchorMax (0.97, 0.99), a strip along the top; zero offsets make the rect exactly the
        /// anchor box.
        /// </summary>
        private static void Frac(RectTransform rt, float x0, float y0, float x1, float y1)
        {
            // Fractions run top-left down, to match how the screen is laid out; Unity's Y is bottom-up.
            rt.anchorMin = new Vector2(x0, 1 - y1);
            rt.anchorMax = new Vector2(x1, 1 - y0);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.offsetMin = rt.offsetMax = Vector2.zero;
        }

        private void Build(GameObject container)
        {
            // Clearing first keeps the list indices lined up with the new controls if Build runs
            // again.
            _tiles.Clear(); _pics.Clear(); _labels.Clear();
            _layoutButtons.Clear(); _layoutLabels.Clear();
            var panel = _root = UIFactory.Panel("CamPanel", container.transform, new Color(0.05f, 0.06f, 0.07f), null, null, true);

            var title = UIFactory.Text("Title", "CAMERAS", panel.transform, 24, TextAnchor.MiddleCenter, FontStyle.Bold);
            Frac(title.rectTransform, 0.03f, 0.01f, 0.97f, 0.07f);

            _head = UIFactory.Text("Head", "", panel.transform, 13, TextAnchor.MiddleCenter, FontStyle.Normal);
            _head.color = new Color(0.55f, 0.85f, 1f);
            _head.horizontalOverflow = HorizontalWrapMode.Wrap;
            Frac(_head.rectTransform, 0.03f, 0.07f, 0.97f, 0.12f);

            // How many feeds on at once.
            var opts = new[] { "1 Screen", "Split", "4 Screens" };
            // Values written to Cameras.Layout; Fill uses the same array to pick the highlight, so
            // order must match opts.
            var lays = new[] { 1, 2, 4 };
            for (int i = 0; i < 3; i++)
            {
                // Copied per iteration so each button's listener keeps its own layout value.
                int v = lays[i];
                var (lgo, lb, llab) = UIFactory.ButtonWithLabel("Lay" + i, opts[i], panel.transform,
                    new Color(0.15f, 0.17f, 0.2f), 100, 34);
                // Three buttons 0.29 wide every 0.31: 0.04–0.33, 0.35–0.64, 0.66–0.95.
                Frac(Rt(lgo), 0.04f + i * 0.31f, 0.13f, 0.04f + i * 0.31f + 0.29f, 0.185f);
                llab.alignment = TextAnchor.MiddleCenter;
                llab.fontSize = 14;
                EventHelper.AddListener(() => { Cameras.Layout = v; Fill(); }, lb.onClick);
                _layoutButtons.Add(lb);
                _layoutLabels.Add(llab);
            }

            // A 3x2 grid of tiles, each a live thumbnail and its name.
            for (int i = 0; i < PerPage; i++)
            {
                int col = i % 3, row = i / 3;
                // Column step 0.325 for a 0.31 width, row step 0.355 for a 0.335 height; the
                // second row ends at 0.895, above the paging bar at 0.92.
                float x0 = 0.025f + col * 0.325f, y0 = 0.205f + row * 0.355f;
                // The slot is captured but _page is read at tap time, so a tap opens whatever sits
                // in that slot now; slot 4 on page 2 is feed 16.
                int slot = i;
                var (go, b, lab) = UIFactory.ButtonWithLabel("Tile" + i, "", panel.transform, new Color(0.1f, 0.11f, 0.13f), 100, 100);
                Frac(Rt(go), x0, y0, x0 + 0.31f, y0 + 0.335f);

                // The RawImage sits behind the label, filling the tile.
                var picHost = new GameObject("Pic");
                picHost.transform.SetParent(go.transform, false);
                var pic = picHost.AddComponent<RawImage>();
                // Lets taps fall through to the tile's button.
                pic.raycastTarget = false;
                Frac(pic.rectTransform, 0.03f, 0.04f, 0.97f, 0.80f);

                lab.alignment = TextAnchor.MiddleLeft;
                lab.fontSize = 11;
                lab.horizontalOverflow = HorizontalWrapMode.Overflow;
                Frac(lab.rectTransform, 0.04f, 0.80f, 0.98f, 0.99f);
                // Moves the label after the picture so it draws on top.
                lab.transform.SetAsLastSibling();

                EventHelper.AddListener(() => Feeds.WatchFromPhone(_page * PerPage + slot), b.onClick);
                _tiles.Add(go); _pics.Add(pic); _labels.Add(lab);
            }

            // Paging. Hidden while there is only one page.
            var (prevGo, prevB, _) = UIFactory.ButtonWithLabel("Prev", "< Prev", panel.transform, new Color(0.15f, 0.17f, 0.2f), 90, 32);
            Frac(Rt(prevGo), 0.03f, 0.92f, 0.25f, 0.98f);
            EventHelper.AddListener(() => { _page = Mathf.Max(0, _page - 1); Fill(); }, prevB.onClick);
            var (nextGo, nextB, _) = UIFactory.ButtonWithLabel("Next", "Next >", panel.transform, new Color(0.15f, 0.17f, 0.2f), 90, 32);
            Frac(Rt(nextGo), 0.75f, 0.92f, 0.97f, 0.98f);
            EventHelper.AddListener(() => { _page++; Fill(); }, nextB.onClick);
            _prev = prevGo; _next = nextGo;

            _pageText = UIFactory.Text("Page", "", panel.transform, 13, TextAnchor.MiddleCenter, FontStyle.Normal);
            Frac(_pageText.rectTransform, 0.30f, 0.92f, 0.70f, 0.975f);

            // Fills the new controls straight away instead of waiting for Tick.
            Fill();
        }

        /// <summary>
        /// Pixel layout from the top edge; the -20 width leaves 10 px either side.
        /// </summary>
        private static void Place(RectTransform rt, float y, float h)
        {
            rt.anchorMin = new Vector2(0, 1); rt.anchorMax = new Vector2(1, 1);
            rt.pivot = new Vector2(0.5f, 1f);
            rt.sizeDelta = new Vector2(-20, h);
            rt.anchoredPosition = new Vector2(0, y);
        }

        /// <summary>Called every frame: keeps the thumbnails moving and the list of cameras current.</summary>
        public static void Tick()
        {
            if (_instance == null) return;
            if (Time.unscaledTime < _nextFill) return;
            _nextFill = Time.unscaledTime + 0.5f;
            // Exceptions are swallowed so a failing refresh doesn't break the caller's update.
            try { _instance.Fill(); } catch { }
        }

        private void Fill()
        {
            // The fallback screen sets _head too. _pageText is built last, so a failed build leaves it
            // null or destroyed, and the fallback text stays.
            if (_head == null || _pageText == null) return;
            // Reading All refreshes the feed list first, so counts here are current.
            var feeds = Feeds.All;
            // Ceiling division, never below one page: 0 feeds give 1, 6 give 1, 7 give 2.
            int pages = Mathf.Max(1, (feeds.Count + PerPage - 1) / PerPage);
            _page = Mathf.Clamp(_page, 0, pages - 1);

            _head.text = feeds.Count == 0
                ? "No cameras yet. Buy them at Dan's Hardware or Handy Hank's Hardware and mount them on any wall."
                : $"{feeds.Count} camera{(feeds.Count == 1 ? "" : "s")}, live from anywhere. Tap one to watch.";

            int layout = Cameras.Layout;
            var lays = new[] { 1, 2, 4 };
            for (int i = 0; i < _layoutButtons.Count; i++)
            {
                bool on = lays[i] == layout;
                var img = _layoutButtons[i].GetComponent<Image>();
                // The selected layout turns amber with black text; the others stay dark with
                // white.
                if (img != null) img.color = on ? new Color(0.95f, 0.70f, 0.15f) : new Color(0.15f, 0.17f, 0.2f);
                _layoutLabels[i].color = on ? Color.black : Color.white;
            }

            for (int i = 0; i < _tiles.Count; i++)
            {
                int n = _page * PerPage + i;
                bool has = n < feeds.Count;
                // Tiles past the last feed are hidden; SetActive is only called when the state
                // changes.
                if (_tiles[i].activeSelf != has) _tiles[i].SetActive(has);
                if (!has) continue;
                // The number is the absolute, 1-based index, so it stays the same across pages.
                _labels[i].text = $" CAM {n + 1}  {feeds[n].Label}";
                var tex = Cameras.Thumb(n);
                // Assigns only when the texture differs.
                if (_pics[i].texture != tex) _pics[i].texture = tex;
            }

            // With a single page the label is blank, and both buttons hide below.
            _pageText.text = pages <= 1 ? "" : $"Page {_page + 1} / {pages}";
            _prev.SetActive(_page > 0);
            _next.SetActive(_page < pages - 1);
        }

        /// <summary>
        /// A security camera on a stand with a red recording light, drawn in code rather than
        /// shipped as art.
        /// </summary>
        private static Sprite MakeIcon()
        {
            // Pixels are stored row-major; later tests overwrite earlier ones, so the bezel, light
            // and stand are drawn over the body.
            const int S = 128;
            var cols = new Color32[S * S];
            var bg = new Color(0.12f, 0.22f, 0.36f);
            var lens = new Color(0.92f, 0.92f, 0.90f);
            var bezel = new Color(0.08f, 0.08f, 0.10f);
            var red = new Color(1f, 0.2f, 0.2f);
            for (int y = 0; y < S; y++)
            {
                for (int x = 0; x < S; x++)
                {
                    var c = bg;
                    // The body: a tilted block, lens at one end.
                    float dx = x - S * 0.5f, dy = y - 66f;
                    // Rotates the offset from (64, 66) by about 16 degrees (0.96 and 0.28 as
                    // cosine and sine) so the box is tilted.
                    float along = dx * 0.96f + dy * 0.28f, across = -dx * 0.28f + dy * 0.96f;
                    if (Mathf.Abs(along) < 38 && Mathf.Abs(across) < 17) c = lens;
                    // A dark band about 7 px either side of along = 38, the body's far end.
                    if (Mathf.Abs(along - 38) < 7 && Mathf.Abs(across) < 12) c = bezel;
                    // Recording light.
                    if (((x - 46) * (x - 46) + (y - 80) * (y - 80)) < 20) c = red;
                    // A stand under it.
                    if (x > 22 && x < 30 && y > 30 && y < 64) c = lens;
                    if (x > 12 && x < 40 && y > 24 && y < 32) c = lens;
                    cols[y * S + x] = c;
                }
            }
            var tex = new Texture2D(S, S, TextureFormat.RGBA32, false);
            // Wraps the managed array in an IL2CPP array so SetPixels32 can take it.
            tex.SetPixels32(new Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppStructArray<Color32>(cols));
            tex.Apply();
            // Keeps the texture, and below the sprite, from being freed by unused-asset unloading.
            tex.hideFlags = HideFlags.DontUnloadUnusedAsset;
            var s = Sprite.Create(tex, new Rect(0, 0, S, S), new Vector2(0.5f, 0.5f));
            s.hideFlags = HideFlags.DontUnloadUnusedAsset;
            return s;
        }
    }
}
