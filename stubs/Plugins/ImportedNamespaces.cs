// Stand-in for plug-in namespaces the game only imports (HOTween, BG Curve): one marker type each so the namespaces exist.
namespace Holoville.HOTween
{
    internal static class NamespaceMarker { }
}

namespace BansheeGz.BGSpline.Curve
{
    internal static class NamespaceMarker { }
}
