/*
 * Turns each typed line into one action on the BoidsScene: running frames, dragging a marker with
 * mouse messages, moving a slider, pressing the panel's apply or reset, editing a component field,
 * or printing the grid, one cell or the gizmo counts to the writer. Run splits the line into words
 * and dispatches on the first. An unknown word, a failed when guard and a caught input error all
 * end at the usage line. Drag and frames move time on through SceneHost.Frame.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The user's mouse, panel and inspector actions, typed one a line.
/// </summary>
public class Commands
{
    public const string Usage = "usage: frames N | drag goal|fear X Y | slider NAME VALUE | apply | reset | "
                                + "set OBJECT FIELD VALUE | show | cell X Y | gizmos [OBJECT]";

    /// <summary>
    /// A drag takes this many frames of movement plus one after the release, six in all.
    /// </summary>
    const int DragFrames = 5;

    readonly BoidsScene _scene;
    readonly TextWriter _out;

    public Commands(BoidsScene scene, TextWriter output)
    {
        _scene = scene;
        _out = output;
    }

    public void Run(string line)
    {
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return;
        try
        {
            // A missing word makes w[n] throw IndexOutOfRangeException, which is caught below. A
            // case whose guard fails, such as "apply now", falls out of the switch to the usage
            // line.
            switch (w[0])
            {
                case "frames":
                    for (int i = Int(w[1]); i > 0; i--) SceneHost.Frame();
                    return;
                // The guard itself reads w[1], so a bare "drag" throws and is caught. Any target
                // other than goal or fear fails the guard.
                case "drag" when w[1] == "goal" || w[1] == "fear":
                    Drag(w[1] == "goal" ? _scene.goal.gameObject : _scene.fear.gameObject, Float(w[2]), Float(w[3]));
                    return;
                case "slider":
                    _scene.sliders[w[1]].value = Float(w[2]);
                    // The slider's change event.
                    _scene.panel.UpdateValues();
                    return;
                case "apply" when w.Length == 1:
                    _scene.panel.ApplyValues();
                    return;
                case "reset" when w.Length == 1:
                    _scene.panel.ResetValues();
                    return;
                case "set":
                    Set(Find(w[1]), w[2], w[3]);
                    return;
                case "show" when w.Length == 1:
                    Show();
                    return;
                case "cell":
                    ShowCell(Cell(Int(w[1]), Int(w[2])));
                    return;
                case "gizmos":
                    ShowGizmos(w.Length > 1 ? Find(w[1]) : null);
                    return;
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is OverflowException
                                  || e is KeyNotFoundException || e is ArgumentException || e is InvalidCastException)
        {
        }
        // This line is reached after a swallowed error, or when no case returned.
        _out.WriteLine(Usage);
    }

    /// <summary>
    /// Presses the mouse on the marker, moves it to (x, y) over a few frames and releases it,
    /// the pointer going through the camera's pixels.
    /// </summary>
    void Drag(GameObject marker, float x, float y)
    {
        // Worked example: the camera is at (0, 0, -10) with size 4 on a screen 720 pixels high, so
        // one unit is 90 pixels. The goal at (5, 2, 0) then maps to (1090, 540, 10).
        Vector3 from = _scene.camera.WorldToScreenPoint(marker.transform.position);
        Vector3 to = _scene.camera.WorldToScreenPoint(new Vector3(x, y, 0));
        Input.mousePosition = from;
        SceneHost.Send(marker, "OnMouseDown");
        for (int i = 1; i <= DragFrames; i++)
        {
            // Step i of 5 puts the pointer i/5 of the way along, so the last step lands exactly on
            // the target. Each step is followed by one frame.
            Input.mousePosition = Vector3.Lerp(from, to, i / (float)DragFrames);
            SceneHost.Send(marker, "OnMouseDrag");
            SceneHost.Frame();
        }
        SceneHost.Send(marker, "OnMouseUp");
        SceneHost.Frame();
    }

    /// <summary>
    /// An inspector edit, followed by OnValidate as the editor sends it.
    /// </summary>
    void Set(GameObject target, string field, string value)
    {
        // Components are tried in order, and the first that declares the field, public or not,
        // takes the value; only that one gets OnValidate. Private fields declared on a base class
        // are not found by this lookup.
        foreach (MonoBehaviour mb in target.GetComponents<MonoBehaviour>())
        {
            var f = mb.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (f == null) continue;
            // Enum fields are parsed by name, and all other fields by Convert.ChangeType with the
            // invariant culture, so "0.5" and "true" both work. Bad text throws FormatException or
            // ArgumentException, which Run catches.
            f.SetValue(mb, f.FieldType.IsEnum
                ? Enum.Parse(f.FieldType, value)
                : Convert.ChangeType(value, f.FieldType, CultureInfo.InvariantCulture));
            SceneHost.Send(mb, "OnValidate");
            return;
        }
        throw new KeyNotFoundException(field);
    }

    void Show()
    {
        FlowGrid grid = _scene.grid;
        Vector2Int goal = grid.WorldToCell(_scene.goal.transform.position);
        Vector2Int fear = grid.WorldToCell(_scene.fear.transform.position);
        for (int y = grid.size.y - 1; y >= 0; y--)
        {
            var row = new List<string>();
            for (int x = 0; x < grid.size.x; x++)
            {
                FlowCell c = Cell(x, y);
                TextMesh label = Label(c);
                // A wall outranks the markers, a marker outranks a shown label, and a label
                // outranks the flow arrow.
                row.Add(!c.traversable ? "#"
                    : c.coords == goal ? "G"
                    : c.coords == fear ? "F"
                    : label != null && label.gameObject.activeSelf ? label.text
                    : Arrow(c.flow));
            }
            _out.WriteLine(string.Concat(row.Select(s => s.PadLeft(4))));
        }

        List<Boid> boids = SceneHost.All<Boid>().ToList();
        var world = new AABB(_scene.flock.worldCentre, _scene.flock.worldHalfSize);
        Vector2 centre = Vector2.zero;
        float toGoal = 0;
        foreach (Boid b in boids)
        {
            centre += b.Position;
            toGoal += (b.Position - (Vector2)_scene.goal.transform.position).magnitude;
        }
        // Taking the max with 1 keeps an empty flock from dividing by zero: the centre then prints
        // as (0, 0) and the mean distance as 0.
        int n = Math.Max(1, boids.Count);
        _out.WriteLine(FormattableString.Invariant(
            $"boids {boids.Count}, centre {centre / n}, inside the world {boids.Count(b => world.ContainsPoint(b.Position))}, mean distance to the goal {toGoal / n:0.##}"));
        _out.WriteLine("panel: " + string.Join(", ", BoidsScene.SliderNames.Select(s => s + " " + _scene.texts[s].text)));
    }

    void ShowCell(FlowCell c)
    {
        TextMesh label = Label(c);
        string cost = !c.traversable ? "wall" : c.cost == int.MaxValue ? "unreached" : c.cost.ToString();
        string shown = label == null ? "none" : $"\"{label.text}\" {(label.gameObject.activeSelf ? "shown" : "hidden")}";
        _out.WriteLine($"{c.name}: cost {cost}, flow {c.flow}, colour {c.GetComponent<SpriteRenderer>().color}, label {shown}");
    }

    void ShowGizmos(GameObject selected)
    {
        SceneHost.DrawGizmos(selected);
        _out.WriteLine(string.Join(", ", new[] { "line", "wire cube", "wire sphere" }
            .Select(kind => $"{kind}s {Gizmos.drawn.Count(d => d.kind == kind)}")));
    }

    /// <summary>
    /// Searches the grid's children one by one. A cell that is not found throws
    /// KeyNotFoundException, which Run catches.
    /// </summary>
    FlowCell Cell(int x, int y) =>
        Enumerable.Range(0, _scene.grid.transform.childCount)
            .Select(i => _scene.grid.transform.GetChild(i).GetComponent<FlowCell>())
            .FirstOrDefault(c => c.coords == new Vector2Int(x, y)) ?? throw new KeyNotFoundException($"cell {x} {y}");

    static TextMesh Label(FlowCell c) => c.transform.childCount > 0 ? c.transform.GetChild(0).GetComponent<TextMesh>() : null;

    static GameObject Find(string name) =>
        SceneHost.All<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name == name)
        ?? throw new KeyNotFoundException(name);

    static string Arrow(Vector2 flow)
    {
        if (flow == Vector2.zero) return "·";
        // The angle is counted in 45° steps and rounded. Flow (0, -1) has angle -π/2, which gives
        // -2, and (-2 + 8) % 8 = 6 picks ↓. Flow (-1, 0) gives 4 or -4, and both pick ←.
        int octant = (int)Math.Round(Math.Atan2(flow.y, flow.x) / (Math.PI / 4));
        return "→↗↑↖←↙↓↘"[(octant + 8) % 8].ToString();
    }

    static int Int(string s) => int.Parse(s, CultureInfo.InvariantCulture);
    static float Float(string s) => float.Parse(s, CultureInfo.InvariantCulture);
}
