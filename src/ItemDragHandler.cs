/*
 * Lets a UI item follow the mouse while dragged, puts it back at its start position and parent
 * when the drag ends, then raises OnItemDropped for listeners.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class ItemDragHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public event Action OnItemDropped;

    Vector3 startPosition;
    Transform originalParent;

    public void OnBeginDrag(PointerEventData eventData)
    {
        startPosition = transform.position;
        originalParent = transform.parent;
        // Reparenting to the root draws the item above its siblings. Disabling blocksRaycasts lets
        // the pointer reach targets under it, and this needs a CanvasGroup on the object.
        transform.SetParent(transform.root);
        GetComponent<CanvasGroup>().blocksRaycasts = false;
    }

    public void OnDrag(PointerEventData eventData)
    {
        transform.position = Input.mousePosition;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        GetComponent<CanvasGroup>().blocksRaycasts = true;
        transform.SetParent(originalParent);
        transform.position = startPosition;
        OnItemDropped?.Invoke();
    }
}
