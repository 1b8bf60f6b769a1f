/*
 * Numbers the four caregiver panels with explicit values from 0 to 3.
 */
namespace MelvoRio.CantWaitToLearn.Caregiver
{
    public enum PanelName
    {
        Settings = 0,
        Accounts = 1,
        Curriculum = 2,
        Students = 3
    }
}
