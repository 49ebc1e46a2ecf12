/*
 * One cell of a flow-field grid. It stores walkability, a step cost, a weight, grid coordinates
 * and a flow vector, and colours its sprite from the cost. Init must run first with the owning
 * grid: it positions and scales the cell, assigns the grid's sprite, builds a child TextMesh label
 * and redraws. Redraw and SetLabelOptions are public, so colour and label text can be refreshed
 * after costs or display settings change.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class FlowCell : MonoBehaviour
{
    [Tooltip("Set false to make this cell a wall.")]
    public bool traversable = true;

    [Tooltip("Shortest step-count to goal (INT_MAX means unreachable).")]
    public int cost = int.MaxValue;

    [Tooltip("That's weight, what you don't understand here???).")]
    public int weight = 1;

    [Tooltip("Grid coordinates of this cell (set by FlowGrid).")]
    public Vector2Int coords;

    [Tooltip("Unit flow direction (downhill in the cost field).")]
    public Vector2 flow = Vector2.zero;

    SpriteRenderer _sr;
    FlowGrid _grid;

    // label
    TextMesh _label;
    bool _labelVisible = false;
    Color _labelColor = Color.black;

    float _charSize = 0.15f;

    void Awake()
    {
        _sr = GetComponent<SpriteRenderer>();
    }

    public void Init(FlowGrid grid, Vector2Int ij, float cellSize, Vector2 gridOriginWorld)
    {
        _grid = grid;
        coords = ij;

        // Position (local) relative to grid origin
        Vector2 local = new Vector2(
            (ij.x + 0.5f - grid.size.x * 0.5f),
            (ij.y + 0.5f - grid.size.y * 0.5f)
        ) * cellSize;

        transform.localPosition = new Vector3(local.x, local.y, 1f);
        transform.localScale = Vector3.one * cellSize;
        name = $"Cell_{ij.x}_{ij.y}";

        GetComponent<SpriteRenderer>().sprite = grid.cellSprite;
        EnsureLabel(grid, cellSize);
        Redraw();
    }

    // create child TextMesh if needed
    void EnsureLabel(FlowGrid grid, float cellSize)
    {
        // The label is created only once, so repeated Init calls reuse it, while visibility and
        // colour are reapplied on every call.
        if (_label == null)
        {
            var go = new GameObject("CostLabel");
            go.transform.SetParent(transform, false);
            // small slight z offset so text sits above sprite
            go.transform.localPosition = new Vector3(0f, 0f, -0.01f);

            _label = go.AddComponent<TextMesh>();

            // basic look + sorting
            _label.anchor = TextAnchor.MiddleCenter;
            _label.alignment = TextAlignment.Center;
            _label.fontSize = FlowGrid.Instance.costTextSize;  // adjust as needed
            _label.characterSize = cellSize * _charSize; // scale with cell size
            // place on top of cell: ensure sorting order is greater than sprite
            var tr = _label.GetComponent<MeshRenderer>();
            if (_sr != null && tr != null)
            {
                tr.sortingLayerID = _sr.sortingLayerID;
                tr.sortingOrder = _sr.sortingOrder + 10;
                tr.receiveShadows = false;
                tr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
        }

        // apply visibility/color settings from grid
        SetLabelOptions(grid.showCostText, grid.costTextColor);
    }

    // public so FlowGrid can toggle/update text live
    public void SetLabelOptions(bool visible, Color colour)
    {
        _labelVisible = visible;
        _labelColor = colour;
        if (_label != null)
        {
            _label.gameObject.SetActive(_labelVisible);
            _label.color = _labelColor;
            UpdateLabelText();
        }
    }

    // Update the displayed string; call this after RebuildFromGoal or when cost changes
    void UpdateLabelText()
    {
        if (_label == null) return;
        // Hidden labels keep stale text; it is refreshed when SetLabelOptions makes them visible
        // again.
        if (!_labelVisible)
            return;

        // Walls: show '?'
        if (!traversable)
        {
            _label.text = "?";
            return;
        }

        // Unreachable or un-initialized
        if (cost == int.MaxValue)
        {
            _label.text = "?";
            return;
        }

        _label.text = cost.ToString();
    }

    public void Redraw()
    {
        if (_sr == null) _sr = GetComponent<SpriteRenderer>();

        if (!traversable)
        {
            _sr.color = Color.black;
            UpdateLabelText();
            return;
        }

        // Grey covers unreachable cells, a missing grid and a non-positive maxObservedCost, which
        // also keeps the division below from using zero.
        if (cost == int.MaxValue || _grid == null || _grid.maxObservedCost <= 0)
        {
            _sr.color = new Color(0.5f, 0.5f, 0.5f, 1f);
            UpdateLabelText();
            return;
        }

        // Cost is normalised against the largest observed cost, e.g. cost 3 with maxObservedCost
        // 12 gives t = 0.25, a quarter along the gradient, or from green toward red when no
        // gradient is set.
        float t = Mathf.Clamp01(cost / (float)_grid.maxObservedCost);
        _sr.color = _grid.costGradient != null
            ? _grid.costGradient.Evaluate(t)
            : Color.Lerp(Color.green, Color.red, t);

        // update label text after recolor
        UpdateLabelText();
    }
}
