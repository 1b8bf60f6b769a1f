/*
 * Declares async loading of Unity objects by path, with an existence check and a reset.
 */
using Cysharp.Threading.Tasks;

namespace MelvoRio.CantWaitToLearn.Content
{
    public interface IMediaContentLoader<T> where T : UnityEngine.Object
    {
        UniTask<T> LoadContent(string path);
        UniTask<bool> HasContent(string path);
        UniTask Reset();
    }
}
