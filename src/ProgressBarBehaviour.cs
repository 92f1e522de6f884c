/*
 * Drives an Image's fill amount as a percentage, mapping raw progress against MaxValue.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressBarBehaviour : MonoBehaviour
{
    private Image foregroundImage;
    public int MaxValue = 100;

    public int Value
    {
        // Reads 0 until Start has found the Image, and the cast to int truncates.
        get => foregroundImage != null ? (int) (foregroundImage.fillAmount * 100): 0;
        set
        {
            if (foregroundImage != null)
                foregroundImage.fillAmount = value / 100.0f;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        foregroundImage = gameObject.GetComponent<Image>();
        Value = 0;
    }

    public void UpdateProgress(int v) {
        // Integer division truncates: v 1 with MaxValue 3 gives 33, a fill of 0.33.
        Value = v * 100 / MaxValue;
    }
}
