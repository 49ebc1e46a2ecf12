/*
 * Draggable goal marker for a flow grid. It registers with its grid on Start, calls
 * RebuildFromGoal, and rebuilds again each frame its cell changes. Dragging suspends per-frame
 * snapping, and releasing restores it and snaps to the cell centre.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class FlowGoal : MonoBehaviour
{
    [Tooltip("The grid this goal belongs to.")]
    public FlowGrid grid;

    [Tooltip("Snap my transform to cell center each frame (useful for demos).")]
    public bool snapToCellCenter = true;
    
    Vector2Int _lastCell;
    Camera _cam;
    bool _originalSnapState;

    void Start()
    {
        _cam = Camera.main;
        if (grid != null)
        {
            grid.RegisterGoal(this);
        }
        // With no grid, _lastCell defaults to zero; Update returns early then, so it is never
        // compared.
        _lastCell = (grid != null) ? grid.WorldToCell(transform.position) : Vector2Int.zero;
        if (grid != null)
        {
            grid.RebuildFromGoal();
        }
    }

    void Update()
    {
        if (grid == null) return;

        var c = grid.WorldToCell(transform.position);

        if(snapToCellCenter)
        {
            // Snapping uses the cell already computed, so the position stays in that cell and the
            // change check below is unaffected.
            transform.position = grid.CellCenterWorld(c);
        }

        if (c != _lastCell)
        {
            _lastCell = c;
            grid.RebuildFromGoal();
        }
    }

    void OnMouseDown()
    {
        GetMouseWorldPos(); // just to keep consistent
        _originalSnapState = snapToCellCenter;
        snapToCellCenter = false;
    }

    void OnMouseDrag()
    {
        // Unlike the fear source, no grab offset is kept, so the object's centre jumps to the
        // cursor.
        transform.position = GetMouseWorldPos();
    }

    void OnMouseUp()
    {
        snapToCellCenter = _originalSnapState;
        if (snapToCellCenter && grid != null)
        {
            var gridPos = grid.WorldToCell(transform.position);
            transform.position = grid.CellCenterWorld(gridPos);
        }
    }

    Vector3 GetMouseWorldPos()
    {
        if (_cam == null) return Input.mousePosition;
        Vector3 m = Input.mousePosition;
        m.z = Mathf.Abs(_cam.transform.position.z - transform.position.z);
        return _cam.ScreenToWorldPoint(m);
    }
}
