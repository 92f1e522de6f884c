using UnityEngine;
using UnityEngine.EventSystems;

public class SensitivityBehaviour : MonoBehaviour
{
    public int referenceDPI = 100;
    public float referencePixelDrag = 8;

    /// <summary>
    /// Scales the drag threshold with screen density; at 200 DPI, 8 pixels becomes 16.
    /// </summary>
    void Awake()
    {
        // An unknown density reads 0 and is taken as the reference one.
        float screenDPI = Screen.dpi > 0 ? Screen.dpi : referenceDPI;
        EventSystem es = GetComponent<EventSystem>();
        if (es)
        {
            es.pixelDragThreshold = Mathf.RoundToInt((screenDPI / referenceDPI) * referencePixelDrag);
        }
    }
}
