// Stand-in for MelonLoader: the mod base class with its lifecycle, the assembly's MelonInfo, a
// console logger and the UserData folder. The start plays the loader: it reads MelonInfo, creates
// the mod, sets Info and calls the lifecycle.
using System;
using System.Collections.Generic;
using System.IO;

namespace MelonLoader
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class MelonInfoAttribute : Attribute
    {
        public MelonInfoAttribute(Type type, string name, string version, string author, string downloadLink = null)
        {
            SystemType = type;
            Name = name;
            Version = version;
            Author = author;
            DownloadLink = downloadLink;
        }

        public Type SystemType { get; }
        public string Name { get; }
        public string Version { get; }
        public string Author { get; }
        public string DownloadLink { get; }
    }

    public abstract class MelonMod
    {
        private MelonInfoAttribute _info;

        // host: set by the start after creating the mod; the logger tags lines with its name.
        public MelonInfoAttribute Info
        {
            get => _info;
            set { _info = value; MelonLogger.Name = value?.Name ?? MelonLogger.Name; }
        }

        public virtual void OnInitializeMelon() { }
        public virtual void OnSceneWasLoaded(int buildIndex, string sceneName) { }
        public virtual void OnUpdate() { }
        public virtual void OnLateUpdate() { }
        public virtual void OnApplicationQuit() { }
    }

    /// <summary>Writes "[HH:mm:ss.fff] [Name] message" to the console.</summary>
    public static class MelonLogger
    {
        internal static string Name = "MelonLoader";

        // host: every line logged, for tests.
        public static readonly List<string> Lines = new();

        public static void Msg(string txt) => Write(null, txt);
        public static void Warning(string txt) => Write("WARNING", txt);
        public static void Error(string txt) => Write("ERROR", txt);

        private static void Write(string level, string txt)
        {
            var line = $"[{DateTime.Now:HH:mm:ss.fff}] [{Name}] " + (level == null ? "" : $"[{level}] ") + txt;
            lock (Lines) Lines.Add(line);
            Console.Out.WriteLine(line);
        }
    }
}

namespace MelonLoader.Utils
{
    public static class MelonEnvironment
    {
        private static string _userData;

        // host: settable; defaults to UserData in the working directory, created when read.
        public static string UserDataDirectory
        {
            get
            {
                var dir = _userData ?? Path.Combine(Environment.CurrentDirectory, "UserData");
                Directory.CreateDirectory(dir);
                return dir;
            }
            set => _userData = value;
        }
    }
}
