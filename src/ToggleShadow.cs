/*
 * Shows the shadow object only while this object is disabled.
 */
using UnityEngine;

public class ToggleShadow : MonoBehaviour
{
    [SerializeField] private GameObject shadow;

    void OnEnable()
    {
        shadow.SetActive(false);
    }

    void OnDisable()
    {
        shadow.SetActive(true);
    }
}
