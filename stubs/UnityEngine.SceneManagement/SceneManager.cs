// Stand-in for Unity (UnityEngine.SceneManagement.SceneManager): scenes are not written, so unloading
// a scene by name reports it through Debug.Log and completes at once.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            Debug.Log("SceneManager.UnloadSceneAsync: " + sceneName);
            return new AsyncOperation();
        }
    }
}
