// A plain stand-in for the Unity engine: quitting the player and loading scenes, both carried out
// by Player at the frame's end.
namespace UnityEngine
{
    public static class Application
    {
        /// <summary>OnApplicationQuit, then OnDestroy, to every MonoBehaviour; the player ends.</summary>
        public static void Quit()
        {
            Player.quitRequested = true;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex)
        {
            Player.sceneToLoad = sceneBuildIndex;
        }

        public static void LoadScene(string sceneName)
        {
            Player.sceneToLoad = System.Array.FindIndex(Player.buildSettings, s => s.name == sceneName);
        }

        public static Scene GetActiveScene()
        {
            return new Scene { name = Player.buildSettings[Player.activeScene].name };
        }
    }
}
