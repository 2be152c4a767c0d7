// The host's device stand-in and screen: turns input lines into input for the coming frames,
// runs the frames and prints what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// Turns command lines into a queue of one-frame device actions and plays them against the player.
/// Execute parses a line and enqueues closures. Step dequeues one closure and advances the player
/// by FrameTime only when it returns true, so screen and quit cost no frame. Positions are given in
/// GUI space, with y measured down from the top, and are flipped to device space, with y measured
/// up from the bottom, before they reach Device. Screen renders the controls drawn in the last
/// frame, plus the avatars, texts and cameras, as plain text.
/// </summary>
public class Host
{
    /// <summary>
    /// Seconds passed to each Player.Frame; 0.02 s makes 50 frames a second, and Program uses the
    /// same value to pace real time.
    /// </summary>
    public const float FrameTime = 0.02f;

    // Each step sets the device for one frame; a step that returns false runs no frame.
    private readonly Queue<Func<bool>> steps = new Queue<Func<bool>>();

    /// <summary>
    /// Only a quit step sets this; the main loop stops once it is true.
    /// </summary>
    public bool Quit { get; private set; }

    /// <summary>
    /// Program reads no new line while this is true, so the steps of two lines never mix.
    /// </summary>
    public bool Busy
    {
        get { return steps.Count > 0; }
    }

    public void Start()
    {
        // Registering first makes the builders exist before LoginScreen is loaded by name.
        Scenes.Register();
        Player.LoadFirstScene("LoginScreen");
    }

    // Runs the next step, or an idle frame when there is none.
    public void Step()
    {
        // With an empty queue the frame still runs, so game time keeps passing while idle.
        bool frame = true;
        if (steps.Count > 0)
        {
            // The step sets device state before the frame reads it; false means the step only
            // printed or set a flag.
            frame = steps.Dequeue()();
        }
        if (frame)
        {
            Player.Frame(FrameTime);
        }
    }

    // Runs the steps of one input line to their end.
    public void Run(string line)
    {
        Execute(line);
        // Busy is checked again after each step, so steps that other steps enqueue (a press queues
        // its own release) are run too.
        while (Busy)
        {
            Step();
        }
    }

    public void Execute(string line)
    {
        // Splitting on spaces with empties removed turns "  click 10 20 " into
        // ["click","10","20"]; a blank line gives no words and nothing is queued.
        string[] w = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0)
        {
            return;
        }
        switch (w[0])
        {
            case "click":
                Tap(new Vector2(F(w[1]), F(w[2])));
                break;
            case "press":
                // Keeps everything after "press " so names with spaces survive; "press Log in"
                // looks for "Log in".
                Press(line.Trim().Substring(6).Trim());
                break;
            case "touch":
                Touch(w);
                break;
            case "drag":
                // Without a frame count the drag takes 10 frames.
                Drag(new Vector2(F(w[1]), F(w[2])), new Vector2(F(w[3]), F(w[4])), w.Length > 5 ? I(w[5]) : 10);
                break;
            case "key":
                // The key name matches KeyCode case-insensitively; the key is held for the count
                // (default 1), then released on a step that runs no frame.
                Hold(w.Length > 2 ? I(w[2]) : 1, () => Device.SetKey(Key(w[1]), true), () => Device.SetKey(Key(w[1]), false));
                break;
            case "axis":
                Hold(w.Length > 3 ? I(w[3]) : 1, () => Device.SetAxis(w[1], F(w[2])), () => Device.SetAxis(w[1], 0));
                break;
            case "type":
                // "type" is five characters and "type " six, so Substring(5) drops the command and
                // its space; "type" alone types an empty string.
                string text = line.Trim().Length > 5 ? line.Trim().Substring(5) : string.Empty;
                steps.Enqueue(() => { Device.Type(text); return true; });
                break;
            case "enter":
                steps.Enqueue(() => { Device.Type("\n"); return true; });
                break;
            case "wait":
                // Nothing is held, and the release step runs no frame, so exactly N frames pass.
                Hold(w.Length > 1 ? I(w[1]) : 1, () => { }, () => { });
                break;
            case "screen":
                // Runs no frame, so the text shows the state after the last frame that ran.
                steps.Enqueue(() => { Console.Write(Screen()); return false; });
                break;
            case "quit":
                steps.Enqueue(() => { Quit = true; return false; });
                break;
            default:
                // An unknown command prints usage and queues nothing.
                Console.WriteLine("? " + line + "  (click X Y | press TEXT | touch FRAMES X Y [X Y..] [move DX DY] | drag X1 Y1 X2 Y2 [FRAMES] | key NAME [FRAMES] | axis NAME VALUE [FRAMES] | type TEXT | enter | wait [FRAMES] | screen | quit)");
                break;
        }
    }

    // A tap: the finger and the mouse button down for one frame, up the next. GUI coordinates.
    private void Tap(Vector2 gui)
    {
        // On a 600-pixel-high screen, GUI y = 50 becomes device y = 550.
        Vector2 pos = new Vector2(gui.x, UnityEngine.Screen.height - gui.y);
        steps.Enqueue(() => { Device.SetMouse(pos, true); Device.SetTouches(pos); return true; });
        steps.Enqueue(() => { Device.SetMouse(pos, false); Device.SetTouches(); return true; });
    }

    // Taps the middle of the last frame's control whose text, tooltip or style is the given one.
    private void Press(string name)
    {
        // The search runs when the step runs, not at parse time, so it sees the controls drawn by
        // the frames before it.
        steps.Enqueue(() =>
        {
            DrawnControl found = null;
            foreach (DrawnControl c in GUIFrame.Controls)
            {
                // The loop does not stop at a match, so the last matching control drawn wins.
                if (c.text == name || c.tooltip == name || c.style == name)
                {
                    found = c;
                }
            }
            if (found == null)
            {
                Console.WriteLine("press: no control \"" + name + "\" on the screen");
                // Nothing is pressed and no frame runs.
                return false;
            }
            // Middle of the rect, flipped: rect (100, 200, 80, 20) on a 600-high screen gives
            // (140, 390).
            Vector2 pos = new Vector2(found.rect.x + found.rect.width * 0.5f, UnityEngine.Screen.height - (found.rect.y + found.rect.height * 0.5f));
            Device.SetMouse(pos, true);
            Device.SetTouches(pos);
            // Queued from inside the step, so the release lands after any steps still queued; a
            // press line queues nothing else, so it comes on the next frame.
            steps.Enqueue(() => { Device.SetMouse(pos, false); Device.SetTouches(); return true; });
            return true;
        });
    }

    // touch FRAMES X Y [X Y ...] [move DX DY]: fingers held for FRAMES frames, moving each frame.
    private void Touch(string[] w)
    {
        int frames = I(w[1]);
        List<Vector2> fingers = new List<Vector2>();
        int i = 2;
        // Reads X Y pairs until "move" or until fewer than two words remain.
        for (; i + 1 < w.Length && w[i] != "move"; i += 2)
        {
            fingers.Add(new Vector2(F(w[i]), F(w[i + 1])));
        }
        // One move for all the fingers, or one a finger (a pinch).
        List<Vector2> deltas = new List<Vector2>();
        // Starts just after "move"; with no move, j already lies past the end and no deltas are
        // read.
        for (int j = i + 1; j + 1 < w.Length; j += 2)
        {
            deltas.Add(new Vector2(F(w[j]), F(w[j + 1])));
        }
        for (int f = 0; f < frames; f++)
        {
            Vector2[] at = new Vector2[fingers.Count];
            for (int k = 0; k < at.Length; k++)
            {
                // Finger k uses its own delta, or the last one when there are fewer deltas. At
                // frame f it is offset by delta × f: finger (100,100) with move 5 0 over 3 frames
                // is at x 100, 105, 110.
                Vector2 g = fingers[k] + (deltas.Count == 0 ? Vector2.zero : deltas[Math.Min(k, deltas.Count - 1)]) * f;
                at[k] = new Vector2(g.x, UnityEngine.Screen.height - g.y);
            }
            // A new array per frame, so each closure keeps its own positions; the mouse follows
            // the first finger.
            steps.Enqueue(() => { Device.SetMouse(at[0], true); Device.SetTouches(at); return true; });
        }
        // One last frame with the button up and no touches.
        steps.Enqueue(() => { Device.SetMouse(Vector2.zero, false); Device.SetTouches(); return true; });
    }

    // drag X1 Y1 X2 Y2 [FRAMES]: the mouse button pressed at X1, Y1, moved to X2, Y2 over FRAMES frames, released there.
    private void Drag(Vector2 from, Vector2 to, int frames)
    {
        // Queues frames + 2 steps. For f = 0..frames the button is down and moves linearly; at f =
        // frames + 1 the fraction is capped at 1, so it releases at the end point. Ten frames give
        // 12 steps.
        for (int f = 0; f <= frames + 1; f++)
        {
            Vector2 g = from + (to - from) * Math.Min(1f, (float)f / frames);
            Vector2 pos = new Vector2(g.x, UnityEngine.Screen.height - g.y);
            bool down = f <= frames;
            steps.Enqueue(() => { Device.SetMouse(pos, down); return true; });
        }
    }

    private void Hold(int frames, Action press, Action release)
    {
        for (int f = 0; f < frames; f++)
        {
            steps.Enqueue(() => { press(); return true; });
        }
        // The release runs no frame; it takes effect on whatever frame runs next.
        steps.Enqueue(() => { release(); return false; });
    }

    public static string Screen()
    {
        StringBuilder s = new StringBuilder();
        s.AppendLine("--- screen: " + Application.loadedLevelName);
        foreach (DrawnControl c in GUIFrame.Controls)
        {
            // Boxes with neither text nor tooltip are left out as plain backgrounds.
            if (string.IsNullOrEmpty(c.text) && string.IsNullOrEmpty(c.tooltip) && c.kind == "Box")
            {
                continue;
            }
            s.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0} ({1:0},{2:0},{3:0},{4:0}) style={5} text=\"{6}\"{7}{8}{9}",
                c.kind, c.rect.x, c.rect.y, c.rect.width, c.rect.height, c.style, c.text,
                string.IsNullOrEmpty(c.tooltip) ? string.Empty : " tooltip=\"" + c.tooltip + "\"",
                string.IsNullOrEmpty(c.image) ? string.Empty : " image=\"" + c.image + "\"", c.on ? " on" : string.Empty));
        }
        foreach (GameObject go in Player.AllObjects)
        {
            // Avatars are told apart by their animate component. Each object prints at most one
            // line of this chain, since avatars are checked first, then enabled GUI texts, then
            // enabled cameras.
            if (go.GetComponent<AnimateMyAvatar>() != null || go.GetComponent<AnimateRemoteAvatar>() != null)
            {
                Transform tag = go.transform.FindChild("pCube1/AvatarName");
                Transform micro = go.transform.FindChild("pCube1/ControlVolume");
                // micro is "hidden" when the ControlVolume child is missing or inactive, the
                // texture's name when one is set, and "shown" otherwise.
                s.AppendLine(string.Format(CultureInfo.InvariantCulture, "avatar {0} tag=\"{1}\" at ({2:0.00}, {3:0.00}, {4:0.00}) heading {5:0} animation={6} micro={7}",
                    go.name, tag != null ? tag.GetComponent<TextMesh>().text : string.Empty,
                    go.transform.position.x, go.transform.position.y, go.transform.position.z,
                    go.transform.eulerAngles.y, go.animation.CurrentName,
                    micro != null && micro.gameObject.active ? (micro.renderer.material.mainTexture != null ? micro.renderer.material.mainTexture.name : "shown") : "hidden"));
                foreach (SoundVolume meter in go.GetComponentsInChildren<SoundVolume>())
                {
                    if (meter.enabled)
                    {
                        // The level printed is the y of the third UV of the meter's mesh.
                        s.AppendLine(string.Format(CultureInfo.InvariantCulture, "meter {0} level={1:0.00}", go.name, meter.GetComponent<MeshFilter>().mesh.uv[2].y));
                    }
                }
            }
            else if (go.guiText != null && go.guiText.enabled)
            {
                s.AppendLine("text " + go.name + " \"" + go.guiText.text + "\"");
            }
            else if (go.GetComponent<Camera>() != null && go.GetComponent<Camera>().enabled)
            {
                s.AppendLine(string.Format(CultureInfo.InvariantCulture, "camera {0} at ({1:0.00}, {2:0.00}, {3:0.00})",
                    go.name, go.transform.position.x, go.transform.position.y, go.transform.position.z));
            }
        }
        return s.ToString();
    }

    private static KeyCode Key(string name)
    {
        // Case-insensitive; a name that is no KeyCode throws.
        return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
    }

    private static float F(string s)
    {
        // Invariant culture, so decimals are always written with a dot.
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    private static int I(string s)
    {
        return int.Parse(s, CultureInfo.InvariantCulture);
    }
}
