// Stand-in for the Cdm.* namespaces that src imports but whose types it never uses (no src file declares them).
namespace Cdm.Scripts.Gameplay.Building
{
    internal static class NamespaceMarker
    {
    }
}

namespace Cdm.PointCounterAnimation
{
    internal static class NamespaceMarker
    {
    }
}

namespace Cdm.Config.Utils
{
    internal static class NamespaceMarker
    {
    }
}
