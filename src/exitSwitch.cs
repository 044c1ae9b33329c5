/*
 * Quits the application when the button on this object is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class exitSwitch : MonoBehaviour
{
    void Start()
    {
        gameObject.GetComponent<Button>().onClick.AddListener(switchFunction);
    }

    void switchFunction()
    {
        Application.Quit();
    }
}
