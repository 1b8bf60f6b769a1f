using Cysharp.Threading.Tasks;
using TinCan;
using TinCan.LRSResponses;
using UniRx;

namespace MelvoRio.CantWaitToLearn.ExperienceApi.Util
{
  public static class RemoteLrsExtensions
  {
    /// <summary>
    /// The returned response is read on the main thread, after the blocking save has run on the
    /// thread pool.
    /// </summary>
    public static async UniTask<StatementLRSResponse> SaveStatementAsync(this RemoteLRS remoteLrs, Statement statement)
    {
      // this moves the thread to the thread pool for effifiency. Because below SaveStatement is a synchronous function.
      await UniTask.SwitchToThreadPool();
      var response = remoteLrs.SaveStatement(statement);
      // this moves it back to the main thread so that it can continue execution on the main thread.
      await UniTask.SwitchToMainThread();
      return response;
    }
  }
}
