// Stand-in for UniTask's async LINQ namespace (Cysharp.Threading.Tasks.Linq): src imports it but calls none of its operators.
namespace Cysharp.Threading.Tasks.Linq
{
    public static class UniTaskAsyncEnumerable
    {
    }
}
