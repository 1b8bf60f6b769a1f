/*
 * Lets a programme provider be reset asynchronously.
 */
using Cysharp.Threading.Tasks;

namespace MelvoRio.CantWaitToLearn.Programme.Provider
{
    public interface IProgrammeResettableProvider
    {
        UniTask Reset();
    }
}
