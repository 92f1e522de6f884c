/*
 * Hides its own GameObject on any pointer click that reaches it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ModalBackController : MonoBehaviour, IPointerClickHandler
{

    public void OnPointerClick(PointerEventData eventData)
    {
        gameObject.SetActive(false);
    }
}
