// The start: loads a scene, then reads typed commands in place of the pointer and the VR controllers, one frame after each.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VRTK;

/// <summary>
/// Keeps no state of its own: every command finds its objects by name in the live scene, so the
/// same command can act differently once a frame has changed what is active.
/// </summary>
public static class Program
{
    /// <summary>
    /// Builds the scene named by the first argument, or MenuScene when none is given, and runs one
    /// frame before the first prompt. The loop ends on a typed quit, at end of input, or when the
    /// engine reports a quit request.
    /// </summary>
    public static int Main(string[] args)
    {
        Scenes.Register();
        Engine.LoadScene(args.Length > 0 ? args[0] : "MenuScene");
        Engine.Frame();
        Console.WriteLine("Scene " + Engine.ActiveScene + " loaded. Commands: click, type, toggle, grab, release, trigger, menu, frames, look, quit.");
        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            if (line.Trim() == "quit")
            {
                break;
            }
            Run(line);
        }
        return 0;
    }

    // Runs one typed command, then one frame (frames N runs N).
    public static void Run(string line)
    {
        // Split keeps at most three words, so the third holds the rest of the line with its
        // spaces: "type nameInput Ann Lee" gives the field the text "Ann Lee". A missing word
        // makes the indexing throw, and the catch below prints that as an error.
        string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return;
        }
        try
        {
            // Every known command is followed by one frame; only frames sets its own count, so
            // "frames 0" runs none.
            int frames = 1;
            switch (words[0])
            {
                case "click":
                    Click(Object(words[1]), words.Length > 2 ? words[2] : null);
                    break;
                case "type":
                    // With no third word the field is cleared.
                    Object(words[1]).GetComponent<InputField>().text = words.Length > 2 ? words[2] : "";
                    Console.WriteLine(words[1] + " = " + (words.Length > 2 ? words[2] : ""));
                    break;
                case "toggle":
                    // Any word but "on" turns the toggle off.
                    Object(words[1]).GetComponent<Toggle>().isOn = words[2] == "on";
                    Console.WriteLine(words[1] + " " + words[2]);
                    break;
                case "grab":
                    GameObject tile = Object(words[1]);
                    Console.WriteLine(Controller(SDK_BaseController.ControllerHand.Right).GetComponent<VRTK_InteractGrab>().Grab(tile) ? "grabbed " + tile.name : "cannot grab " + tile.name);
                    break;
                case "release":
                    Release(words);
                    break;
                case "trigger":
                    Controller(SDK_BaseController.ControllerHand.Right).PressTrigger();
                    Console.WriteLine("trigger pressed");
                    break;
                case "menu":
                    Controller(SDK_BaseController.ControllerHand.Left).PressMenu();
                    Console.WriteLine("menu button pressed");
                    break;
                case "frames":
                    frames = int.Parse(words[1]);
                    Console.WriteLine(frames + " frames");
                    break;
                case "look":
                    Console.Write(Look());
                    break;
                default:
                    Console.WriteLine("unknown command: " + words[0]);
                    // An unknown command returns before the frame loop, so no frame passes.
                    return;
            }
            // Stops early once a frame asks to quit, leaving the rest of the count unrun.
            for (int i = 0; i < frames && !Engine.QuitRequested; i++)
            {
                Engine.Frame();
            }
        }
        catch (Exception e)
        {
            // Methods called through reflection in Click throw wrapped in
            // TargetInvocationException, and the inner exception carries the message worth
            // printing.
            Console.WriteLine("error: " + (e is TargetInvocationException ? e.InnerException : e).Message);
        }
    }

    private static GameObject Object(string name)
    {
        // GameObject.Find sees only active objects, so a closed panel's children can't be named
        // until the panel is open.
        GameObject g = GameObject.Find(name);
        if (g == null)
        {
            throw new ArgumentException("no active object " + name);
        }
        return g;
    }

    private static VRTK_ControllerEvents Controller(SDK_BaseController.ControllerHand hand)
    {
        // First throws when no controller of that hand exists, as in a scene built without
        // controllers; Run prints it as an error.
        return UnityEngine.Object.FindObjectsOfType(typeof(VRTK_ControllerEvents)).Cast<VRTK_ControllerEvents>().First(c => c.hand == hand);
    }

    // A pointer click: the named method of a component of the object, or its button's onClick, or its click handler.
    private static void Click(GameObject g, string method)
    {
        // Looks only for parameterless methods, public or not, and takes the first component, in
        // GetComponents order, that has one.
        if (method != null)
        {
            foreach (Component c in g.GetComponents<Component>())
            {
                MethodInfo m = c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (m != null)
                {
                    Console.WriteLine("click " + g.name + "." + method);
                    object result = m.Invoke(c, null);
                    // A method returning IEnumerator is a coroutine, which does nothing until it
                    // is started on the component it came from.
                    if (result is IEnumerator routine)
                    {
                        ((MonoBehaviour)c).StartCoroutine(routine);
                    }
                    return;
                }
            }
            throw new ArgumentException(g.name + " has no method " + method);
        }
        Button button = g.GetComponent<Button>();
        if (button != null)
        {
            // A disabled button is reported and left unclicked, as it would be for a real pointer.
            Console.WriteLine(button.interactable ? "click " + g.name : g.name + " is not interactable");
            if (button.interactable)
            {
                button.onClick.Invoke();
            }
            return;
        }
        IPointerClickHandler handler = g.GetComponent<IPointerClickHandler>();
        if (handler == null)
        {
            throw new ArgumentException(g.name + " takes no click");
        }
        Console.WriteLine("click " + g.name);
        // The handler gets an empty event, with no pointer position or button set.
        handler.OnPointerClick(new PointerEventData());
    }

    // Lets the grabbed tile go, moved first over the table to X Z when they are given.
    private static void Release(string[] words)
    {
        VRTK_InteractGrab grab = Controller(SDK_BaseController.ControllerHand.Right).GetComponent<VRTK_InteractGrab>();
        GameObject tile = grab.GrabbedObject;
        if (tile == null)
        {
            Console.WriteLine("nothing grabbed");
            return;
        }
        if (words.Length > 1)
        {
            // words holds at most three entries, so X and Z arrive as words[1] and words[2];
            // joining and splitting again gives them as separate strings. With only X given,
            // reading xz[1] throws and Run prints the error. Invariant culture reads "0.1" the
            // same on any locale.
            string[] xz = string.Join(" ", words.Skip(1)).Split(' ');
            // The height 0.85 is 0.1 above the 0.75 of the table's corner points in GameScene.
            tile.transform.position = new Vector3(float.Parse(xz[0], CultureInfo.InvariantCulture), 0.85f, float.Parse(xz[1], CultureInfo.InvariantCulture));
        }
        grab.Ungrab();
        Console.WriteLine("released " + tile.name + " at " + tile.transform.position);
    }

    // The active scene, its open panels with their texts, the open dialog, and in GameScene the status and each tile's place.
    public static string Look()
    {
        List<string> lines = new List<string> { "scene: " + Engine.ActiveScene };
        // Both scene builders tag their canvas, so either scene is described from its canvas down.
        GameObject canvas = GameObject.FindGameObjectWithTag("Canvas");
        if (canvas != null)
        {
            Describe(canvas.transform, "", lines);
        }
        GameObject logicObject = GameObject.Find("GameLogicObject");
        if (logicObject != null)
        {
            GameLogic logic = logicObject.GetComponent<GameLogic>();
            // Field reads GameLogic's fields by name, public or private; if a name is not found,
            // GetField returns null and this line throws.
            lines.Add("status: " + logic.status + ", my turn: " + Field<bool>(logic, "myTurn") + ", ends: " + Field<int>(logic, "valueFirst") + " " + Field<int>(logic, "valueLast") + ", score: " + Field<int>(logic, "myScore") + "-" + Field<int>(logic, "opponentScore"));
            List<GameObject> placed = new List<GameObject>();
            foreach (string place in new[] { "myTiles", "opponentTiles", "tableTiles", "tiles" })
            {
                List<GameObject> tiles = Field<List<GameObject>>(logic, place);
                // The fourth list, tiles, is labelled as the boneyard.
                string label = place == "myTiles" ? "my rack" : place == "opponentTiles" ? "CPU rack" : place == "tableTiles" ? "table" : "boneyard";
                // Tile names are Tile_XY, so Substring(5) leaves the pips: Tile_36 prints as 36.
                // Inactive tiles are still listed, marked (hidden).
                lines.Add(label + " (" + tiles.Count + "): " + string.Join(" ", tiles.Select(t => t.name.Substring(5) + (t.activeSelf ? "" : "(hidden)"))));
                placed.AddRange(tiles);
            }
            // Tiles in the full set but in none of the four lists count as out of play; the t test
            // drops entries whose objects were destroyed.
            List<GameObject> others = Field<List<GameObject>>(logic, "tileObjets").Where(t => t && !placed.Contains(t)).ToList();
            lines.Add("out of play (" + others.Count + "): " + string.Join(" ", others.Select(t => t.name.Substring(5))));
        }
        return string.Join(Environment.NewLine, lines) + Environment.NewLine;
    }

    private static void Describe(Transform t, string indent, List<string> lines)
    {
        // Walks the direct children in order; an inactive child is skipped together with
        // everything under it.
        foreach (Transform child in Enumerable.Range(0, t.childCount).Select(t.GetChild))
        {
            GameObject g = child.gameObject;
            if (!g.activeSelf)
            {
                continue;
            }
            // Takes the first Text on the object or below it, else its own TMP text, else an input
            // field's text.
            string text = g.GetComponentInChildren<Text>()?.text ?? g.GetComponent<TMP_Text>()?.text ?? g.GetComponent<InputField>()?.text;
            Toggle toggle = g.GetComponent<Toggle>();
            Button button = g.GetComponent<Button>();
            string state = toggle != null ? (toggle.isOn ? " [on]" : " [off]") : button != null ? (button.interactable ? " [button]" : " [button, disabled]") : "";
            // A container is an object with children that is neither toggle nor button; it prints
            // by name only and its children are described one level deeper.
            bool container = child.childCount > 0 && toggle == null && button == null;
            // Text that only repeats the object's name is dropped. Buttons made in Scenes carry a
            // Label child whose text is their own name, so they print as "okButton [button]".
            text = container || text == g.name ? null : text;
            // Objects with nothing to show are left out, except panels, which are listed even when
            // they are empty.
            if (container || !string.IsNullOrEmpty(text) || state != "" || g.name.EndsWith("Panel"))
            {
                lines.Add(indent + g.name + (string.IsNullOrEmpty(text) ? "" : ": " + text) + state);
            }
            if (container)
            {
                Describe(child, indent + "  ", lines);
            }
        }
    }

    private static T Field<T>(object o, string name)
    {
        // A wrong T throws an invalid cast here.
        return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
    }
}
