/*
 * Runs Lua text through the shared LuaManager environment in one of three ways: the multiline
 * Command string, the file at LuaAssetPath under the Unity data folder read once, or that same
 * file re-run whenever its write time advances while DoLuaAssetOnWrited is set. Update builds the
 * nested FileWatcher lazily when the flag turns on and polls it every frame. The watcher throttles
 * itself to one disk check per m_InvertTime seconds. When the flag turns off, the watcher is
 * disposed and dropped, so turning it on again re-reads LuaAssetPath and starts over. Injection
 * simply pairs a name with a GameObject.
 */
using System;
using System.IO;
using com.syrorel.util;
using UnityEngine;

namespace com.syrorel.Lua
{
    [System.Serializable]
    public class Injection
    {
        public string name;
        public GameObject value;
    }

    [System.Serializable]
    public class DebugerConsolePlaneByLua : MonoBehaviour
    {
        [Multiline(15)]
        public string Command;

        public string LuaAssetPath;

        private FileWatcher? m_FileWacher;

        private void Update()
        {
            if (this.DoLuaAssetOnWrited)
            {
                if (this.m_FileWacher == null)
                {
                    // The path is resolved only when the watcher is created, so edits to
                    // LuaAssetPath take effect after the flag is cycled off and on.
                    var path = UnityEngine.Application.dataPath.PathCombine(LuaAssetPath);
                    m_FileWacher = FileWatcher.Load(path);

                    if (m_FileWacher != null)
                    {
                        // The handler gets the whole file text; if no LuaManager is installed, the
                        // text is dropped without running.
                        m_FileWacher.OnFileChangedEvent += (str) =>
                        {
                            LuaManager.Instance?.luaEnv.DoString(str);
                        };
                    }
                    else
                    {
                        // Clearing the flag stops a missing file from being probed every frame; it
                        // must be set again by hand to retry.
                        this.DoLuaAssetOnWrited = false;
                    }
                }
                else
                {
                    // The first check after creation always fires, because m_LastWriteTime starts
                    // at DateTime's default and any real write time is later.
                    m_FileWacher?.Update();
                }
            }
            else
            {
                if (m_FileWacher != null)
                {
                    m_FileWacher.Dispose();
                    m_FileWacher = null;
                }
            }
        }

        private void DoCommand()
        {
            LuaManager.Instance?.luaEnv.DoString(this.Command);
        }

        private void DoLuaAsset()
        {
            var path = UnityEngine.Application.dataPath.PathCombine(LuaAssetPath);
            if (File.Exists(path))
            {
                var lua = File.ReadAllText(path);
                LuaManager.Instance?.luaEnv.DoString(lua);
            }
            else
            {
                Debug.Log("Load fail :" + path);
            }
        }

        public bool DoLuaAssetOnWrited = false;

        void InstallMgr()
        {
            LuaManager.Install();
        }

        class FileWatcher : IDisposable
        {
            private string m_Path;
            private FileInfo m_FileInfo;
            /// <summary>
            /// Holds the newest write time already executed; only a strictly later time triggers
            /// the event again.
            /// </summary>
            private System.DateTime m_LastWriteTime;
            private float m_LastUpdateTime;

            public event Action<string> OnFileChangedEvent;

            private FileWatcher()
            {
            }

            public static FileWatcher? Load(string path)
            {
                var m = new FileInfo(path);
                if (m.Exists)
                {
                    return new FileWatcher()
                    {
                        m_Path = path,
                        m_FileInfo = m,
                    };
                }

                return null;
            }


            public void Dispose()
            {
            }


            /// <summary>
            /// Seconds between disk checks; with 1.0 and a last check at 3.2s, the next one runs on
            /// the first frame after 4.2s.
            /// </summary>
            private float m_InvertTime = 1.0f;

            public void Update()
            {
                float time = Time.time;
                if (time - m_LastUpdateTime > m_InvertTime)
                {
                    m_LastUpdateTime = time;
                    m_FileInfo.Refresh();
                    if (m_FileInfo.Exists)
                    {
                        if (m_FileInfo.LastWriteTime > m_LastWriteTime)
                        {
                            m_LastWriteTime = m_FileInfo.LastWriteTime;
                            // The file is read again by path at the moment the change is seen, so
                            // the event carries the current contents.
                            OnFileChangedEvent?.Invoke(System.IO.File.ReadAllText(m_Path));
                        }
                    }
                }
            }
        }
    }
}
