// Part of the Unity engine stand-in (UnityEngine): the engine's main loop, driven by the host and the tests in place of the Unity player.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static string s_PendingScene;
        static AsyncOperation s_PendingOp;
        static int s_RequestFrame;
        static readonly HashSet<KeyCode> s_PendingKeys = new HashSet<KeyCode>();
        static string s_PendingInput = "";

        // Scene names in build order: Application.loadedLevel is an index into it, LoadLevel(int) reads it.
        public static string[] sceneNames = new string[0];

        // Builds the root objects of the named scene; the host registers it. Awake/OnEnable of what it
        // builds run once it returns, as when Unity loads a scene.
        public static Action<string> sceneBuilder;

        // Exceptions that scripts threw (logged and passed over, as Unity does).
        public static readonly List<Exception> exceptions = new List<Exception>();

        // Set by Application.Quit.
        public static bool quitRequested;

        // Runs one frame of deltaTime real seconds: a pending scene load, Start, Update, coroutines,
        // LateUpdate, OnPostRender of enabled cameras' scripts, WaitForEndOfFrame, and the destroys due.
        public static void Frame(float deltaTime)
        {
            Time.Advance(deltaTime);
            Input.s_KeysDown.Clear();
            Input.s_KeysDown.UnionWith(s_PendingKeys);
            s_PendingKeys.Clear();
            Input.s_InputString = s_PendingInput;
            s_PendingInput = "";

            LoadPendingScene();

            for (bool any = true; any; )
            {
                any = false;
                foreach (MonoBehaviour mb in MonoBehaviour.s_All.ToArray())
                {
                    if (!mb.m_Running || mb.m_Started || mb.m_Destroyed) continue;
                    mb.m_Started = true;
                    any = true;
                    mb.CallMessage("Start", null);
                }
            }
            Send("Update");
            Coroutine.Resume(false);
            Send("LateUpdate");
            Object.FlushDestroyed();

            foreach (Camera cam in Object.FindObjectsOfType<Camera>())
            {
                if (!cam.enabled) continue;
                foreach (MonoBehaviour mb in cam.GetComponents<MonoBehaviour>())
                    if (mb.m_Running) mb.CallMessage("OnPostRender", null);
            }

            Coroutine.Resume(true);
            Object.FlushDestroyed();
            Input.s_KeysDown.Clear();
            Input.s_InputString = "";
        }

        static void Send(string message)
        {
            foreach (MonoBehaviour mb in MonoBehaviour.s_All.ToArray())
                if (mb.m_Running && mb.m_Started && !mb.m_Destroyed) mb.CallMessage(message, null);
        }

        // Switches to the named scene now: destroys every root object not marked DontDestroyOnLoad,
        // builds the scene through sceneBuilder, activates it, then sends OnLevelWasLoaded(index).
        public static void LoadScene(string name)
        {
            foreach (GameObject go in GameObject.s_All.ToArray())
            {
                if (!go.m_Destroyed && go.transform.parent == null && !go.m_IsAsset && !go.m_DontDestroyOnLoad) go.DestroyNow();
            }
            Application.loadedLevelName = name;
            GameObject.s_DeferActivation++;
            try
            {
                if (sceneBuilder != null) sceneBuilder(name);
            }
            finally
            {
                GameObject.s_DeferActivation--;
            }
            foreach (GameObject go in GameObject.s_All.ToArray())
            {
                if (!go.m_Destroyed && go.transform.parent == null) go.RefreshTree();
            }
            int level = Application.loadedLevel;
            foreach (MonoBehaviour mb in MonoBehaviour.s_All.ToArray())
            {
                if (mb.m_Running) mb.CallMessage("OnLevelWasLoaded", level);
            }
        }

        internal static void RequestLoad(string name, AsyncOperation op)
        {
            s_PendingScene = name;
            s_PendingOp = op;
            s_RequestFrame = Time.frameCount;
        }

        static void LoadPendingScene()
        {
            if (s_PendingScene == null || Time.frameCount <= s_RequestFrame) return;
            AsyncOperation op = s_PendingOp;
            if (op != null)
            {
                op.progress = 0.9f;
                if (!op.allowSceneActivation) return;
            }
            string name = s_PendingScene;
            s_PendingScene = null;
            s_PendingOp = null;
            LoadScene(name);
            if (op != null)
            {
                op.progress = 1f;
                op.isDone = true;
            }
        }

        // A GameObject that is an asset, as a prefab is: outside the scene (no Awake, Update or
        // searches find it) until Instantiate copies it. Children set under it belong to it.
        public static GameObject NewPrefab(string name)
        {
            GameObject go = new GameObject(name);
            go.m_IsAsset = true;
            return go;
        }

        // Makes Resources.Load(path) give this asset (a prefab, a component of one, a texture, ...).
        public static void AddResource(string path, Object asset) { Resources.Add(path, asset); }

        // Input.GetKeyDown(key) is true during the next frame.
        public static void PressKey(KeyCode key) { s_PendingKeys.Add(key); }

        // Input.inputString is the text during the next frame.
        public static void TypeText(string text) { s_PendingInput += text; }

        // Forgets every object, coroutine, pending load and destroy, resource and unsaved PlayerPrefs,
        // and restarts the clock, without calling any script (for the next test).
        public static void Reset()
        {
            foreach (GameObject go in GameObject.s_All.ToArray())
            {
                go.m_Destroyed = true;
                foreach (Component c in go.m_Components) c.m_Destroyed = true;
            }
            GameObject.s_All.Clear();
            MonoBehaviour.s_All.Clear();
            GameObject.s_DeferActivation = 0;
            Coroutine.Clear();
            Object.ClearPendingDestroy();
            Resources.Clear();
            PlayerPrefs.Reload();
            Time.Reset();
            Input.s_KeysDown.Clear();
            s_PendingKeys.Clear();
            Input.s_InputString = s_PendingInput = "";
            s_PendingScene = null;
            s_PendingOp = null;
            sceneNames = new string[0];
            sceneBuilder = null;
            exceptions.Clear();
            quitRequested = false;
            Application.loadedLevelName = null;
        }
    }
}
