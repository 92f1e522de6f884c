/*
 * Moves a tile toward a target each frame and reports when it arrives. MoveTo and its wrappers
 * store the target and a callback and raise StartMoving. Update then steps the position each
 * frame, and on arrival it snaps the rotation, clears isMoving, raises StopMoving and the per-call
 * callback, and sets stopMoving. An origin pose can be stored and returned to, and grabbability is
 * forwarded to the VRTK interactable.
 */
using System;
using UnityEngine;
using VRTK;

public class TileBehaviour : MonoBehaviour
{
    public short SideValue1;
    public short SideValue2;
    private Vector3 targetPos = Vector3.zero;
    private Quaternion targetRot = Quaternion.identity;
    private Vector3 originPos = Vector3.zero;
    private Quaternion originRot = Quaternion.identity;
    public bool stopMoving = false;
    [HideInInspector] public bool isMoving = false;
    /// <summary>
    /// This is a distance per frame, not per second, because MoveTile applies it without
    /// Time.deltaTime.
    /// </summary>
    private float _speed = 0.01f;

    public delegate void MoveEvent(GameObject src, Vector3 position);

    private Action<GameObject, Vector3> _onStopMoving;
    public event MoveEvent StopMoving;

    public event MoveEvent StartMoving;

    public void SetOrigin(Vector3 pos, Quaternion rot) {
        originPos = pos;
        originRot = rot;
    }

    public void SetOrigin()
    {
        originPos = gameObject.transform.position;
        originRot = gameObject.transform.rotation;
    }

    public void MoveTo(Vector3 newPos, Vector3 newRot, float speed = 0.01f, System.Action <GameObject, Vector3> onStopMoving = null)
    {
        targetPos = newPos;
        targetRot = Quaternion.Euler(newRot);
        isMoving = true;
        _speed = speed;
        // A later MoveTo replaces this callback, so a callback still pending from an earlier move
        // never fires.
        _onStopMoving = onStopMoving;
        StartMoving?.Invoke(gameObject, gameObject.transform.position);
    }

    public void MoveToward(Vector3 newPos, float speed = 0.01f, System.Action<GameObject, Vector3> onStopMoving = null)
    {
        // newPos is an offset from the current position here, and the current rotation is kept.
        MoveTo(transform.position + newPos, transform.rotation.eulerAngles, speed, onStopMoving);
    }

    public void MoveToward(Vector3 newPos, Vector3 newRot, float speed = 0.01f, System.Action<GameObject, Vector3> onStopMoving = null)
    {
        MoveTo(transform.position + newPos, newRot, speed, onStopMoving);
    }

    public void MoveTo(Vector3 newPos) {
        MoveTo(newPos, transform.rotation.eulerAngles, 0.01f);
    }

    public void ReturnToOrigin()
    {
        MoveTo(originPos, originRot.eulerAngles);
    }

    public bool IsGrabbable {
        // Needs a VRTK_InteractableObject on this object.
        get => GetComponent<VRTK_InteractableObject>().isGrabbable;
        set => GetComponent<VRTK_InteractableObject>().isGrabbable = value;
    }

    // Update is called once per frame
    void Update()
    {
        MoveTile();
    }

    private void MoveTile()
    {
        if (isMoving) {
            gameObject.transform.position = Vector3.MoveTowards(gameObject.transform.position, targetPos, _speed);
            // Exact equality works because MoveTowards returns the target itself once it is within
            // one step.
            if (gameObject.transform.position == targetPos) {
                // Rotation snaps only on arrival and is not interpolated during the move.
                gameObject.transform.rotation = targetRot;
                isMoving = false;
                StopMoving?.Invoke(gameObject, gameObject.transform.position);
                _onStopMoving?.Invoke(gameObject, gameObject.transform.position);
                stopMoving = true;
            }
        }
    }
}
