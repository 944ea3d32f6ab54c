/*
 * Top banner that shows a text for about three seconds and then plays its hide animation.
 */
using UnityEngine;
using UnityEngine.UI;

public class TopNotification : MonoBehaviour
{
    public Text text;

    float timer;
    float showTime = 3;

    public void ShowNotification(string text)
    {
        this.text.text = text;
        gameObject.SetActive(true);
        enabled = true;
        timer = 0;
        GetComponent<Animator>().SetBool("show", true);
    }

    public void Hide()
    {
        GetComponent<Animator>().SetBool("show", false);
    }

    private void Update()
    {
        // Counts the time since ShowNotification, then hides the banner and disables the
        // component, so counting stops until the next notification enables it again. The object
        // itself is deactivated by OnHideAnimationEnd.
        timer += Time.deltaTime;

        if (timer > showTime)
        {
            Hide();
            enabled = false;
        }
    }

    void OnHideAnimationEnd()
    {
        gameObject.SetActive(false);
    }
}
