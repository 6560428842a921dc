/*
 * The pointer callbacks that UIRoot attaches to an object. Each event that reaches the object calls
 * its callback, if one is set, with the pointer event and the stored args.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class PEListener : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler,
    IPointerDownHandler, IPointerUpHandler, IDragHandler
{
    public Action<PointerEventData, object[]> onEnter;
    public Action<PointerEventData, object[]> onExit;
    public Action<PointerEventData, object[]> onClick;
    public Action<PointerEventData, object[]> onClickDown;
    public Action<PointerEventData, object[]> onClickUp;
    public Action<PointerEventData, object[]> onDrag;

    public object[] args;

    public void OnPointerEnter(PointerEventData eventData)
    {
        onEnter?.Invoke(eventData, args);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        onExit?.Invoke(eventData, args);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        onClick?.Invoke(eventData, args);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        onClickDown?.Invoke(eventData, args);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        onClickUp?.Invoke(eventData, args);
    }

    public void OnDrag(PointerEventData eventData)
    {
        onDrag?.Invoke(eventData, args);
    }
}
