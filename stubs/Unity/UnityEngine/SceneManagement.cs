// Stand-in for UnityEngine.SceneManagement and AsyncOperation: a scene is a host builder (Host.RegisterScene)
// run over a few frames; unloading destroys the root objects it made.
namespace UnityEngine
{
    public class AsyncOperation
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Additive = 1 }

    public static class SceneManager
    {
        /// <summary>Loading takes two frames: progress 0.5 at the first, the scene is built at the second.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!Host.HasScene(sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded: the host registered no such scene.");
                return null;
            }
            var op = new AsyncOperation();
            FrameLoop.Post(() =>
            {
                op.progress = 0.5f;
                FrameLoop.Post(() =>
                {
                    try { Host.BuildScene(sceneName); }
                    finally { op.progress = 1; op.isDone = true; }
                });
            });
            return op;
        }

        /// <summary>Destroys the scene's root objects at the next frame.</summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            FrameLoop.Post(() =>
            {
                Host.UnloadScene(sceneName);
                op.progress = 1;
                op.isDone = true;
            });
            return op;
        }
    }
}
