/*
 * Plays a slide-in animation each time the object is enabled. Slide-out plays the reverse
 * animation, then deactivates the parent after half a second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SlideBehaviour : MonoBehaviour
{

    private Animator anim;

    // Awake runs before the first OnEnable, so the first slide-in plays too.
    void Awake()
    {
        anim = GetComponent<Animator>();
    }

    public void OnEnable() {
        SlideIn();
    }

    public void SlideIn() {
        if (anim)
            anim.Play("SlideInAnimation");
    }

    public void SlideOut() {
        if (anim)
            StartCoroutine(AnimationRoutine());
    }

    /// <summary>
    /// The 0.5 second wait is fixed rather than read from the clip, and it is the parent that gets
    /// hidden, not this object.
    /// </summary>
    IEnumerator AnimationRoutine() {
        anim.Play("SlideOutAnimation");
        yield return new WaitForSeconds(0.5f);
        gameObject.transform.parent.gameObject.SetActive(false);
    }
}
