using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Tab moves focus down and Shift+Tab moves it up. At either end, focus wraps to the opposite end.
/// </summary>
public class UITabBehavior : MonoBehaviour
{
    private EventSystem system;
    // Use this for initialization
    void Start()
    {
        system = EventSystem.current;
    }

    // Update is called once per frame
    void Update()
    {
        //check if there is something currently selected  and the user hit the tab key
        if (system.currentSelectedGameObject == null || !Input.GetKeyDown(KeyCode.Tab)) return;
        //Make sure what is currently selected is a selectable UI element
        Selectable current = system.currentSelectedGameObject.GetComponent<Selectable>();
        if (current == null) return;
        //new selectable object
        Selectable next;
        //determine if we look for the previous element or the next element
        bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        //based on if we are shifting we'll call one of the two functions
        next = shift ? current.FindSelectableOnUp() : current.FindSelectableOnDown();
        // Nothing in that direction, so walk the opposite way as far as possible, which wraps
        // focus around.
        if (next == null)
        { //didn't find one
            next = current;
            Selectable temp;
            if (shift) while ((temp = next.FindSelectableOnDown()) != null) next = temp;
            else while ((temp = next.FindSelectableOnUp()) != null) next = temp;
        }
        //Input Field
        InputField field = next.GetComponent<InputField>();
        // Input fields get a simulated click so they start editing instead of only showing as
        // highlighted.
        if (field != null)
        {
            //activate
            field.OnPointerClick(new PointerEventData(system));
        }
        //select it
        system.SetSelectedGameObject(next.gameObject);
    }
}
