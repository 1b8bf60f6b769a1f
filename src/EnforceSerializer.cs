/*
 * Calls Json.NET's AotHelper in Awake for List<int>, List<string> and the Classroom UserProfile
 * type, so these types stay available to the serializer in ahead-of-time builds.
 */
using Newtonsoft.Json.Utilities;
using UnityEngine;

public class EnforceSerializer : MonoBehaviour
{
    public void Awake()
    {
        //see https://stackoverflow.com/questions/35799465/json-net-in-unity-causing-crash-on-startup-when-its-unused-in-code/40629734#40629734

        AotHelper.EnsureList<int>();
        AotHelper.EnsureList<string>();
        AotHelper.EnsureType<Google.Apis.Classroom.v1.Data.UserProfile>();
    }
}
