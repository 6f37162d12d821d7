using ZenroLix;

namespace ElleFen;

// Mouse input as the author's other kit names it; forwards to the kit.
internal static class Keys
{
    public static bool MouseDown(int button) => InputUtil.MouseDown(button);
}
