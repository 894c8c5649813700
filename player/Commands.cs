// The player's commands (one a line) and its entry point: frames, UI calls, touches, keys and a text view of the screen.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Turns each script line into engine input or a printout: touches, keys and device rotation are
/// written into Input or ARDevice and then at least one engine frame is stepped so the game sees
/// them, while show prints the game state as plain text to the writer given at construction.
/// </summary>
public class Commands
{
    /// <summary>
    /// Parsing and formatting go through the invariant culture, so "0.5" reads and prints with a
    /// dot on every machine.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    private readonly Game _game;
    private readonly TextWriter _out;

    public Commands(Game game, TextWriter output = null)
    {
        _game = game;
        // With no writer given, all output goes to the console.
        _out = output ?? Console.Out;
    }

    /// <summary>Runs one command line; false once the program should end (quit, or the game quit).</summary>
    public bool Run(string line)
    {
        // A null separator array splits on any whitespace, and RemoveEmptyEntries drops runs of
        // spaces, so "drag  1 2" yields three words. Blank lines and lines starting with # return
        // true without being echoed.
        string[] a = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0 || a[0].StartsWith("#")) return true;
        // Each command is echoed with "> " before its own output, so a transcript shows which line
        // produced what.
        _out.WriteLine("> " + line.Trim());
        switch (a[0])
        {
            // Arguments are read by position: "wait 1.5" hands 1.5 seconds to EngineLoop.Run.
            case "wait": EngineLoop.Run(F(a[1])); break;
            // Steps one frame per count and stops early once the game has quit, so "frames 3"
            // steps at most three frames.
            case "frames": for (int i = int.Parse(a[1]); i > 0 && !Application.HasQuit; i--) EngineLoop.Step(); break;
            case "call": Call(a[1], a.Skip(2).ToArray()); break;
            // drag x1 y1 x2 y2 [seconds] takes 0.5 s by default. tap is a zero-second drag in
            // place, which gives only a Began frame and an Ended frame.
            case "drag": Drag(new Vector2(F(a[1]), F(a[2])), new Vector2(F(a[3]), F(a[4])), a.Length > 5 ? F(a[5]) : 0.5f); break;
            case "tap": Drag(new Vector2(F(a[1]), F(a[2])), new Vector2(F(a[1]), F(a[2])), 0f); break;
            // twist takes degrees and keeps the finger distance (factor 1). pinch takes a distance
            // factor and turns by 0 degrees. Both default to 0.5 s.
            case "twist": TwoFingers(F(a[1]), 1f, a.Length > 2 ? F(a[2]) : 0.5f); break;
            case "pinch": TwoFingers(0f, F(a[1]), a.Length > 2 ? F(a[2]) : 0.5f); break;
            // look pitch [yaw] sets the AR device's rotation with no roll, then steps one frame so
            // the game reads it.
            case "look": UnityEngine.XR.iOS.ARDevice.Rotation = Quaternion.Euler(F(a[1]), a.Length > 2 ? F(a[2]) : 0f, 0f); EngineLoop.Step(); break;
            case "key":
                // Enum.Parse without the ignore-case flag is case-sensitive, so the name must
                // match a KeyCode member exactly, such as "Space".
                var key = (KeyCode)Enum.Parse(typeof(KeyCode), a[1]);
                // The key is held down for one stepped frame and released on the next, two frames
                // in all.
                Input.SetKeyDown(key);
                EngineLoop.Step();
                Input.SetKeyUp(key);
                EngineLoop.Step();
                break;
            case "show": Show(); break;
            case "press": Press(a[1], a.Length > 2 ? a[2] : null); break;
            case "popup":
                // A frame is stepped only when MNPopup accepts the choice index. Otherwise the
                // index is reported back.
                if (MNPopup.Answer(int.Parse(a[1]))) EngineLoop.Step();
                else _out.WriteLine("no popup choice " + a[1]);
                break;
            // quit ends the loop at once. Every other command lets the loop go on until the game
            // itself has quit.
            case "quit": return false;
            default: _out.WriteLine("unknown command: " + a[0]); break;
        }
        return !Application.HasQuit;
    }

    private static float F(string s) => float.Parse(s, Inv);

    // A scene's button calls a public method on its target object, active or not.
    private void Call(string target, string[] args)
    {
        // The target is split at its last dot, so "MatchUI.ShowReady" gives the type name
        // "MatchUI" and the method "ShowReady". The type is matched by its short name only.
        int dot = target.LastIndexOf('.');
        string typeName = target.Substring(0, dot), methodName = target.Substring(dot + 1);
        // Searches every component under the scene root, inactive ones included. OrderBy is
        // stable, so the first active match wins, and an inactive one is used only when no active
        // one exists.
        Component obj = Scene.Root.GetComponentsInChildren<Component>(true)
            .Where(c => c.GetType().Name == typeName).OrderBy(c => c.gameObject.activeInHierarchy ? 0 : 1).FirstOrDefault();
        if (obj == null)
        {
            _out.WriteLine("no object of type " + typeName);
            return;
        }
        // Takes the first public method of that name whose required parameters fit the given count
        // and whose full parameter count is not below it. With M(int a, int b = 2), one or two
        // arguments match and three do not.
        MethodInfo method = obj.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public)
            .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Count(p => !p.HasDefaultValue) <= args.Length && m.GetParameters().Length >= args.Length);
        if (method == null)
        {
            _out.WriteLine($"no method {typeName}.{methodName} taking {args.Length} argument(s)");
            return;
        }
        // The given words are converted to each parameter's type in order. Parameters beyond them
        // take their declared default values.
        object[] values = method.GetParameters().Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
        try
        {
            method.Invoke(obj, values);
        }
        catch (TargetInvocationException e)
        {
            // Invoke wraps the method's own exception, so the inner one is printed, and the script
            // carries on.
            _out.WriteLine("Exception: " + e.InnerException);
        }
    }

    // A press on the active UI object whose path ends with PATH: its Button's listeners, or the named public method of the
    // nearest component above it that has one (the OnClick target a scene sets on a button).
    private void Press(string path, string methodName)
    {
        // PathOf joins names from the top object down, for example
        // "Scene/Canvas/MatchUI/readyText".
        static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
        // A match is either the full path or a suffix that starts right after a slash. So
        // "MatchUI/readyText" matches the path above, but "UI/readyText" does not. The first match
        // found is used.
        GameObject target = UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject)
            .FirstOrDefault(g => PathOf(g.transform) == path || PathOf(g.transform).EndsWith("/" + path));
        if (target == null)
        {
            _out.WriteLine("nothing to press at " + path);
            return;
        }
        Component owner = null;
        // Walks from the target up through its parents to the first component that has a public
        // parameterless method of that name. The loop does nothing when no method name is given.
        for (Transform t = target.transform; t != null && owner == null && methodName != null; t = t.parent)
            owner = t.GetComponents<Component>().FirstOrDefault(c => c.GetType().GetMethod(methodName, Type.EmptyTypes) != null);
        try
        {
            // With no method name, only the target's own Button is clicked. A target without a
            // Button does nothing and prints nothing.
            if (methodName == null) target.GetComponent<Button>()?.onClick.Invoke();
            else if (owner == null) _out.WriteLine("no " + methodName + " above " + path);
            else owner.GetType().GetMethod(methodName, Type.EmptyTypes).Invoke(owner, null);
        }
        catch (Exception e)
        {
            // A reflected call wraps the exception, so the inner one is printed when present. With
            // EngineLoop.RethrowExceptions set, the exception is also rethrown out of Run.
            _out.WriteLine("Exception: " + (e.InnerException ?? e));
            if (EngineLoop.RethrowExceptions) throw;
        }
    }

    /// <summary>
    /// Enum names parse case-insensitively ("red" or "Red"). Other types go through ChangeType with
    /// the invariant culture, so "1.5" becomes the float 1.5.
    /// </summary>
    private static object Convert(string s, Type type) =>
        type.IsEnum ? Enum.Parse(type, s, true) : System.Convert.ChangeType(s, type, Inv);

    // One finger: Began at the start, Moved in per-frame steps over the given seconds, Ended at the end.
    private static void Drag(Vector2 from, Vector2 to, float seconds)
    {
        // Each Touch call sets one touch and steps one frame, so a drag takes steps + 2 frames.
        Touch(from, Vector2.zero, TouchPhase.Began);
        // The number of frames that fit in the given time, with at least one: a 0.02 s frame time
        // gives 25 steps for 0.5 s.
        int steps = Mathf.Max(1, Mathf.RoundToInt(seconds / EngineLoop.FrameTime));
        Vector2 last = from;
        // The seconds > 0 guard skips every Moved frame for a tap.
        for (int i = 1; i <= steps && seconds > 0f; i++)
        {
            // Each point sits i/steps of the way along, so the last Moved frame lands exactly on
            // the end point. Each delta is the move since the previous frame.
            Vector2 p = Vector2.Lerp(from, to, (float)i / steps);
            Touch(p, p - last, TouchPhase.Moved);
            last = p;
        }
        // After the Moved frames, the Ended delta is zero. For a zero-second drag it is the whole
        // jump from start to end.
        Touch(to, to - last, TouchPhase.Ended);
    }

    private static void Touch(Vector2 position, Vector2 delta, TouchPhase phase)
    {
        Input.SetTouches(new Touch { position = position, deltaPosition = delta, phase = phase });
        EngineLoop.Step();
    }

    // Two fingers 200 px either side of the screen centre: the line between them turns by the degrees (anticlockwise) and
    // their distance grows by the factor, over the given seconds.
    private static void TwoFingers(float degrees, float factor, float seconds)
    {
        // Integer division: a 1081-pixel height gives a centre at 540.
        var centre = new Vector2(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2);
        int steps = Mathf.Max(1, Mathf.RoundToInt(seconds / EngineLoop.FrameTime));
        // Iterations run from 0 to steps + 1: Began at t = 0, Moved up to t = 1, then Ended with t
        // held at 1, so the fingers lift at their final pose.
        for (int i = 0; i <= steps + 1; i++)
        {
            float t = (float)Mathf.Min(i, steps) / steps, angle = degrees * t * Mathf.Deg2Rad;
            // Each finger sits at centre ± arm. "twist 90" ends with the fingers 200 px above and
            // below the centre, and "pinch 2" ends with them 400 px either side.
            Vector2 arm = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * (200f * Mathf.Lerp(1f, factor, t));
            TouchPhase phase = i == 0 ? TouchPhase.Began : i > steps ? TouchPhase.Ended : TouchPhase.Moved;
            // Both fingers share the phase, and no deltaPosition is set on these touches.
            Input.SetTouches(new Touch { position = centre - arm, phase = phase }, new Touch { position = centre + arm, phase = phase });
            EngineLoop.Step();
        }
    }

    /// <summary>Prints the match state, every tank, and the text of every active UI text.</summary>
    public void Show()
    {
        // With no current match, the listing falls back to the player and enemy tank lists.
        Match match = _game.CurrentMatch;
        Tank[] tanks = match?.tanks ?? _game.playerTanks.Concat(_game.enemyTanks).ToArray();
        if (SettingsScreen.IsShowing) _out.WriteLine("settings open");
        if (_game.missionScreen.gameObject.activeInHierarchy) _out.WriteLine($"mission list open, {_game.missionScreen.MissionGrid.childCount} buttons");
        if (_game.AR_MODE) ShowAR();
        if (match == null) _out.WriteLine("no match");
        else
        {
            Tank active = match.ActiveTank;
            _out.WriteLine($"match {match.CurrentState} round {match.round} turn {match.turnCount} score blue {match.playerScore} red {match.enemyScore}" +
                           (active != null ? $" active {Side(active)} {active.id}" : ""));
        }
        // Prints one row per active tank: side, id, board x and z, health, alive state, screen
        // position, support type, hits and a shielded flag. A tank with no support power prints an
        // empty type and zero hits.
        foreach (Tank t in tanks.Where(t => t.gameObject.activeInHierarchy))
            _out.WriteLine(string.Format(Inv, "  {0,-4} {1,2} pos ({2:0.00}, {3:0.00}) health {4,3} {5} screen {6} power {7} {8:0.00}{9}", Side(t), t.id,
                (float)t.position.x, (float)t.position.z, t.currentHealth, t.dead ? "dead" : "alive", Screen(t),
                t.supportPower?.supportType, (float)(t.supportPower?.hits ?? JaldaFen.Fixed.Zero), t.shielded ? " shielded" : ""));
        // The null check drops destroyed obstacles, which Unity's equality reports as null.
        // Obstacles with hits above zero are counted as standing, and the rest are named as
        // destroyed.
        var obstacles = ObstacleManager.Obstacles.Where(o => o != null && o.gameObject.activeInHierarchy).ToList();
        _out.WriteLine($"  obstacles {obstacles.Count(o => o.hits > 0)} standing" +
                       string.Concat(obstacles.Where(o => o.hits <= 0).Select(o => " " + o.name + ":destroyed")));
        ShowItems();
        // Collects both legacy Text and TextMeshPro texts, skips empty ones, and prints each under
        // its object's name.
        var texts = UnityEngine.Object.FindObjectsOfType<Text>().Select(t => (t.name, t.text))
            .Concat(UnityEngine.Object.FindObjectsOfType<TMP_Text>().Select(t => (t.name, t.text)))
            .Where(t => !string.IsNullOrEmpty(t.text));
        foreach (var (name, text) in texts) _out.WriteLine($"  text {name}: {text}");
        ShowHint();
    }

    // Support-power items, item drops and their plane, the air drop and its power-ups: type and board position.
    private void ShowItems()
    {
        // Casting to Component lets the five found sets be joined. They are then printed one line
        // per type name, with each object's world position.
        var items = UnityEngine.Object.FindObjectsOfType<SupportPowerItem>().Cast<Component>().Concat(UnityEngine.Object.FindObjectsOfType<ItemDrop>())
            .Concat(UnityEngine.Object.FindObjectsOfType<ItemDropPlane>()).Concat(UnityEngine.Object.FindObjectsOfType<AirDrop>()).Concat(UnityEngine.Object.FindObjectsOfType<PowerUp>());
        foreach (var group in items.GroupBy(c => c.GetType().Name))
            _out.WriteLine("  " + group.Key + string.Concat(group.Select(c =>
                string.Format(Inv, " ({0:0.0}, {1:0.0}, {2:0.0})", c.transform.position.x, c.transform.position.y, c.transform.position.z))));
    }

    // Where the board stands on the table, and the AR score screen's markers.
    private void ShowAR()
    {
        // Prints the board origin's position, yaw and scale, flags for the origin button and the
        // welcome screen, and, when a ScoreScreen_AR exists, the number of enabled score markers
        // per side.
        Vector3 o = Game.WorldOrigin;
        var score = UnityEngine.Object.FindObjectOfType<ScoreScreen_AR>();
        _out.WriteLine(string.Format(Inv, "ar origin ({0:0.00}, {1:0.00}, {2:0.00}) yaw {3:0.0} scalar {4:0.00}{5}", o.x, o.y, o.z,
            Game.WorldOrientation.eulerAngles.y, Game.WorldScalar, (_game.arOriginButton.gameObject.activeInHierarchy ? " origin button shown" : "") + (_game.welcomeScreen.IsShowing ? " welcome shown" : "")) +
            (score != null ? $" score markers blue {score.blueWins.Count(r => r.enabled)} red {score.redWins.Count(r => r.enabled)}" : ""));
    }

    // The animated hand of a mission's gesture hint, while it plays.
    private void ShowHint()
    {
        var hint = UnityEngine.Object.FindObjectOfType<GestureHelper>();
        // GestureHelper's state is private, so _showing and _gestureType are read by reflection.
        // The gesture is printed only while _showing is true.
        FieldInfo Field(string name) => typeof(GestureHelper).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
        if (hint != null && (bool)Field("_showing").GetValue(hint)) _out.WriteLine("  hint " + Field("_gestureType").GetValue(hint));
    }

    /// <summary>
    /// Player-owned tanks print as blue and all others as red, matching the colours on the score
    /// line.
    /// </summary>
    private static string Side(Tank t) => t.playerOwned ? "blue" : "red";

    private string Screen(Tank t)
    {
        // Projects the tank's world position through the world camera. The pixel coordinates print
        // rounded, with y measured from the bottom as WorldToScreenPoint gives it.
        Vector3 p = _game.WorldCamera.WorldToScreenPoint(t.transform.position);
        return string.Format(Inv, "({0:0}, {1:0})", p.x, p.y);
    }
}

public static class Program
{
    public static int Main(string[] args)
    {
        // Options are parsed first and the scene is built from them, so Commands receives the
        // built Game.
        PlayerOptions options = PlayerOptions.Parse(args);
        Game game = Scene.Build(options);
        var commands = new Commands(game);
        // A script path given on the command line is read instead of standard input.
        TextReader input = options.Script != null ? new StreamReader(options.Script) : Console.In;
        string line;
        // Reads until the input ends or a command returns false, then returns 0.
        while ((line = input.ReadLine()) != null)
            if (!commands.Run(line)) break;
        return 0;
    }
}
