/*
 * Wraps an InputField: it focuses the field on enable when activateOnEnable is set and raises
 * onSubmit with the field's text when Return is pressed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(InputField))]
public class InputFieldController : MonoBehaviour
{
    public Action<string> onSubmit;

    public InputField inputField;

    public string Text
    {
        get { return inputField.text; }
        set { inputField.text = value; }
    }

    public bool activateOnEnable = true;

    private bool wasFocused;

    void OnEnable()
    {
        if (activateOnEnable)
        {
            inputField.ActivateInputField();
        }
    }

    private void Update()
    {
        // Focus is taken from the previous frame and stored after this check, so a Return that
        // ends editing in this frame still submits.
        if (wasFocused && Input.GetKeyDown(KeyCode.Return))
        {
            this.Submit();
        }

        wasFocused = this.inputField.isFocused;
    }

    public void Submit()
    {
        this.onSubmit?.Invoke(this.inputField.text);
    }
}
