// Stand-in for Google.Apis.Classroom.v1.Data: the Classroom API v1 resources, with the JSON names of the REST API.
using System.Collections.Generic;
using Google.Apis.Requests;
using Newtonsoft.Json;

namespace Google.Apis.Classroom.v1.Data
{
    public class Name : IDirectResponseSchema
    {
        [JsonProperty("givenName")] public virtual string GivenName { get; set; }
        [JsonProperty("familyName")] public virtual string FamilyName { get; set; }
        [JsonProperty("fullName")] public virtual string FullName { get; set; }
        public virtual string ETag { get; set; }
    }

    public class UserProfile : IDirectResponseSchema
    {
        [JsonProperty("id")] public virtual string Id { get; set; }
        [JsonProperty("name")] public virtual Name Name { get; set; }
        [JsonProperty("emailAddress")] public virtual string EmailAddress { get; set; }
        [JsonProperty("photoUrl")] public virtual string PhotoUrl { get; set; }
        [JsonProperty("verifiedTeacher")] public virtual bool? VerifiedTeacher { get; set; }
        public virtual string ETag { get; set; }
    }

    /// <summary>
    /// Maps only these fields of the Classroom Course resource. The library's class also has
    /// others, such as room, creationTime and alternateLink, and Json.NET by default drops those
    /// fields when it fills this stub.
    /// </summary>
    public class Course : IDirectResponseSchema
    {
        [JsonProperty("id")] public virtual string Id { get; set; }
        [JsonProperty("name")] public virtual string Name { get; set; }
        [JsonProperty("section")] public virtual string Section { get; set; }
        [JsonProperty("description")] public virtual string Description { get; set; }
        [JsonProperty("ownerId")] public virtual string OwnerId { get; set; }
        [JsonProperty("courseState")] public virtual string CourseState { get; set; }
        [JsonProperty("enrollmentCode")] public virtual string EnrollmentCode { get; set; }
        public virtual string ETag { get; set; }
    }

    public class Student : IDirectResponseSchema
    {
        [JsonProperty("courseId")] public virtual string CourseId { get; set; }
        [JsonProperty("userId")] public virtual string UserId { get; set; }
        [JsonProperty("profile")] public virtual UserProfile Profile { get; set; }
        public virtual string ETag { get; set; }
    }

    /// <summary>
    /// Lacks the library's dueDate, dueTime, materials and assigneeMode fields, so a coursework
    /// item read into this stub never carries them.
    /// </summary>
    public class CourseWork : IDirectResponseSchema
    {
        [JsonProperty("courseId")] public virtual string CourseId { get; set; }
        [JsonProperty("id")] public virtual string Id { get; set; }
        [JsonProperty("title")] public virtual string Title { get; set; }
        [JsonProperty("description")] public virtual string Description { get; set; }
        [JsonProperty("state")] public virtual string State { get; set; }
        [JsonProperty("workType")] public virtual string WorkType { get; set; }
        [JsonProperty("maxPoints")] public virtual double? MaxPoints { get; set; }
        public virtual string ETag { get; set; }
    }

    public class ShortAnswerSubmission : IDirectResponseSchema
    {
        [JsonProperty("answer")] public virtual string Answer { get; set; }
        public virtual string ETag { get; set; }
    }

    /// <summary>
    /// Lacks the library's draftGrade, late and submissionHistory fields, among others, so those
    /// values are lost when a response is read into it.
    /// </summary>
    public class StudentSubmission : IDirectResponseSchema
    {
        [JsonProperty("courseId")] public virtual string CourseId { get; set; }
        [JsonProperty("courseWorkId")] public virtual string CourseWorkId { get; set; }
        [JsonProperty("id")] public virtual string Id { get; set; }
        [JsonProperty("userId")] public virtual string UserId { get; set; }
        [JsonProperty("state")] public virtual string State { get; set; }
        [JsonProperty("courseWorkType")] public virtual string CourseWorkType { get; set; }
        [JsonProperty("assignedGrade")] public virtual double? AssignedGrade { get; set; }
        [JsonProperty("shortAnswerSubmission")] public virtual ShortAnswerSubmission ShortAnswerSubmission { get; set; }
        public virtual string ETag { get; set; }
    }

    public class ListCoursesResponse : IDirectResponseSchema
    {
        [JsonProperty("courses")] public virtual IList<Course> Courses { get; set; }
        [JsonProperty("nextPageToken")] public virtual string NextPageToken { get; set; }
        public virtual string ETag { get; set; }
    }

    public class ListStudentsResponse : IDirectResponseSchema
    {
        [JsonProperty("students")] public virtual IList<Student> Students { get; set; }
        [JsonProperty("nextPageToken")] public virtual string NextPageToken { get; set; }
        public virtual string ETag { get; set; }
    }

    public class ListCourseWorkResponse : IDirectResponseSchema
    {
        [JsonProperty("courseWork")] public virtual IList<CourseWork> CourseWork { get; set; }
        [JsonProperty("nextPageToken")] public virtual string NextPageToken { get; set; }
        public virtual string ETag { get; set; }
    }

    public class ListStudentSubmissionsResponse : IDirectResponseSchema
    {
        [JsonProperty("studentSubmissions")] public virtual IList<StudentSubmission> StudentSubmissions { get; set; }
        [JsonProperty("nextPageToken")] public virtual string NextPageToken { get; set; }
        public virtual string ETag { get; set; }
    }
}
