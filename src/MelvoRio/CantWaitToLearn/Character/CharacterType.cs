/*
 * Lists three character kinds, numbered implicitly from 0 in order.
 */
namespace MelvoRio.CantWaitToLearn.Character
{
    public enum CharacterType
    {
        Zombie,
        Narrator,
        Boss
    }
}
