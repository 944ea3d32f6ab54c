/*
 * Repeating button: holdAction runs once on pointer down and then, while the pointer stays down,
 * again at a steady rate after an initial delay. holdTime reports how long the current press has
 * lasted.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HoldButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    float timer;
    float minHoldTime = 0.5f;
    float holdStepTime = 0.1f;
    bool pressed;

    public System.Action holdAction;

    public float holdTime;

    bool waitMinHoldTime;

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!pressed)
        {
            pressed = true;

            waitMinHoldTime = true;

            timer = 0;
            holdTime = 0;

            if (holdAction != null)
                holdAction();
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (pressed)
        {
            pressed = false;
        }
    }

    void Update()
    {
        // Timing example: a press at 0 s fires once. When timer passes 0.5 s the wait ends, but
        // timer is not reset, so the next frame already exceeds 0.1 s and fires. After that it
        // fires each time another 0.1 s has passed. Steps follow frame time, so at most one call
        // runs per frame.
        if (pressed)
        {
            holdTime += Time.deltaTime;

            timer += Time.deltaTime;

            if (waitMinHoldTime)
            {
                if (timer > minHoldTime)
                {
                    waitMinHoldTime = false;
                }
            }
            else if (timer > holdStepTime)
            {
                timer = 0;

                if (holdAction != null)
                    holdAction();
            }
        }
    }
}
