// Stand-in for BeardsGridLayoutGroup (Beardy): a grid layout group, laid out like the engine's grid.
namespace Beardy
{
    public class GridLayoutGroup : UnityEngine.UI.GridLayoutGroup
    {
    }
}

namespace Beardy.BeardsGridLayoutGroup.Runtime
{
    // The package's runtime namespace, imported by src; nothing in it is called.
    public static class RuntimeNamespace
    {
    }
}

namespace Beardy.BeardsGridLayoutGroup.Runtime.Scripts
{
    // The package's scripts namespace, imported by src; nothing in it is called.
    public static class ScriptsNamespace
    {
    }
}
