/*
 * Logs a fixed message whenever the EventSystem reports a pointer click on this object.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
public class onClick : MonoBehaviour,  IPointerClickHandler
{

    public void OnPointerClick(PointerEventData eventData)
    {
        Debug.Log("GameObject clicked!");
    }
}
