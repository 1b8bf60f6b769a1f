/*
 * Declares two enums for the user controllers. AccountBuilderStep steps from None through Started
 * to Done, and UserType tells Teacher, which is 0, the default, from Student.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;
using UniRx;
using MelvoRio.CantWaitToLearn.ExperienceApi.Controller;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.User.Migration;
using MelvoRio.CantWaitToLearn.User.Providers;
using Cysharp.Threading.Tasks;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.ChooseContext.Controller;
using Google.Apis.Classroom.v1.Data;
using MelvoRio.CantWaitToLearn.Authentication;

namespace MelvoRio.CantWaitToLearn.User.Controllers
{
    public enum AccountBuilderStep
    {
        None,
        Started,
        Done
    }
    public enum UserType
    {
        Teacher,
        Student
    }
}
