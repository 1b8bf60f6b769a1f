// Stand-in for UniRx.Diagnostics: src imports the namespace but calls none of its members.
namespace UniRx.Diagnostics
{
    public static class ObservableDebugExtensions
    {
    }
}
