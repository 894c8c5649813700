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

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            if (!IsInitialized)
            {
                callback?.Invoke(new Result { Error = "Not initialised" });
                return;
            }
            IsLoggedIn = true;
            var result = new Result { RawResult = "{\"granted_permissions\":\"" + string.Join(",", permissions) + "\"}" };
            result.ResultDictionary["granted_permissions"] = string.Join(",", permissions);
            callback?.Invoke(result);
        }

        public static void LogOut() => IsLoggedIn = false;

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            var result = new Result();
            if (!IsLoggedIn)
                result.Error = "Not logged in";
            else if (query.StartsWith("/me/picture"))
                result.Texture = new Texture2D(1, 1);
            else if (query == "/me")
                result.ResultDictionary["name"] = UserName;
            else
                result.Error = "Unknown query " + query;
            result.RawResult = result.Error == null ? "{}" : null;
            callback?.Invoke(result);
        }

        private sealed class Result : ILoginResult, IGraphResult
        {
            public string Error { get; set; }

            public bool Cancelled { get; set; }

            public string RawResult { get; set; }

            public IDictionary<string, object> ResultDictionary { get; } = new Dictionary<string, object>();

            public Texture2D Texture { get; set; }
        }
    }
}
