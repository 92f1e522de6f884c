// Stand-in for the VR toolkit (VRTK): the components the scripts use; grabs, releases, the trigger and the menu button are raised by the host.
using UnityEngine;

namespace VRTK
{
    public class SDK_BaseController
    {
        public enum ControllerHand
        {
            None, Left, Right
        }
    }

    public class VRTK_ControllerReference
    {
        public SDK_BaseController.ControllerHand hand;
    }

    public struct ObjectInteractEventArgs
    {
        public GameObject target;
    }

    public struct ControllerInteractionEventArgs
    {
        public VRTK_ControllerReference controllerReference;
    }

    public delegate void ObjectInteractEventHandler(object sender, ObjectInteractEventArgs e);

    public delegate void ControllerInteractionEventHandler(object sender, ControllerInteractionEventArgs e);

    public class VRTK_InteractableObject : MonoBehaviour
    {
        public bool isGrabbable = true;
    }

    public class VRTK_Pointer : MonoBehaviour
    {
    }

    public class VRTK_InteractTouch : MonoBehaviour
    {
        public GameObject customColliderContainer;
    }

    public class VRTK_InteractGrab : MonoBehaviour
    {
        public event ObjectInteractEventHandler ControllerStartGrabInteractableObject;
        public event ObjectInteractEventHandler ControllerUngrabInteractableObject;
        private GameObject grabbed;

        public GameObject GrabbedObject => grabbed;

        // Only an active object whose VRTK_InteractableObject is enabled and grabbable can be grabbed.
        public bool Grab(GameObject target)
        {
            VRTK_InteractableObject io = target.GetComponent<VRTK_InteractableObject>();
            if (grabbed != null || !target.activeInHierarchy || io == null || !io.enabled || !io.isGrabbable)
            {
                return false;
            }
            grabbed = target;
            ControllerStartGrabInteractableObject?.Invoke(this, new ObjectInteractEventArgs { target = target });
            return true;
        }

        public GameObject Ungrab()
        {
            GameObject target = grabbed;
            grabbed = null;
            if (target != null)
            {
                ControllerUngrabInteractableObject?.Invoke(this, new ObjectInteractEventArgs { target = target });
            }
            return target;
        }
    }

    public class VRTK_ControllerEvents : MonoBehaviour
    {
        public SDK_BaseController.ControllerHand hand;
        public event ControllerInteractionEventHandler TriggerPressed;
        public event ControllerInteractionEventHandler TriggerReleased;
        public event ControllerInteractionEventHandler StartMenuPressed;

        private ControllerInteractionEventArgs Args => new ControllerInteractionEventArgs { controllerReference = new VRTK_ControllerReference { hand = hand } };

        /// <summary>
        /// Raises TriggerPressed and then TriggerReleased in one call, with no frame between; VRTK
        /// raises each when the controller's trigger actually goes down or up.
        /// </summary>
        public void PressTrigger()
        {
            TriggerPressed?.Invoke(this, Args);
            TriggerReleased?.Invoke(this, Args);
        }

        public void PressMenu()
        {
            StartMenuPressed?.Invoke(this, Args);
        }
    }
}
