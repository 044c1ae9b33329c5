/*
 * Loads the first scene in the build settings when this object's Button is clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class restartSwitch : MonoBehaviour
{
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(switchFunction);
    }
    void switchFunction()
    {
        SceneManager.LoadScene(0);
    }
}
