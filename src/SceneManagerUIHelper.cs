/*
 * Wraps loading a scene by name and quitting the application in public instance methods that
 * inspector events can call.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneManagerUIHelper : MonoBehaviour
{
    public void LoadScene(string sceneName)
    {
        SceneManager.LoadScene(sceneName);
    }

    public void Quit()
    {
        Application.Quit();
    }
}
