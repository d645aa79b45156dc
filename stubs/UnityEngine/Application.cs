// Stand-in for the Unity engine's Application (UnityEngine): the running player; scene loads are carried out by EngineLoop through the scene builder the host registers.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static bool isPlaying { get { return true; } }

        // Name and build index of the scene loaded last (index in EngineLoop.sceneNames, or -1).
        public static string loadedLevelName { get; internal set; }
        public static int loadedLevel { get { return Array.IndexOf(EngineLoop.sceneNames, loadedLevelName); } }

        // Folder for the player's files: $UNITY_PERSISTENT_DATA_PATH, else "persistent" under the current directory.
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Directory.GetCurrentDirectory(), "persistent");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

        // This engine stand-in is no licensed Pro edition: scenes load through the synchronous path.
        public static bool HasProLicense() { return false; }

        // The scene is switched at the start of the next frame.
        public static void LoadLevel(string name) { EngineLoop.RequestLoad(name, null); }
        public static void LoadLevel(int index) { LoadLevel(EngineLoop.sceneNames[index]); }

        // The scene is ready (progress 0.9) at the next frame, and switched at the first frame that finds allowSceneActivation set.
        public static AsyncOperation LoadLevelAsync(string name)
        {
            AsyncOperation op = new AsyncOperation();
            EngineLoop.RequestLoad(name, op);
            return op;
        }

        public static AsyncOperation LoadLevelAsync(int index) { return LoadLevelAsync(EngineLoop.sceneNames[index]); }

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            EngineLoop.quitRequested = true;
        }

        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
    }
}
