// Stand-in for Facebook.Unity's FB and results: never initialised, and a log-in answers cancelled.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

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
        public static bool IsInitialized => false;

        public static bool IsLoggedIn => false;

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback) =>
            callback?.Invoke(new Result { Cancelled = true, RawResult = "{\"cancelled\":true}" });

        public static void LogOut() { }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback) =>
            callback?.Invoke(new Result { Error = "Not logged in" });

        private sealed class Result : ILoginResult, IGraphResult
        {
            public string Error { get; set; }

            public bool Cancelled { get; set; }

            public string RawResult { get; set; }

            public IDictionary<string, object> ResultDictionary { get; } = new Dictionary<string, object>();

            public Texture2D Texture => null;
        }
    }
}
