/*
 * Builds a grid of child FlowCell objects centred on `origin` and turns it into a flow field that
 * steers agents toward a registered goal. RebuildFromGoal first runs a breadth-first search from
 * the goal cell, storing each reachable traversable cell's 4-neighbour step count as its cost. It
 * then derives a unit flow vector per cell using the selected FlowMode, and finally overwrites the
 * vectors in a disk around a registered fear source so that they point away from it. Start takes
 * the grid size, origin and fear radius from QuadtreeCollisionRats.Instance. Callers read the
 * result through SampleFlow.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteAlways]
public class FlowGrid : MonoBehaviour
{
    /// <summary>
    /// Singleton set in Awake; QuadtreeCollisionRats and other callers reach the grid through it.
    /// </summary>
    public static FlowGrid Instance;

    public enum FlowMode
    {
        Orthogonal4, //4-neighbor greedy downhill
        SmoothGradient //weighted sum of downhill directions
    }

    /// <summary>
    /// Overwritten in Start with the integer part of QuadtreeCollisionRats.worldHalfSize, so the
    /// inspector value only matters in edit mode.
    /// </summary>
    [Header("Grid")] [HideInInspector] public Vector2Int size = new Vector2Int(30, 18);

    [Min(0.05f)] public float cellSize = 0.5f;

    [Tooltip("World position of the GRID CENTER.")]
    public Vector2 origin = Vector2.zero;

    [Header("Visuals")] public Sprite cellSprite;

    public Gradient costGradient;

    [Header("Flow")]
    public FlowMode flowMode = FlowMode.Orthogonal4;

    [Range(1, 8)] public int gradientRadius = 1;

    [Header("Debug / Arrows")]
    public bool drawArrows = true;

    [Range(0.05f, 0.6f)] public float arrowLength = 0.35f;
    public Color arrowColor = Color.black;

    [Header("Cost Labels")]
    public int costTextSize = 0;
    public Color costTextColor = Color.black;
    public bool showCostText = false;



    // Runtime
    private FlowCell[,] _cells;
    private FlowGoal _goal;
    private FlowFear _fearSource;

    /// <summary>
    /// Largest BFS cost from the last rebuild; it never drops below 1, even when only the goal cell
    /// is reached.
    /// </summary>
    [HideInInspector] public int maxObservedCost = 1;

    /// <summary>
    /// Radius in cells of the repulsion disk; QuadtreeCollisionRats copies its own value here
    /// before it calls RebuildFromGoal.
    /// </summary>
    public int fearRadius;

    /// <summary>
    /// Mode and radius of the last built field; OnValidate compares against them to decide whether
    /// to rebuild.
    /// </summary>
    private FlowMode _builtMode;
    private int _builtRadius;

    public Vector2 SampleFlow(Vector2 worldPos)
    {
        // WorldToCell clamps to the grid, so a position outside the grid samples the nearest edge
        // cell rather than returning zero.
        Vector2Int c = WorldToCell(worldPos);
        if (!InBounds(c))
            return Vector2.zero;
        return _cells[c.x, c.y].flow;
    }

    public Vector2Int WorldToCell(Vector2 world)
    {
        // Shifts by half the grid so that origin maps to the grid centre. Example: size 30x18,
        // cellSize 0.5, world (0,0) gives fx=15, fy=9, which is cell (15,9); world x=-7.6 gives
        // fx=-0.2, which floors to -1 and clamps to 0.
        Vector2 rel = world - origin;
        float fx = rel.x / cellSize + size.x * 0.5f;
        float fy = rel.y / cellSize + size.y * 0.5f;
        int ix = Mathf.FloorToInt(fx);
        int iy = Mathf.FloorToInt(fy);
        return new Vector2Int(Mathf.Clamp(ix, 0, size.x - 1), Mathf.Clamp(iy, 0, size.y - 1));
    }

    public Vector2 CellCenterWorld(Vector2Int c)
    {
        // Inverse of WorldToCell at the cell's centre: cell (0,0) in a 30-wide grid with cellSize
        // 0.5 has x = (0.5-15)*0.5 = -7.25 relative to origin.
        Vector2 local = new Vector2((c.x + 0.5f - size.x * 0.5f) * cellSize,
            (c.y + 0.5f - size.y * 0.5f) * cellSize);
        return origin + local;
    }

    public bool InBounds(Vector2Int c)
    {
        // Casting to uint turns negative indices into huge values, so a single comparison per axis
        // rejects both below-zero and past-the-end cells.
        return (uint)c.x < (uint)size.x && (uint)c.y < (uint)size.y;
    }

    public void RegisterGoal(FlowGoal goal)
    {
        // Registering does not rebuild; the new goal takes effect on the next RebuildFromGoal
        // call.
        _goal = goal;
    }

    public void RegisterFear(FlowFear fear)
    {
        _fearSource = fear;
    }

    #region Unity Methods

    void Reset()
    {
        // Default colour ramp for costs, running green at 0, yellow at 0.5 and red at 1, all fully
        // opaque.
        costGradient = new Gradient
        {
            colorKeys = new GradientColorKey[]
            {
                new GradientColorKey(new Color(0.2f, 0.9f, 0.3f), 0f),
                new GradientColorKey(new Color(1.0f, 0.95f, 0.2f), 0.5f),
                new GradientColorKey(new Color(0.95f, 0.2f, 0.2f), 1f),
            },
            alphaKeys = new GradientAlphaKey[]
            {
                new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f),
            }
        };
    }

    void OnValidate()
    {
        size.x = Mathf.Max(1, size.x);
        size.y = Mathf.Max(1, size.y);
        cellSize = Mathf.Max(0.05f, cellSize);
        // Edit-mode only: repositions the existing cells and refreshes labels and visuals without
        // recomputing costs.
        if (!Application.isPlaying && _cells != null)
        {
            LayoutCellsOnly();
            ApplyLabelOptionsToAll();
            RedrawAll();
        }

        if (_cells != null)
        {
            // Update copies the current mode and radius every frame, so this only detects a change
            // made since the last Update or rebuild.
            bool modeChanged = _builtMode != flowMode || _builtRadius != gradientRadius;
            if (modeChanged)
                RebuildFromGoal();
        }
    }

    #endregion

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            // Destroys only this duplicate component, leaving its GameObject in place.
            Destroy(this);
            return;
        }

        Instance = this;
    }

    void Update()
    {
        _builtMode = flowMode;
        _builtRadius = gradientRadius;
        if (Application.isPlaying && _cells != null)
        {
            // Re-applied every frame in play mode so that inspector label changes show up
            // immediately.
            ApplyLabelOptionsToAll();
        }
    }

    void Start()
    {
        // Relies on QuadtreeCollisionRats having set Instance in its Awake, which Unity runs
        // before any Start.
        fearRadius = QuadtreeCollisionRats.Instance.fearRadius;
        size = new Vector2Int((int)QuadtreeCollisionRats.Instance.worldHalfSize.x,
            (int)QuadtreeCollisionRats.Instance.worldHalfSize.y);
        origin = QuadtreeCollisionRats.Instance.worldCentre;
        BuildGridObjectsIfNeeded();
        RebuildFromGoal();
    }

    void BuildGridObjectsIfNeeded()
    {
        // Reuse existing cells if dimensions unchanged
        bool needsRebuild = (_cells == null) || _cells.GetLength(0) != size.x || _cells.GetLength(1) != size.y;
        if (!needsRebuild) return;

        // Clear existing children
        for (int i = transform.childCount - 1; i >= 0; i--)
            DestroyImmediate(transform.GetChild(i).gameObject);

        _cells = new FlowCell[size.x, size.y];
        for (int y = 0; y < size.y; y++)
        {
            for (int x = 0; x < size.x; x++)
            {
                var go = new GameObject($"Cell_{x}_{y}");
                go.transform.SetParent(transform, false);
                var cell = go.AddComponent<FlowCell>();
                cell.Init(this, new Vector2Int(x, y), cellSize, origin);
                _cells[x, y] = cell;
            }
        }

        transform.position = origin;
        ApplyLabelOptionsToAll();
    }

    void LayoutCellsOnly() // used by OnValidate without touching goal
    {
        if (_cells == null) return;
        for (int y = 0; y < size.y; y++)
            for (int x = 0; x < size.x; x++)
            {
                var c = _cells[x, y];
                if (c != null) c.Init(this, new Vector2Int(x, y), cellSize, origin);
            }
    }

    void ApplyLabelOptionsToAll()
    {
        if (_cells == null) return;
        for (int y = 0; y < size.y; y++)
            for (int x = 0; x < size.x; x++)
                _cells[x, y].SetLabelOptions(showCostText, costTextColor);
    }

    public void RebuildFromGoal()
    {
        // Lets the field be rebuilt even when this runs before Start, for example when triggered
        // from another object's Start.
        if (_cells == null) BuildGridObjectsIfNeeded();

        // Reset all
        maxObservedCost = 1;
        for (int y = 0; y < size.y; y++)
            for (int x = 0; x < size.x; x++)
            {
                var c = _cells[x, y];
                // int.MaxValue is the "unreached" marker that the BFS and both flow methods test
                // for.
                c.cost = int.MaxValue;
                c.flow = Vector2.zero;
            }

        if (_goal == null)
        {
            RedrawAll();
            return;
        }

        // BFS from goal
        Vector2Int goalCell = WorldToCell(_goal.transform.position);
        if (!_cells[goalCell.x, goalCell.y].traversable)
        {
            // Goal sits in obstacle; nothing to do.
            RedrawAll();
            return;
        }

        Queue<Vector2Int> q = new Queue<Vector2Int>(size.x * size.y / 2);
        // Cost is assigned when a cell is enqueued, so each cell enters the queue at most once and
        // its first cost is its shortest 4-step distance.
        _cells[goalCell.x, goalCell.y].cost = 0;
        q.Enqueue(goalCell);

        Vector2Int[] N4 = { new Vector2Int(1, 0), new Vector2Int(-1, 0), new Vector2Int(0, 1), new Vector2Int(0, -1) };

        while (q.Count > 0)
        {
            Vector2Int cur = q.Dequeue();
            int curCost = _cells[cur.x, cur.y].cost;
            for (int i = 0; i < 4; i++)
            {
                Vector2Int n = cur + N4[i];
                if (!InBounds(n)) continue;
                var nc = _cells[n.x, n.y];
                if (!nc.traversable) continue;
                if (nc.cost != int.MaxValue) continue;
                nc.cost = curCost + 1;
                maxObservedCost = Mathf.Max(maxObservedCost, nc.cost);
                q.Enqueue(n);
            }
        }

        // Now compute flow
        switch (flowMode)
        {
            case FlowMode.Orthogonal4:
                ComputeFlowOrthogonal(N4);
                break;

            case FlowMode.SmoothGradient:
                ComputeFlowSmooth();
                break;
        }

        ApplyFearRepulsion();

        ApplyLabelOptionsToAll();
        RedrawAll();
        _builtMode = flowMode;
        _builtRadius = gradientRadius;
    }

    /// <summary>
    /// Points each reached cell along one axis toward its lowest-cost neighbour. Because the
    /// comparison is strict, ties go to the earlier entry in N4 order (+x, -x, +y, -y). The goal
    /// has no cheaper neighbour, so its flow is zero.
    /// </summary>
    void ComputeFlowOrthogonal(Vector2Int[] N4)
    {
        for (int y = 0; y < size.y; y++)
        {
            for (int x = 0; x < size.x; x++)
            {
                Vector2Int p = new Vector2Int(x, y);
                var c = _cells[x, y];
                if (!c.traversable || c.cost == int.MaxValue)
                {
                    c.flow = Vector2.zero;
                    continue;
                }

                int best = c.cost;
                Vector2Int bestCell = p;
                for (int i = 0; i < 4; i++)
                {
                    Vector2Int n = p + N4[i];
                    if (!InBounds(n)) continue;
                    var nc = _cells[n.x, n.y];
                    if (!nc.traversable) continue;
                    if (nc.cost < best)
                    {
                        best = nc.cost;
                        bestCell = n;
                    }
                }

                Vector2 dir = new Vector2(bestCell.x - x, bestCell.y - y);
                c.flow = (dir.sqrMagnitude > 0f) ? dir.normalized : Vector2.zero;
            }
        }
    }

    /// <summary>
    /// Sums every cheaper cell in a (2R+1)-square window around the cell, each contributing its
    /// unit direction times costDrop/distance. Example with R=1: (1,0) with a drop of 1 adds (1,0);
    /// (1,1) with a drop of 2 adds 2/1.414 times (0.707,0.707) = (1,1); the total (2,1) is then
    /// normalised.
    /// </summary>
    void ComputeFlowSmooth()
    {
        int R = Mathf.Max(1, gradientRadius);
        for (int y = 0; y < size.y; y++)
        {
            for (int x = 0; x < size.x; x++)
            {
                var c = _cells[x, y];
                if (!c.traversable || c.cost == int.MaxValue)
                {
                    c.flow = Vector2.zero;
                    continue;
                }

                Vector2 accum = Vector2.zero;
                int curCost = c.cost;
                for (int dy = -R; dy <= R; dy++)
                {
                    for (int dx = -R; dx <= R; dx++)
                    {
                        if (dx == 0 && dy == 0) continue;
                        int nx = x + dx, ny = y + dy;
                        if (nx < 0 || ny < 0 || nx >= size.x || ny >= size.y) continue;
                        var nc = _cells[nx, ny];
                        if (!nc.traversable || nc.cost == int.MaxValue) continue;
                        int diff = curCost - nc.cost;
                        if (diff <= 0) continue; // only downhill contributes
                        Vector2 step = new Vector2(dx, dy);
                        float mag = step.magnitude;
                        if (mag <= 1e-4f) continue;
                        float weight = (float)diff / mag;
                        accum += (step / mag) * weight;
                    }
                }

                // A cell with no cheaper neighbour in the window, such as the goal, keeps zero
                // flow.
                c.flow = accum.sqrMagnitude > 1e-6f ? accum.normalized : Vector2.zero;
            }
        }
    }

    /// <summary>
    /// Runs after the flow methods and overwrites their result. Every cell within fearRadius,
    /// whether traversable or not, gets a unit vector pointing directly away from the fear cell.
    /// The fear cell itself keeps its flow. A radius of 0 or less changes nothing.
    /// </summary>
    void ApplyFearRepulsion()
    {
        if (_fearSource == null) return;

        Vector2Int fearCell = WorldToCell(_fearSource.transform.position);

        if (!InBounds(fearCell)) return;

        for (int y = -fearRadius; y <= fearRadius; y++)
        {
            for (int x = -fearRadius; x <= fearRadius; x++)
            {
                // Circular cut: with radius 2, offset (1,1) is kept (2 ≤ 4) but (2,1) is dropped
                // (5 > 4).
                if (x * x + y * y > fearRadius * fearRadius) continue;

                int cx = fearCell.x + x;
                int cy = fearCell.y + y;

                if (cx < 0 || cx >= size.x || cy < 0 || cy >= size.y) continue;

                if (cx == fearCell.x && cy == fearCell.y) continue;

                var c = _cells[cx, cy];

                Vector2 dir = new Vector2(x, y);
                c.flow = dir.normalized;
            }
        }
    }

    void RedrawAll()
    {
        for (int y = 0; y < size.y; y++)
            for (int x = 0; x < size.x; x++)
                _cells[x, y].Redraw();
    }

    public Vector2 GetGoalPosition()
    {
        // Requires that a goal has been registered.
        return _goal.transform.position;
    }

    void OnDrawGizmos()
    {
        Gizmos.color = new Color(1, 1, 1, 0.25f);
        // Outline of the grid's full world extent, centred on origin.
        Vector2 extent = new Vector2(size.x * cellSize, size.y * cellSize);
        Gizmos.DrawWireCube(origin, extent);

        //Flow Arrows
        if (!drawArrows || _cells == null) return;
        float L = cellSize * arrowLength;
        for (int y = 0; y < size.y; y++)
        {
            for (int x = 0; x < size.x; x++)
            {
                var c = _cells[x, y];
                if (c == null) continue;
                if (!c.traversable) continue;
                // Skips zero-flow cells, such as unreached cells and the goal.
                if (c.flow.sqrMagnitude < 1e-6f) continue;

                Gizmos.color = arrowColor;
                Vector3 p = c.transform.position;
                Vector3 tip = p + (Vector3)(c.flow * L);
                Gizmos.DrawLine(p, tip);
                Vector3 d = (tip - p).normalized;
                Vector3 perp = new Vector3(-d.y, d.x, 0f);
                // The arrow head is two strokes that go back 12% of a cell from the tip and
                // sideways 60% of that.
                float head = cellSize * 0.12f;
                Gizmos.DrawLine(tip, tip - d * head + perp * (head * 0.6f));
                Gizmos.DrawLine(tip, tip - d * head - perp * (head * 0.6f));
            }
        }
    }
}
