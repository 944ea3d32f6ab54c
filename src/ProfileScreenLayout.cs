/*
 * Runs every frame, in the editor too, and shows the full registration button only for status 1
 * once user data has a non-zero id.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ProfileScreenLayout : MonoBehaviour
{
    [SerializeField] private GameObject fullRegistraionButton;

    private void Update()
    {
        SetupLayout();
    }

    private void SetupLayout()
    {
        if (UserDataManager.Instance.id != 0)
        {
            fullRegistraionButton.SetActive(UserDataManager.Instance.status == 1);
        }
    }
}
