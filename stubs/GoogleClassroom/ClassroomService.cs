// Stand-in for Google.Apis.Classroom.v1 (ClassroomService and its resources): requests built on Google.Apis' ClientServiceRequest, sent to the Classroom REST API v1 paths of the configured base address.
using System.Collections.Generic;
using Google.Apis.Classroom.v1.Data;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;

namespace Google.Apis.Classroom.v1
{
    public class ClassroomService : BaseClientService
    {
        /// <summary>Stand-in only: where requests go when the initializer sets no BaseUri (host and tests point it at the stand-in server).</summary>
        public static string DefaultBaseUri { get; set; } = "https://classroom.googleapis.com/";

        public ClassroomService() : this(new Initializer())
        {
        }

        public ClassroomService(Initializer initializer) : base(initializer)
        {
            Courses = new CoursesResource(this);
            UserProfiles = new UserProfilesResource(this);
        }

        public override string Name => "classroom";
        public override string BaseUri => EnsureSlash(BaseUriOverride ?? DefaultBaseUri);
        public override string BasePath => "";
        public override string BatchUri => BaseUri + "batch";
        public override string BatchPath => "batch";
        public override IList<string> Features => new string[0];

        public virtual CoursesResource Courses { get; }
        public virtual UserProfilesResource UserProfiles { get; }

        private static string EnsureSlash(string uri) => uri.EndsWith("/") ? uri : uri + "/";
    }

    /// <summary>Common base of the Classroom requests: registers the path and query parameters declared on each request.</summary>
    public abstract class ClassroomBaseServiceRequest<TResponse> : ClientServiceRequest<TResponse>
    {
        protected ClassroomBaseServiceRequest(Google.Apis.Services.IClientService service) : base(service)
        {
        }

        /// <summary>
        /// The generated library's base request also registers the standard parameters, such as
        /// alt, fields, key, prettyPrint and quotaUser, in its InitParameters; this stub's base
        /// adds none of them, so only the parameters each request declares are registered.
        /// </summary>
        protected void AddParameter(string name, string type, bool required)
        {
            RequestParameters.Add(name, new Parameter { Name = name, IsRequired = required, ParameterType = type });
        }
    }

    public class UserProfilesResource
    {
        private readonly Google.Apis.Services.IClientService service;

        public UserProfilesResource(Google.Apis.Services.IClientService service)
        {
            this.service = service;
        }

        public virtual GetRequest Get(string userId) => new GetRequest(service, userId);

        public class GetRequest : ClassroomBaseServiceRequest<UserProfile>
        {
            public GetRequest(Google.Apis.Services.IClientService service, string userId) : base(service)
            {
                UserId = userId;
                InitParameters();
            }

            [RequestParameter("userId", RequestParameterType.Path)]
            public virtual string UserId { get; private set; }

            public override string MethodName => "get";
            public override string HttpMethod => "GET";
            public override string RestPath => "v1/userProfiles/{userId}";

            protected override void InitParameters()
            {
                base.InitParameters();
                AddParameter("userId", "path", true);
            }
        }
    }

    public class CoursesResource
    {
        private readonly Google.Apis.Services.IClientService service;

        public CoursesResource(Google.Apis.Services.IClientService service)
        {
            this.service = service;
            Students = new StudentsResource(service);
            CourseWork = new CourseWorkResource(service);
        }

        public virtual StudentsResource Students { get; }
        public virtual CourseWorkResource CourseWork { get; }

        public virtual ListRequest List() => new ListRequest(service);

        public class ListRequest : ClassroomBaseServiceRequest<ListCoursesResponse>
        {
            public ListRequest(Google.Apis.Services.IClientService service) : base(service)
            {
                InitParameters();
            }

            /// <summary>
            /// The library's courses.list request also takes a CourseStates filter, which this stub
            /// lacks; only these four query parameters exist here.
            /// </summary>
            [RequestParameter("studentId", RequestParameterType.Query)]
            public virtual string StudentId { get; set; }

            [RequestParameter("teacherId", RequestParameterType.Query)]
            public virtual string TeacherId { get; set; }

            [RequestParameter("pageSize", RequestParameterType.Query)]
            public virtual int? PageSize { get; set; }

            [RequestParameter("pageToken", RequestParameterType.Query)]
            public virtual string PageToken { get; set; }

            public override string MethodName => "list";
            public override string HttpMethod => "GET";
            public override string RestPath => "v1/courses";

            protected override void InitParameters()
            {
                base.InitParameters();
                AddParameter("studentId", "query", false);
                AddParameter("teacherId", "query", false);
                AddParameter("pageSize", "query", false);
                AddParameter("pageToken", "query", false);
            }
        }

        public class StudentsResource
        {
            private readonly Google.Apis.Services.IClientService service;

            public StudentsResource(Google.Apis.Services.IClientService service)
            {
                this.service = service;
            }

            public virtual ListRequest List(string courseId) => new ListRequest(service, courseId);

            public class ListRequest : ClassroomBaseServiceRequest<ListStudentsResponse>
            {
                public ListRequest(Google.Apis.Services.IClientService service, string courseId) : base(service)
                {
                    CourseId = courseId;
                    InitParameters();
                }

                [RequestParameter("courseId", RequestParameterType.Path)]
                public virtual string CourseId { get; private set; }

                [RequestParameter("pageSize", RequestParameterType.Query)]
                public virtual int? PageSize { get; set; }

                [RequestParameter("pageToken", RequestParameterType.Query)]
                public virtual string PageToken { get; set; }

                public override string MethodName => "list";
                public override string HttpMethod => "GET";
                public override string RestPath => "v1/courses/{courseId}/students";

                protected override void InitParameters()
                {
                    base.InitParameters();
                    AddParameter("courseId", "path", true);
                    AddParameter("pageSize", "query", false);
                    AddParameter("pageToken", "query", false);
                }
            }
        }

        public class CourseWorkResource
        {
            private readonly Google.Apis.Services.IClientService service;

            public CourseWorkResource(Google.Apis.Services.IClientService service)
            {
                this.service = service;
                StudentSubmissions = new StudentSubmissionsResource(service);
            }

            public virtual StudentSubmissionsResource StudentSubmissions { get; }

            public virtual CreateRequest Create(Data.CourseWork body, string courseId) => new CreateRequest(service, body, courseId);

            public virtual ListRequest List(string courseId) => new ListRequest(service, courseId);

            public virtual PatchRequest Patch(Data.CourseWork body, string courseId, string id) => new PatchRequest(service, body, courseId, id);

            public class CreateRequest : ClassroomBaseServiceRequest<Data.CourseWork>
            {
                private readonly Data.CourseWork body;

                public CreateRequest(Google.Apis.Services.IClientService service, Data.CourseWork body, string courseId) : base(service)
                {
                    this.body = body;
                    CourseId = courseId;
                    InitParameters();
                }

                [RequestParameter("courseId", RequestParameterType.Path)]
                public virtual string CourseId { get; private set; }

                public override string MethodName => "create";
                public override string HttpMethod => "POST";
                public override string RestPath => "v1/courses/{courseId}/courseWork";

                protected override object GetBody() => body;

                protected override void InitParameters()
                {
                    base.InitParameters();
                    AddParameter("courseId", "path", true);
                }
            }

            public class ListRequest : ClassroomBaseServiceRequest<ListCourseWorkResponse>
            {
                public ListRequest(Google.Apis.Services.IClientService service, string courseId) : base(service)
                {
                    CourseId = courseId;
                    InitParameters();
                }

                [RequestParameter("courseId", RequestParameterType.Path)]
                public virtual string CourseId { get; private set; }

                /// <summary>
                /// The library's courseWork.list request also offers CourseWorkStates and OrderBy;
                /// this stub supports only paging.
                /// </summary>
                [RequestParameter("pageSize", RequestParameterType.Query)]
                public virtual int? PageSize { get; set; }

                [RequestParameter("pageToken", RequestParameterType.Query)]
                public virtual string PageToken { get; set; }

                public override string MethodName => "list";
                public override string HttpMethod => "GET";
                public override string RestPath => "v1/courses/{courseId}/courseWork";

                protected override void InitParameters()
                {
                    base.InitParameters();
                    AddParameter("courseId", "path", true);
                    AddParameter("pageSize", "query", false);
                    AddParameter("pageToken", "query", false);
                }
            }

            public class PatchRequest : ClassroomBaseServiceRequest<Data.CourseWork>
            {
                private readonly Data.CourseWork body;

                public PatchRequest(Google.Apis.Services.IClientService service, Data.CourseWork body, string courseId, string id) : base(service)
                {
                    this.body = body;
                    CourseId = courseId;
                    Id = id;
                    InitParameters();
                }

                [RequestParameter("courseId", RequestParameterType.Path)]
                public virtual string CourseId { get; private set; }

                [RequestParameter("id", RequestParameterType.Path)]
                public virtual string Id { get; private set; }

                [RequestParameter("updateMask", RequestParameterType.Query)]
                public virtual object UpdateMask { get; set; }

                public override string MethodName => "patch";
                public override string HttpMethod => "PATCH";
                public override string RestPath => "v1/courses/{courseId}/courseWork/{id}";

                protected override object GetBody() => body;

                protected override void InitParameters()
                {
                    base.InitParameters();
                    AddParameter("courseId", "path", true);
                    AddParameter("id", "path", true);
                    AddParameter("updateMask", "query", false);
                }
            }

            public class StudentSubmissionsResource
            {
                private readonly Google.Apis.Services.IClientService service;

                public StudentSubmissionsResource(Google.Apis.Services.IClientService service)
                {
                    this.service = service;
                }

                public virtual ListRequest List(string courseId, string courseWorkId) => new ListRequest(service, courseId, courseWorkId);

                public class ListRequest : ClassroomBaseServiceRequest<ListStudentSubmissionsResponse>
                {
                    public ListRequest(Google.Apis.Services.IClientService service, string courseId, string courseWorkId) : base(service)
                    {
                        CourseId = courseId;
                        CourseWorkId = courseWorkId;
                        InitParameters();
                    }

                    [RequestParameter("courseId", RequestParameterType.Path)]
                    public virtual string CourseId { get; private set; }

                    [RequestParameter("courseWorkId", RequestParameterType.Path)]
                    public virtual string CourseWorkId { get; private set; }

                    /// <summary>
                    /// The library's studentSubmissions.list request also has States and Late
                    /// filters; UserId is the only filter in this stub.
                    /// </summary>
                    [RequestParameter("userId", RequestParameterType.Query)]
                    public virtual string UserId { get; set; }

                    [RequestParameter("pageSize", RequestParameterType.Query)]
                    public virtual int? PageSize { get; set; }

                    [RequestParameter("pageToken", RequestParameterType.Query)]
                    public virtual string PageToken { get; set; }

                    public override string MethodName => "list";
                    public override string HttpMethod => "GET";
                    public override string RestPath => "v1/courses/{courseId}/courseWork/{courseWorkId}/studentSubmissions";

                    protected override void InitParameters()
                    {
                        base.InitParameters();
                        AddParameter("courseId", "path", true);
                        AddParameter("courseWorkId", "path", true);
                        AddParameter("userId", "query", false);
                        AddParameter("pageSize", "query", false);
                        AddParameter("pageToken", "query", false);
                    }
                }
            }
        }
    }
}
