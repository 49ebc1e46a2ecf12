/*
 * Axis-aligned rectangle stored as a centre and half extents; point and overlap tests compare the
 * centre distance on each axis against the half sizes.
 */
using UnityEngine;
using System;

[Serializable]
public struct AABB {
    public Vector2 centre;
    public Vector2 halfSize;

    public AABB(Vector2 centre, Vector2 halfSize) {
        this.centre = centre;
        this.halfSize = halfSize;
    }

    public bool ContainsPoint(Vector2 point) {
        var a = Mathf.Abs(point.x - centre.x) <= halfSize.x;
        var b = Mathf.Abs(point.y - centre.y) <= halfSize.y;
        return a && b;
    }

    /// <summary>
    /// Boxes overlap when, on both axes, the centre gap is within the summed half sizes, and
    /// touching edges count, e.g. centres at x 0 and 2 with half widths 1 and 1.
    /// </summary>
    public bool Intersects(AABB other) {
        var a = Mathf.Abs(centre.x - other.centre.x) <= (halfSize.x + other.halfSize.x);
        var b = Mathf.Abs(centre.y - other.centre.y) <= (halfSize.y + other.halfSize.y);
        return a && b;
    }

    /// <summary>
    /// Corners run clockwise from bottom-left at z 0, e.g. centre (0,0) with half size (1,1) gives
    /// (-1,-1), (-1,1), (1,1), (1,-1).
    /// </summary>
    public Vector3[] Corners() {
        var v1 = new Vector3(centre.x - halfSize.x, centre.y - halfSize.y, 0);
        var v2 = new Vector3(centre.x - halfSize.x, centre.y + halfSize.y, 0);
        var v3 = new Vector3(centre.x + halfSize.x, centre.y + halfSize.y, 0);
        var v4 = new Vector3(centre.x + halfSize.x, centre.y - halfSize.y, 0);
        return new[] { v1, v2, v3, v4 };
    }
}
