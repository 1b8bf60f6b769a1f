/*
 * Generic one-way conversion contract that turns a TSource into a TTarget.
 */
namespace MelvoRio.CantWaitToLearn.Utils
{
    public interface IConverter<TSource, TTarget>
    {
        TTarget Convert(TSource t);
    }
}
