// Stands in for UnityEngine.Social and the UnityEngine.SocialPlatforms interfaces: a sign-in
// stand-in whose user comes from the settings SOCIAL_USER_ID and SOCIAL_USER_NAME.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string id { get; }
        string userName { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        void Authenticate(Action<bool> callback);
        bool authenticated { get; }
    }

    public interface ILeaderboard
    {
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
    }

    /// <summary>The platform of this machine: one local user, signed in only when SOCIAL_USER_ID is set.</summary>
    internal class LocalPlatform : ISocialPlatform
    {
        private class User : ILocalUser
        {
            public string id { get; private set; } = string.Empty;
            public string userName { get; private set; } = string.Empty;
            public bool authenticated { get; private set; }

            public void Authenticate(Action<bool> callback)
            {
                string userId = Environment.GetEnvironmentVariable("SOCIAL_USER_ID");
                string nameSetting = Environment.GetEnvironmentVariable("SOCIAL_USER_NAME");
                authenticated = !string.IsNullOrEmpty(userId);
                id = authenticated ? userId : string.Empty;
                userName = !authenticated ? string.Empty : string.IsNullOrEmpty(nameSetting) ? userId : nameSetting;
                if (callback != null) callback(authenticated);
            }
        }

        private readonly User user = new User();

        public ILocalUser localUser { get { return user; } }
    }
}

namespace UnityEngine
{
    public sealed class Social
    {
        private static SocialPlatforms.ISocialPlatform active;

        static Social()
        {
            EngineHost.onReset += () => active = null;
        }

        /// <summary>The platform in use; a fresh local platform (signed out) after EngineHost.Reset.</summary>
        public static SocialPlatforms.ISocialPlatform Active
        {
            get { return active ?? (active = new SocialPlatforms.LocalPlatform()); }
        }

        public static SocialPlatforms.ILocalUser localUser { get { return Active.localUser; } }
    }
}
