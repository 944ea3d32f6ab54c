/*
 * Returns the UI graphics under the mouse for the canvas this component sits on, using its
 * GraphicRaycaster.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIRaycaster : MonoBehaviour
{
    GraphicRaycaster m_Raycaster;
    PointerEventData m_PointerEventData;
    EventSystem m_EventSystem;

    void Start()
    {
        m_Raycaster = GetComponent<GraphicRaycaster>();
        m_EventSystem = FindObjectOfType<EventSystem>();
    }

    public List<RaycastResult> Raycast()
    {
        // A fresh PointerEventData at the current mouse position is built on each call. Start must
        // have run first so that the raycaster and event system are set.
        m_PointerEventData = new PointerEventData(m_EventSystem);
        
        m_PointerEventData.position = Input.mousePosition;

        List<RaycastResult> results = new List<RaycastResult>();

        m_Raycaster.Raycast(m_PointerEventData, results);

        return results;
    }
}
