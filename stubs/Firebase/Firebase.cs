// Stands in for the Firebase Auth and Realtime Database server: a plain stand-in, not rebuilt. Data lives in <persistentDataPath>/firebase/<path>.json.
using System;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase.Auth
{
    public class Credential
    {
        internal string AccessToken;
    }

    public static class FacebookAuthProvider
    {
        public static Credential GetCredential(string accessToken)
        {
            return new Credential { AccessToken = accessToken };
        }
    }

    public class FirebaseUser
    {
        public string UserId { get; internal set; }
    }

    public class FirebaseAuth
    {
        private static FirebaseAuth sInstance;

        static FirebaseAuth()
        {
            Player.Resetting += () => sInstance = null;
        }

        public static FirebaseAuth DefaultInstance => sInstance ?? (sInstance = new FirebaseAuth());

        public FirebaseUser CurrentUser { get; private set; }

        // Any non-empty Facebook token signs in; the task is already completed.
        public Task<FirebaseUser> SignInWithCredentialAsync(Credential credential)
        {
            if (credential == null || string.IsNullOrEmpty(credential.AccessToken))
            {
                return Task.FromException<FirebaseUser>(new InvalidOperationException("Invalid credential"));
            }
            // The user id is built from the token text, so the same token always gives the same
            // id; real Firebase Auth assigns the id on its server.
            CurrentUser = new FirebaseUser { UserId = "uid-" + credential.AccessToken };
            return Task.FromResult(CurrentUser);
        }

        public void SignOut()
        {
            CurrentUser = null;
        }
    }
}

namespace Firebase.Database
{
    public class FirebaseDatabase
    {
        public static FirebaseDatabase DefaultInstance { get; } = new FirebaseDatabase();

        public DatabaseReference RootReference => new DatabaseReference("");
    }

    public class DatabaseReference
    {
        private readonly string mPath;

        internal DatabaseReference(string path)
        {
            mPath = path;
        }

        public string Key => mPath == "" ? null : mPath.Substring(mPath.LastIndexOf('/') + 1);

        private string File => Path.Combine(Application.persistentDataPath, "firebase", mPath + ".json");

        public DatabaseReference Child(string path)
        {
            var child = (mPath + "/" + path).Trim('/');
            return new DatabaseReference(child);
        }

        /// <summary>
        /// Unlike the Realtime Database, each path is its own file here, so reading a parent does
        /// not include children written under it. The returned task is already completed.
        /// </summary>
        public Task<DataSnapshot> GetValueAsync()
        {
            var json = System.IO.File.Exists(File) ? System.IO.File.ReadAllText(File) : null;
            return Task.FromResult(new DataSnapshot(Key, json));
        }

        public Task SetRawJsonValueAsync(string json)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(File));
            System.IO.File.WriteAllText(File, json ?? "null");
            return Task.CompletedTask;
        }
    }

    public class DataSnapshot
    {
        private readonly string mJson;

        internal DataSnapshot(string key, string json)
        {
            Key = key;
            mJson = json;
            Value = json == null ? null : Facebook.MiniJSON.Json.Deserialize(json);
        }

        public string Key { get; }

        // Dictionary<string, object>, List<object>, string, long, double or bool; null when nothing is stored.
        public object Value { get; }

        public bool Exists => Value != null;

        public string GetRawJsonValue()
        {
            return Exists ? mJson : null;
        }
    }
}
