/*
 * Builds the start's scene, edits it before play when needed, then plays it and runs one frame
 * through SceneHost, so every behaviour has had Awake, OnEnable, Start, FixedUpdate and Update
 * before a test checks it. Text commands drive the scene as the start's console would, with their
 * output discarded, and gizmo calls are checked by counting Gizmos.drawn. The static lists in
 * SceneHost and the scripts' singletons are shared, which is why the assembly turns off test
 * parallelization.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Each job through the scripts as the start's scene joins them. In that scene the grid is 6 × 3
/// cells of 2 units, cell (x, y) centred at (-5 + 2x, -2 + 2y); the goal starts in cell (5, 2) and
/// the fear in cell (2, 1) with a radius of 1.
/// </summary>
public class JobTests
{
    /// <summary>
    /// The edit runs before Play, so whatever it changes is already in place when Awake and
    /// OnEnable arrive, and the single Frame calls Start on every running behaviour before any
    /// assertion.
    /// </summary>
    static BoidsScene Played(Action<BoidsScene> edit = null)
    {
        var scene = new BoidsScene();
        edit?.Invoke(scene);
        SceneHost.Play();
        SceneHost.Frame();
        return scene;
    }

    static void Run(BoidsScene scene, params string[] lines)
    {
        // TextWriter.Null throws away the command output, so tests check only the scene's state.
        var commands = new Commands(scene, TextWriter.Null);
        foreach (string line in lines) commands.Run(line);
    }

    /// <summary>
    /// Reads the grid's children as rows of size.x cells: on the 6 × 3 grid, cell (2, 1) is child 1
    /// * 6 + 2 = 8.
    /// </summary>
    static FlowCell Cell(BoidsScene scene, int x, int y) =>
        scene.grid.transform.GetChild(y * scene.grid.size.x + x).GetComponent<FlowCell>();

    static FlowCell[] Cells(BoidsScene scene) =>
        Enumerable.Range(0, scene.grid.transform.childCount).Select(i => scene.grid.transform.GetChild(i).GetComponent<FlowCell>()).ToArray();

    static void Near(Vector2 expected, Vector2 actual) => Assert.True(expected == actual, $"expected {expected}, got {actual}");

    [Fact]
    public void TheFlockSpawnsInsideTheWorldAndPushesAClosePairApart()
    {
        var scene = Played(s =>
        {
            s.flock.boidCount = 2;
            s.flock.cohesionWeight = 1;
            // DestroyImmediate takes the manager out of SceneHost's list before Play, so it is
            // never woken and the only boids are the flock's, which are its children.
            Object.DestroyImmediate(s.manager.gameObject);
        });
        Boid[] boids = SceneHost.All<Boid>().ToArray();
        Assert.Equal(2, scene.flock.transform.childCount);
        var world = new AABB(scene.flock.worldCentre, scene.flock.worldHalfSize);
        Assert.All(boids, b => Assert.True(world.ContainsPoint(b.Position)));

        for (int i = 0; i < 2; i++)
        {
            // Puts the two boids 0.2 apart at x = 0.5 and 0.7, both facing up, so the test passes
            // only if 25 frames drive them to more than 0.6 apart.
            boids[i].transform.position = new Vector3(0.5f + 0.2f * i, 0, 0);
            boids[i].transform.up = Vector3.up;
        }
        for (int i = 0; i < 25; i++) SceneHost.Frame();
        Assert.True((boids[0].Position - boids[1].Position).magnitude > 0.6f);
    }

    [Fact]
    public void ASpawnerWithNoPrefabLogsAnErrorAndDisablesItself()
    {
        var error = new StringWriter();
        TextWriter console = Console.Error;
        // Console.Error is swapped for a StringWriter and restored in finally, so the redirect
        // ends even when Played throws.
        Console.SetError(error);
        BoidsScene scene;
        try
        {
            scene = Played(s =>
            {
                s.flock.boidPrefab = null;
                Object.DestroyImmediate(s.manager.gameObject);
            });
        }
        finally
        {
            Console.SetError(console);
        }
        Assert.Contains("prefab", error.ToString());
        Assert.False(scene.flock.enabled);
        Assert.Empty(SceneHost.All<Boid>());
    }

    [Fact]
    public void TheFieldCostsGoAroundAWallAndItsFlowRunsDownhillInBothModes()
    {
        var scene = Played(s =>
        {
            // (-5, -2) is the centre of cell (0, 0) and (5, 2) is the centre of cell (5, 2), so
            // the goal sits in the opposite corner from the wall, and a fear radius of 0 leaves
            // the flow to the goal alone.
            s.goal.transform.position = new Vector3(-5, -2, 0);
            s.fear.transform.position = new Vector3(5, 2, 0);
            s.flock.fearRadius = 0;
        });
        Assert.Equal(new Vector2Int(6, 3), scene.grid.size);
        Cell(scene, 1, 0).traversable = false;
        Cell(scene, 1, 1).traversable = false;
        scene.grid.RebuildFromGoal();

        // Prints the rows from y = 2 down to y = 0 and writes unreached cells, whose cost is
        // int.MaxValue, as "#"; the walled column forces the path round the top, for example (0,
        // 1)=1, (0, 2)=2, (1, 2)=3, (2, 2)=4, (2, 1)=5, (2, 0)=6.
        string costs = string.Join("|", Enumerable.Range(0, 3).Select(y => string.Join(" ",
            Enumerable.Range(0, 6).Select(x => Cell(scene, x, 2 - y).cost is int c && c == int.MaxValue ? "#" : c.ToString()))));
        Assert.Equal("2 3 4 5 6 7|1 # 5 6 7 8|0 # 6 7 8 9", costs);
        // Cell (2, 1) costs 5, and its neighbours are (2, 2)=4, (3, 1)=6, (2, 0)=6 and a wall, so
        // it flows up to the cheapest one; cell (0, 2) costs 2 and flows down to (0, 1)=1.
        Near(new Vector2(0, 1), Cell(scene, 2, 1).flow);
        Near(new Vector2(0, -1), Cell(scene, 0, 2).flow);
        Assert.Equal(Color.black, Cell(scene, 1, 0).GetComponent<SpriteRenderer>().color);
        // Cell (5, 0) has the highest cost, 9, and its colour is expected at the gradient's end.
        Assert.Equal(scene.grid.costGradient.Evaluate(1), Cell(scene, 5, 0).GetComponent<SpriteRenderer>().color);

        // Smooth: the cheaper diagonal (1, 2) pulls too.
        scene.grid.flowMode = FlowGrid.FlowMode.SmoothGradient;
        scene.grid.RebuildFromGoal();
        Near(new Vector2(-1, 2).normalized, Cell(scene, 2, 1).flow);
        // World point (-1, 0) is the centre of cell (2, 1), because -5 + 2 * 2 = -1 and -2 + 2 * 1
        // = 0, so sampling there must return that cell's flow.
        Near(Cell(scene, 2, 1).flow, scene.grid.SampleFlow(new Vector2(-1, 0)));
    }

    [Fact]
    public void DraggingTheGoalRebuildsTheFieldAndAGoalOnAWallLeavesEveryCellUnreached()
    {
        var scene = Played();
        // The goal is dropped off a cell centre and is expected to snap to (-5, -2), the centre of
        // cell (0, 0); the far cell (5, 2) then costs 5 + 2 = 7.
        Run(scene, "drag goal -4.6 -2.3");
        Near(new Vector2(-5, -2), scene.goal.transform.position);
        Assert.Equal(0, Cell(scene, 0, 0).cost);
        Assert.Equal(7, Cell(scene, 5, 2).cost);

        // (1, -2) is the centre of cell (3, 0), which has just been made a wall, so the goal
        // stands on a wall.
        Run(scene, "set Cell_3_0 traversable false", "drag goal 1 -2");
        Assert.All(Cells(scene), c => Assert.Equal(int.MaxValue, c.cost));
    }

    [Fact]
    public void TheFearPushesTheFlowAwayWithinItsRadiusAndKeepsItsGrabOffsetWhenDragged()
    {
        var scene = Played();
        // Cells one step from the fear cell (2, 1) are inside radius 1 and flow straight away from
        // it: (1, 1) to the left and (2, 2) upward.
        Near(new Vector2(-1, 0), Cell(scene, 1, 1).flow);
        Near(new Vector2(0, 1), Cell(scene, 2, 2).flow);
        // (1, 2) lies outside a radius of 1 and keeps the goal's flow.
        Near(new Vector2(1, 0), Cell(scene, 1, 2).flow);

        GameObject fear = scene.fear.gameObject;
        // The fear starts at (-1, 0), so the grab point is 0.4 right of it and 0.3 above; moving
        // the mouse 4 units right must move the fear by the same 4, to (3, 0), which is the centre
        // of cell (4, 1).
        var grab = new Vector3(-0.6f, 0.3f, 0);
        Input.mousePosition = scene.camera.WorldToScreenPoint(grab);
        SceneHost.Send(fear, "OnMouseDown");
        Input.mousePosition = scene.camera.WorldToScreenPoint(grab + new Vector3(4, 0, 0));
        SceneHost.Send(fear, "OnMouseDrag");
        Near(new Vector2(3, 0), fear.transform.position);
        SceneHost.Send(fear, "OnMouseUp");
        SceneHost.Frame();
        // After one frame the field follows the moved fear, so cell (3, 1), just left of it, flows
        // away to the left.
        Near(new Vector2(-1, 0), Cell(scene, 3, 1).flow);
    }

    [Fact]
    public void ThePanelAppliesItsSlidersToTheFlockAndTheGridAndResetsThem()
    {
        var scene = Played();
        Assert.Equal("40", scene.texts["separation"].text);
        Assert.Equal(1f, scene.sliders["fear"].value);

        Run(scene, "slider separation 12.5", "slider fear 2.7", "apply");
        // Rounded half to even for the text; truncated for the radius.
        Assert.Equal("12", scene.texts["separation"].text);
        Assert.Equal("3", scene.texts["fear"].text);
        Assert.Equal(2, scene.grid.fearRadius);
        Assert.All(SceneHost.All<Boid>(), b => Assert.Equal(12.5f, b.separationWeight));
        // Cell (0, 1) is two cells from the fear at (2, 1), so it is pushed away only while the
        // radius is 2; after the reset the radius is back to 1 and the cell flows right, toward
        // the goal.
        Near(new Vector2(-1, 0), Cell(scene, 0, 1).flow);

        Run(scene, "reset");
        Assert.Equal(40f, scene.sliders["separation"].value);
        Assert.Equal("40", scene.texts["separation"].text);
        Assert.Equal(1, scene.grid.fearRadius);
        Assert.All(SceneHost.All<Boid>(), b => Assert.Equal(40f, b.separationWeight));
        Near(new Vector2(1, 0), Cell(scene, 0, 1).flow);
    }

    [Fact]
    public void BoidsManagerSpawnsAroundItselfAndASecondOneRemovesItsOwnComponent()
    {
        GameObject second = null;
        var scene = Played(s =>
        {
            s.manager.transform.position = new Vector3(20, 20, 0);
            second = new GameObject("Second");
            second.AddComponent<BoidsManager>();
        });
        // Boids with no parent are the manager's, since the flock's boids are its children.
        Boid[] spawned = SceneHost.All<Boid>().Where(b => b.transform.parent == null).ToArray();
        Assert.Equal(5, spawned.Length);
        // The spawned boids must fall between 14.5 and 24.5 on each axis, near the manager's new
        // position (20, 20).
        Assert.All(spawned, b => Assert.True(b.Position.x > 14.5f && b.Position.x < 24.5f && b.Position.y > 14.5f && b.Position.y < 24.5f));
        Assert.Same(scene.manager, BoidsManager.Instance);
        // Both managers were made before Play, which wakes them in the order they were made, so
        // the scene's manager comes first; the second loses only its component, and its GameObject
        // survives.
        Assert.True(second.GetComponent<BoidsManager>() == null);
        Assert.True(second != null);
    }

    [Fact]
    public void InspectorEditsKeepTheGridsMinimumsAndRebuildWhenTheFlowModeChanges()
    {
        var scene = new BoidsScene();
        // Adding the grid in the editor sent Reset.
        Assert.Equal(new Color(0.2f, 0.9f, 0.3f), scene.grid.costGradient.Evaluate(0));
        SceneHost.Play();
        SceneHost.Frame();

        Run(scene, "set FlowGrid cellSize 0.01");
        // A cell size of 0.01 is expected to be raised to the grid's minimum of 0.05.
        Assert.Equal(0.05f, scene.grid.cellSize);
        Run(scene, "set FlowGrid cellSize 2");
        Near(new Vector2(1, 0), Cell(scene, 3, 0).flow);
        Run(scene, "set FlowGrid flowMode SmoothGradient");
        Near(new Vector2(1, 1).normalized, Cell(scene, 3, 0).flow);
    }

    [Fact]
    public void GizmosDrawTheWorldTheTreeTheGridAndASelectedBoidsNeighbours()
    {
        var scene = Played(s =>
        {
            s.flock.boidCount = 3;
            Object.DestroyImmediate(s.manager.gameObject);
        });
        Boid[] boids = SceneHost.All<Boid>().ToArray();
        // Puts the boids at x = 0, 0.5 and 2 (i * i * 0.5), so they are spread unevenly from the
        // selected boid 0.
        for (int i = 0; i < 3; i++) boids[i].transform.position = new Vector3(i * i * 0.5f, 0, 0);
        SceneHost.Frame();

        SceneHost.DrawGizmos(boids[0].gameObject);
        int arrows = Cells(scene).Count(c => c.traversable && c.flow != Vector2.zero);
        // Expects four lines for the world box, four for each quadtree node, three for each flow
        // arrow on a reachable open cell, and one more line, which must be the only yellow line,
        // drawn for the selected boid.
        int lines = 4 + 4 * scene.flock.quadtreeRats.CountNodes() + 3 * arrows + 1;
        Assert.Equal(lines, Gizmos.drawn.Count(d => d.kind == "line"));
        Assert.Single(Gizmos.drawn, d => d.kind == "line" && d.color.Equals(Color.yellow));
        Assert.Equal(2, Gizmos.drawn.Count(d => d.kind == "wire cube"));
        Assert.Single(Gizmos.drawn, d => d.kind == "wire sphere");
    }

    [Fact]
    public void CostLabelsShowEachCellsCostAndTheCellsCarryTheGridsSprite()
    {
        var scene = Played();
        Run(scene, "set Cell_0_0 traversable false", "set FlowGrid showCostText true", "frames 1");
        foreach (FlowCell c in Cells(scene))
        {
            TextMesh label = c.transform.GetChild(0).GetComponent<TextMesh>();
            Assert.True(label.gameObject.activeSelf);
            // With the goal in cell (5, 2), each label shows the cell's Manhattan distance from
            // it, for example 4 + 2 = 6 for cell (1, 0); the walled corner (0, 0) blocks no other
            // cell's route, and its own label is "?".
            string cost = (Math.Abs(5 - c.coords.x) + Math.Abs(2 - c.coords.y)).ToString();
            Assert.Equal(c.traversable ? cost : "?", label.text);
            Assert.Same(scene.grid.cellSprite, c.GetComponent<SpriteRenderer>().sprite);
        }

        Run(scene, "set FlowGrid showCostText false", "frames 1");
        Assert.All(Cells(scene), c => Assert.False(c.transform.GetChild(0).gameObject.activeSelf));
    }
}
