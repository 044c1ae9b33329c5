/*
 * Cycles through six cameras each time this object's button is clicked, disabling the current
 * camera and enabling the next, wrapping from the last back to the first.
 */
using UnityEngine;
using UnityEngine.UI;

public class cameraswitch : MonoBehaviour
{
    public Camera cam1, cam2, cam3, cam4, cam5, cam6;
    private int current = 0;
    private Camera[] values;

    public Camera GetCurrent()
    {
        return values[current];
    }
    
    private Camera GetNext()
    {
        current++;
        if (current >= values.Length)
            current = 0;
        return GetCurrent();
    }
    
    private Camera GetPrevious()
    {
        current--;
        if (current < 0)
            current = values.Length - 1;
        return GetCurrent();
    }

    private void Start()
    {
        cam1.enabled = true;
        cam2.enabled = false;
        cam3.enabled = false;
        cam4.enabled = false;
        cam5.enabled = false;
        // The array order sets the cycling order; cam6 is not disabled in this method, so it keeps
        // its scene setting until cycling reaches it.
        values = new Camera[] { cam1, cam2, cam3, cam4, cam5, cam6 };
        gameObject.GetComponent<Button>().onClick.AddListener(switchFunction);
    }

    void switchFunction()
    {
        // Disabling before the index moves makes sure the old camera, not the new one, is switched
        // off.
        GetCurrent().enabled = false;
        GetNext().enabled = true;
    }
}
