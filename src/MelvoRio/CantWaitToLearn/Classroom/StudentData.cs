/*
 * Plain holder for a student's id, name and email address; the constructor's mail argument is
 * stored as EmailAddress.
 */
namespace MelvoRio.CantWaitToLearn.Classroom
{
    public class StudentData
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string EmailAddress { get; set; }

        public StudentData(string id, string name, string mail)
        {
            Id = id;
            Name = name;
            EmailAddress = mail;
        }
    }
}
