/*
 * Base for user data records: a version counter that BumpVersion increments by one, and a
 * remote-save flag.
 */
using System;
using Syvovo.Events;

namespace MelvoRio.CantWaitToLearn.User.Models
{
    public abstract class UserData
    {
        public  bool FlaggedForRemoteSave;
        public const long DefaultVersion = 0;
        
        public long Version { get; set; }
        public UserData() { }

        public void BumpVersion()
        {
            Version++;
        }

    }
}
