/*
 * Plain data shapes for course lists, course details, user profiles and Drive file lists, with no
 * behaviour of their own. A collection class wraps each list of items. A course nests a folder, a
 * material object and a settings object. Member names are lower camel case, so any deserializer
 * that matches by name has to see keys spelled the same way.
 */
using System;
using System.Collections.Generic;

namespace MelvoRio.CantWaitToLearn.GoogleClassroom
{
    #region Courses
    [Serializable]
    public class GCCourseCollection
    {
        /// <summary>
        /// Null until a serializer or a caller assigns it, since nothing here creates the list.
        /// </summary>
        public List<GCCourse> courses { get; set; }
    }

    [Serializable]
    public class GCCourse
    {
        public string id { get; set; }
        public string section { get; set; }
        public string descriptionHeading { get; set; }
        public string description { get; set; }
        public string room { get; set; }
        public string ownerId { get; set; }
        public string creationTime { get; set; }
        public string updateTime { get; set; }
        public string enrollmentCode { get; set; }
        public CourseState courseState { get; set; }
        public string alternateLink { get; set; }
        public string teacherGroupEmail { get; set; }
        public string courseGroupEmail { get; set; }
        public DriveFolder teacherFolder { get; set; }
        public GCCourseMaterial courseMaterialSets { get; set; }
        public bool guardiansEnabled { get; set; }
        public string calendarId { get; set; }
        public GCGradebookSettings gradebookSettings { get; set; }
    }

    public class DriveFolder
    {
        public string id { get; set; }
        public string title { get; set; }
        public string alternateLink { get; set; }
    }

    /// <summary>
    /// Has no members, so any data a deserializer maps to this type carries nothing over; the same
    /// holds for the gradebook settings type below.
    /// </summary>
    public class GCCourseMaterial
    {
    }

    public class GCGradebookSettings
    {
    }

    #endregion
    #region UserProfile

    [Serializable]
    public class GCUserProfile
    {
        public string id { get; set; }
        public GCName name { get; set; }
        public string emailAddress { get; set; }
        /// <summary>
        /// A public field rather than a property, as are files and permission. A serializer that
        /// reads only fields, or only properties, fills just one of these groups.
        /// </summary>
        public bool verifiedTeacher;
        public GCPermission[] permissions { get; set; }
    }

    [Serializable]
    public class GCName
    {
        public string givenName { get; set; }
        public string familyName { get; set; }
        public string fullName { get; set; }
    }

    public class GCPermission
    {
        public Permission permission;
    }
    #endregion

    #region DriveFileCollection
    [Serializable]
    public class GDFileCollection
    {
        public List<GDFile> files;
    }

    [Serializable]
    public class GDFile
    {
        public string id { get; set; }
        public string name { get; set; }
        public string mimeType { get; set; }
        public string[] parents { get; set; }
    }

    #endregion
}
