/*
 * Mirrors the Google Classroom course states and permissions as enums. The members keep the API's
 * upper-case spelling, and each UNSPECIFIED member is 0, the default.
 */
using UniRx;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Classroom.v1.Data;
using UnityEngine;
using Cysharp.Threading.Tasks;
using Google.Apis.Classroom.v1;
using MelvoRio.CantWaitToLearn.Authentication;

namespace MelvoRio.CantWaitToLearn.GoogleClassroom
{
    public enum CourseState
    {
        COURSE_STATE_UNSPECIFIED,
        ACTIVE,
        ARCHIVED,
        PROVISIONED,
        DECLINED,
        SUSPENDED
    }
    public enum Permission
    {
        PERMISSION_UNSPECIFIED,
        CREATE_COURSE
    }
}
