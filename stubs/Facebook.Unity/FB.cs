// Stand-in for Facebook.Unity's FB and results: a local sign-in as the user that the player names, whose graph answers its name and a blank picture.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }

        bool Cancelled { get; }

        string RawResult { get; }

        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult { }

    public interface IGraphResult : IResult
    {
        Texture2D Texture { get; }
    }

    public static class FB
    {
        // The signed-in user's name; the player sets it.
        public static string UserName = "Player";

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn { get; private set; }

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        // The game signs in only once initialised, and always succeeds.
        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            IsLoggedIn = true;
            var result = new Result { RawResult = "{\"granted_permissions\":\"" + string.Join(",", permissions) + "\"}" };
            result.ResultDictionary["granted_permissions"] = string.Join(",", permissions);
            callback?.Invoke(result);
        }

        public static void LogOut() => IsLoggedIn = false;

        // The game asks, once signed in, for the user's name (/me) and picture (/me/picture).
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            var result = new Result { RawResult = "{}" };
            if (query.StartsWith("/me/picture"))
                result.Texture = new Texture2D(1, 1);
            else
                result.ResultDictionary["name"] = UserName;
            callback?.Invoke(result);
        }

        private sealed class Result : ILoginResult, IGraphResult
        {
            public string Error => null;

            public bool Cancelled => false;

            public string RawResult { get; set; }

            public IDictionary<string, object> ResultDictionary { get; } = new Dictionary<string, object>();

            public Texture2D Texture { get; set; }
        }
    }
}
