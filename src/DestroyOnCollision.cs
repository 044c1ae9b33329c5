/*
 * On any collision or trigger entry, removes either the whole GameObject or one component found by
 * its type name, and logs a warning when that component is absent.
 */
using UnityEngine;

public class DestroyOnCollision : MonoBehaviour
{
    [Tooltip("Check this to destroy the entire GameObject instead of just a component")]
    public bool destroyWholeObject = false;

    [Tooltip("Type of component to destroy (only if Destroy Whole Object is unchecked)")]
    public string componentType = "MeshRenderer";

    void OnCollisionEnter(Collision collision)
    {
        HandleDestruction();
    }

    void OnTriggerEnter(Collider other)
    {
        HandleDestruction();
    }

    void HandleDestruction()
    {
        if (destroyWholeObject)
        {
            Destroy(gameObject);
        }
        else
        {
            // GetComponent with a string returns null when no component of that name is attached,
            // for example after an earlier hit removed it, so later hits only log a warning.
            var component = GetComponent(componentType);
            if (component != null)
            {
                Destroy(component);
                Debug.Log($"Destroyed {componentType} component");
            }
            else
            {
                Debug.LogWarning($"Component {componentType} not found on {gameObject.name}");
            }
        }
    }
}
