// Stand-in for the engine's Social API (achievements service): the local user signs in at once, and
// each reported progress is recorded for the host to read.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }

        void Authenticate(Action<bool> callback);

        void Authenticate(Action<bool, string> callback);
    }
}

namespace UnityEngine
{
    public static class Social
    {
        public struct Report
        {
            public string id;
            public double progress;
        }

        /// <summary>
        /// Each progress reported while signed in, oldest first.
        /// </summary>
        public static readonly List<Report> reported = new List<Report>();

        public static ILocalUser localUser { get; } = new LocalUser();

        /// <summary>
        /// Recorded, and answered with success, when the local user is signed in; answered with
        /// failure otherwise.
        /// </summary>
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            bool success = localUser.authenticated;
            if (success)
            {
                reported.Add(new Report { id = achievementID, progress = progress });
            }
            if (callback != null)
            {
                callback(success);
            }
        }

        private class LocalUser : ILocalUser
        {
            public bool authenticated { get; private set; }

            public void Authenticate(Action<bool> callback)
            {
                authenticated = true;
                if (callback != null)
                {
                    callback(true);
                }
            }

            public void Authenticate(Action<bool, string> callback)
            {
                authenticated = true;
                if (callback != null)
                {
                    callback(true, null);
                }
            }
        }
    }
}
