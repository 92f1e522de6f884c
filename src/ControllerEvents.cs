/*
 * Binds VRTK controller events to the scene's GameLogic. Grab and ungrab pass the grabbed object
 * on, the trigger press and the left hand's start-menu button become game actions, and handlers
 * are added in OnEnable and removed in OnDisable.
 */
using UnityEngine;
using VRTK;
public class ControllerEvents : MonoBehaviour
{
    [SerializeField]
    private GameObject     movableHand;
    [SerializeField]
    private GameObject     staticHand;

    private GameLogic          gameLogic;
    private void OnEnable()
    {
        // GameLogic is looked up by object name on each enable; if that object is absent,
        // gameLogic keeps its earlier value, null on first enable, and the handlers below would
        // then fail.
        GameObject      gameLogicObject = GameObject.Find("GameLogicObject");

        if (gameLogicObject != null)
            gameLogic = gameLogicObject.GetComponent<GameLogic>();
        GetComponent<VRTK_InteractGrab>().ControllerStartGrabInteractableObject += new ObjectInteractEventHandler(StartGrabInteractableObject);
        GetComponent<VRTK_InteractGrab>().ControllerUngrabInteractableObject += new ObjectInteractEventHandler(UngrabInteractableObject);
        GetComponent<VRTK_ControllerEvents>().TriggerPressed += new ControllerInteractionEventHandler(DoTriggerPressed);
        GetComponent<VRTK_ControllerEvents>().TriggerReleased += new ControllerInteractionEventHandler(DoTriggerReleased);
        GetComponent<VRTK_ControllerEvents>().StartMenuPressed += new ControllerInteractionEventHandler(OnStartMenuPressed);

        // The movable hand starts hidden every time the controller is enabled.
        movableHand.SetActive(false);

        // The pointer is switched on together with the handlers.
        GetComponent<VRTK_Pointer>().enabled = true;
    }

    private void OnDisable()
    {
        // The handlers come off again, so the next OnEnable does not add them twice.
        GetComponent<VRTK_InteractGrab>().ControllerStartGrabInteractableObject -= new ObjectInteractEventHandler(StartGrabInteractableObject);
        GetComponent<VRTK_InteractGrab>().ControllerUngrabInteractableObject -= new ObjectInteractEventHandler(UngrabInteractableObject);
        GetComponent<VRTK_ControllerEvents>().TriggerPressed -= new ControllerInteractionEventHandler(DoTriggerPressed);
        GetComponent<VRTK_ControllerEvents>().TriggerReleased -= new ControllerInteractionEventHandler(DoTriggerReleased);
        GetComponent<VRTK_ControllerEvents>().StartMenuPressed -= new ControllerInteractionEventHandler(OnStartMenuPressed);
    }

    private void OnStartMenuPressed(object sender, ControllerInteractionEventArgs e)
    {
        // Only the left controller's menu button toggles the menu; the right one is ignored.
        if (e.controllerReference.hand == SDK_BaseController.ControllerHand.Left)
        {
            gameLogic.ToggleMenu();
        }
    }

    private void UngrabInteractableObject(object sender, ObjectInteractEventArgs e)
    {
        // GameLogic receives the object being released.
        gameLogic.EndGrabbing(e.target);
    }

    private void StartGrabInteractableObject(object sender, ObjectInteractEventArgs e)
    {
        // GameLogic receives the object being grabbed.
        gameLogic.StartGrabbing(e.target);
    }

    private void DoTriggerReleased(object sender, ControllerInteractionEventArgs e)
    {
    }
    private void DoTriggerPressed(object sender, ControllerInteractionEventArgs e)
    {
        // Every trigger press is passed on; the release handler does nothing.
        gameLogic.TriggerPressed();
    }

}
