/*
 * Pairs a programme with the grade a new account starts it at.
 */
namespace MelvoRio.CantWaitToLearn.User.Controllers
{
    public class ProgrammeEnrollment
    {
        public MelvoRio.CantWaitToLearn.Programme.Model.Programme Programme    { get; set; } = null;
        public int                StartingGrade { get; set; }
    }
}
