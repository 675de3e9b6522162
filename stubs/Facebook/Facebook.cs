// Stands in for the Facebook SDK sign-in service: a plain stand-in, not rebuilt. The signed-in account is <persistentDataPath>/facebook-account.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
    }

    public interface IGraphResult : IResult
    {
        Texture2D Texture { get; }
    }

    internal class GraphResult : IGraphResult
    {
        public string Error { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; } = new Dictionary<string, object>();
        public string RawResult { get; set; } = "";
        public Texture2D Texture { get; set; }
    }

    public class AccessToken
    {
        public string TokenString { get; private set; }
        public string UserId { get; private set; }

        public static AccessToken CurrentAccessToken
        {
            get
            {
                var account = FB.Account();
                var id = account == null ? null : FB.Text(account, "id");
                // The token string is only "token-" followed by the account id, where the SDK's
                // AccessToken holds the token issued at login.
                return id == null ? null : new AccessToken { UserId = id, TokenString = "token-" + id };
            }
        }
    }

    public static class FB
    {
        private static bool sInitialized;
        private static bool sLoggedOut;

        static FB()
        {
            Player.Resetting += () => { sInitialized = false; sLoggedOut = false; };
        }


        public static bool IsLoggedIn => sInitialized && !sLoggedOut && File.Exists(AccountFile);

        private static string AccountFile => Path.Combine(Application.persistentDataPath, "facebook-account.json");

        public static void Init(InitDelegate onInitComplete)
        {
            Player.Later(() =>
            {
                sInitialized = true;
                onInitComplete?.Invoke();
            });
        }

        public static void LogOut()
        {
            sLoggedOut = true;
        }

        // The answer is read from the account file when it arrives, a frame later.
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            // The HttpMethod is ignored, so a POST or DELETE is answered like a read of the
            // account file, where the SDK sends the request with that method to the Graph API.
            Player.Later(() => callback?.Invoke(Answer(query)));
        }

        internal static Dictionary<string, object> Account()
        {
            return IsLoggedIn ? MiniJSON.Json.Deserialize(File.ReadAllText(AccountFile)) as Dictionary<string, object> : null;
        }

        internal static string Text(IDictionary<string, object> d, string key)
        {
            return d.TryGetValue(key, out var v) && v != null ? Convert.ToString(v) : null;
        }

        private static GraphResult Answer(string query)
        {
            var account = Account();
            if (account == null)
            {
                return new GraphResult { Error = IsLoggedIn ? "Unreadable account file" : "Not logged in" };
            }
            var error = Text(account, "error");
            if (!string.IsNullOrEmpty(error))
            {
                return new GraphResult { Error = error };
            }
            var path = query.Split('?')[0].Trim('/').Split('/');
            var result = new GraphResult();
            if (path.Length == 2 && path[1] == "picture")
            {
                var who = path[0] == "me" ? Text(account, "id") : path[0];
                // A picture query gets a new blank 50 by 50 texture named after the user, not the
                // profile image the Graph API returns.
                result.Texture = new Texture2D(50, 50) { name = "picture of " + who };
                return result;
            }
            if (path.Length == 1 && path[0] == "me")
            {
                result.ResultDictionary["id"] = Text(account, "id");
                result.ResultDictionary["name"] = Text(account, "name");
            }
            else if (path.Length == 2 && path[0] == "me" && (path[1] == "friends" || path[1] == "apprequests"))
            {
                result.ResultDictionary["data"] = account.TryGetValue(path[1], out var data) && data is List<object> ? data : new List<object>();
            }
            else
            {
                // Paths other than me, me/friends, me/apprequests and <id>/picture fail here,
                // where the SDK passes them to the Graph API.
                return new GraphResult { Error = "Unsupported query " + query };
            }
            result.RawResult = JsonSerializer.Serialize(result.ResultDictionary);
            return result;
        }
    }
}

namespace Facebook.MiniJSON
{
    // JSON text to Dictionary<string, object>, List<object>, string, long, double, bool or null.
    public static class Json
    {
        public static object Deserialize(string json)
        {
            try
            {
                using (var doc = JsonDocument.Parse(json))
                {
                    return Value(doc.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object Value(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (var p in e.EnumerateObject())
                    {
                        dict[p.Name] = Value(p.Value);
                    }
                    return dict;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (var i in e.EnumerateArray())
                    {
                        list.Add(Value(i));
                    }
                    return list;
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    return e.TryGetInt64(out var l) ? l : e.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
    }
}
