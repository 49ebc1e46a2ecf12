/*
 * Draggable fear source on a flow grid. On Start it registers with its grid and calls
 * RebuildFromGoal, then each frame it optionally snaps to its cell centre and rebuilds whenever
 * its cell changes. Dragging turns snapping off until release.
 */
using UnityEngine;

[DisallowMultipleComponent]
[RequireComponent(typeof(Collider2D))]
public class FlowFear : MonoBehaviour
{
    [Tooltip("The grid this fear source belongs to.")]
    public FlowGrid grid;
    
    [Tooltip("Snap to center of cell when released?")]
    public bool snapToCellCenter = true;
    
    Vector2Int _lastCell;
    Camera _cam;
    Vector3 _dragOffset;
    bool _originalSnapState;

    void Start()
    {
        // Camera.main can be null; GetMouseWorldPos then returns the raw screen position.
        _cam = Camera.main;
        if (grid != null)
        {
            grid.RegisterFear(this);
            _lastCell = grid.WorldToCell(transform.position);
            grid.RebuildFromGoal();
        }
    }

    void Update()
    {
        if (grid == null) return;

        // Snapping runs before the cell check so the check sees the snapped position; during a
        // drag snapping is off, so every cell crossed mid-drag triggers a rebuild.
        if(snapToCellCenter)
        {
            Vector2Int homeCell = grid.WorldToCell(transform.position);
            transform.position = grid.CellCenterWorld(homeCell);
        }

        var c = grid.WorldToCell(transform.position);
        
        if (c != _lastCell)
        {
            _lastCell = c;
            grid.RebuildFromGoal();
        }
    }

    void OnMouseDown()
    {
        Vector3 m = GetMouseWorldPos();
        // Keeping the grab offset stops the object jumping so its centre sits under the cursor.
        _dragOffset = transform.position - m;
        _originalSnapState = snapToCellCenter;
        snapToCellCenter = false;
    }

    void OnMouseDrag()
    {
        transform.position = GetMouseWorldPos() + _dragOffset;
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
        // ScreenToWorldPoint needs a depth from the camera; the z distance to this object keeps
        // the result on the object's plane.
        m.z = Mathf.Abs(_cam.transform.position.z - transform.position.z);
        return _cam.ScreenToWorldPoint(m);
    }
}
