/*
 * Collects up to ten typed characters from an on-screen keyboard and passes them to a one-shot
 * callback when Return is pressed or SendValue is called. If nothing was typed, a random string
 * from RngController is shown and sent in its place. ShowInput clears the text and shows the
 * panel; Hide either clears the animator's show flag or switches off the parent directly.
 */
using UnityEngine;
using UnityEngine.UI;

public class RandomInput : MonoBehaviour
{
    public delegate void ValueSelected(string value);
    public ValueSelected onValueSelected;

    public Text text;

    public string Value
    {
        get { return text.text; }
    }

    public Keyboard keyboard;
    public Animator animator;

    void Start()
    {
        keyboard.onButtonClick += OnKeyboardKeyDown;
        keyboard.returnAction += OnKeyboardReturn;
    }

    void OnDestroy()
    {
        keyboard.onButtonClick -= OnKeyboardKeyDown;
        keyboard.returnAction -= OnKeyboardReturn;
    }

    private void OnKeyboardKeyDown(string keyValue)
    {
        // Keys pressed after ten characters are ignored.
        if (text.text.Length < 10)
        {
            text.text += keyValue;
        }
    }

    private void OnKeyboardReturn()
    {
        SendValue();
    }

    public void ShowInput()
    {
        gameObject.SetActive(true);
        transform.parent.gameObject.SetActive(true);
        if (animator != null)
        {
            animator.SetBool("show", true);
        }
        // Each showing starts empty, so the random fallback applies unless the user types.
        text.text = "";
    }

    public void Hide(bool withAnimation = true)
    {
        if (withAnimation)
        {
            if (animator != null)
            {
                animator.SetBool("show", false);
            }
            else
            {
                // Without an animator there is no hide animation, so the parent is switched off at
                // once.
                transform.parent.gameObject.SetActive(false);
            }
        }
        else
        {
            transform.parent.gameObject.SetActive(false);
        }
    }

    public void SendValue()
    {
        string value = Value;

        if (string.IsNullOrEmpty(value))
        {
            // The length argument comes from Random.Range with int bounds, which excludes the
            // upper bound, so it lies from 0 to 999.
            value = RngController.GetRandomChars(Random.Range(0, 1000));
            text.text = value;
        }

        if (onValueSelected != null)
        {
            onValueSelected.Invoke(value);
            // Clearing the callback makes it fire at most once per assignment.
            onValueSelected = null;
        }

        Hide();
    }
}
