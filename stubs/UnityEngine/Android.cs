// Stand-in for Unity's Android bridge (AndroidJavaClass, AndroidJavaObject) and, through AndroidHost, for the
// app's Android activity: every call is recorded for the host and returns the default value; "UnzipFile"(zip,
// dir) really unzips.
using System;
using System.Collections.Generic;
using System.IO.Compression;

namespace UnityEngine
{
    public static class AndroidHost
    {
        public static readonly List<(string method, object[] args)> Calls = new List<(string method, object[] args)>();

        public static void Clear()
        {
            lock (Calls)
                Calls.Clear();
        }

        internal static void Record(string method, object[] args)
        {
            lock (Calls)
                Calls.Add((method, args ?? new object[0]));
            if (method == "UnzipFile")
                ZipFile.ExtractToDirectory((string)args[0], (string)args[1], true);
        }
    }

    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }

        public void Call(string methodName, params object[] args) { AndroidHost.Record(methodName, args); }

        // The static "currentActivity" (any AndroidJavaObject field) gives the activity stand-in.
        public FieldType GetStatic<FieldType>(string fieldName)
        {
            if (typeof(FieldType) == typeof(AndroidJavaObject))
                return (FieldType)(object)new AndroidJavaObject(fieldName);
            return default(FieldType);
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
