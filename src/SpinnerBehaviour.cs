using UnityEngine;

public class SpinnerBehaviour : MonoBehaviour
{
    public bool spinning = false;
    /// <summary>
    /// Degrees per second, so 300 gives one full turn every 1.2 seconds.
    /// </summary>
    public float speed = 300.0f;

    // Update is called once per frame
    void Update()
    {
        if (spinning)
            transform.Rotate(Vector3.back, speed * Time.deltaTime);
    }
}
