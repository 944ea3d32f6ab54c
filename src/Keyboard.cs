/*
 * An on-screen keyboard that reports each pressed key's character through onButtonClick and
 * toggles shift and a second signs layout.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Keyboard : MonoBehaviour
{
    public Action returnAction;
    public Action<string> onButtonClick;

    public Button returnButton;
    public Button shiftButton;
    public Button signsButton;
    public GameObject deafaultLayout;
    public GameObject singsLayout;

    /// <summary>
    /// Shift starts on, so keys that have a bigSign first type that sign.
    /// </summary>
    private bool shift = true;
    private bool signs;

    void Start()
    {
        returnButton.onClick.AddListener(Return);
        shiftButton.onClick.AddListener(Shift);
        signsButton.onClick.AddListener(Signs);
    }

    public void ButtonClick(KeyboardButton keyboardButton)
    {
        // A key with no bigSign always sends its smallSign, whatever the shift state.
        onButtonClick?.Invoke(string.IsNullOrEmpty(keyboardButton.bigSign)
            ? keyboardButton.smallSign
            : shift
                ? keyboardButton.bigSign
                : keyboardButton.smallSign);
    }

    private void Return()
    {
        returnAction?.Invoke();
    }

    private void Shift()
    {
        shift = !shift;

        // Only active child buttons are relabeled, since GetComponentsInChildren skips inactive
        // objects by default.
        foreach (var keyboardButton in GetComponentsInChildren<KeyboardButton>())
        {
            keyboardButton.Shift(shift);
        }
    }

    private void Signs()
    {
        signs = !signs;
        deafaultLayout.SetActive(!signs);
        singsLayout.SetActive(signs);
    }
}
