/*
 * Plain holder for a course's id, name and description, all set together by the constructor.
 */
namespace MelvoRio.CantWaitToLearn.Classroom
{
    public class CourseData
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        public CourseData(string id, string name, string description)
        {
            Id = id;
            Name = name;
            Description = description;
        }
    }
}
