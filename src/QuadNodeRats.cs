using System.Collections.Generic;
using UnityEngine;

public class QuadNodeRats
{
    private readonly AABB _bounds;
    private readonly int _depth;
    private readonly int _nodeCapacity;
    private readonly int _maxDepth;

    private readonly List<Boid> _boids = new List<Boid>();
    private QuadNodeRats[] _children;

    public QuadNodeRats(AABB bounds, int depth, int nodeCapacity, int maxDepth)
    {
        _bounds = bounds;
        _depth = depth;
        _nodeCapacity = nodeCapacity;
        _maxDepth = maxDepth;
    }

    /// <summary>
    /// One boid over capacity splits the node into four quarters, unless it is at maxDepth, where
    /// it keeps them all.
    /// </summary>
    public void Insert(Boid boid)
    {
        if (_children != null)
        {
            if (!InsertIntoChild(boid)) _boids.Add(boid);
            return;
        }

        _boids.Add(boid);
        if (_boids.Count > _nodeCapacity && _depth < _maxDepth)
            Subdivide();
    }

    void Subdivide()
    {
        Vector2 quarter = _bounds.halfSize * 0.5f;
        _children = new QuadNodeRats[4];
        for (int i = 0; i < 4; i++)
        {
            Vector2 offset = new Vector2(i % 2 == 0 ? -quarter.x : quarter.x, i < 2 ? -quarter.y : quarter.y);
            _children[i] = new QuadNodeRats(new AABB(_bounds.centre + offset, quarter), _depth + 1, _nodeCapacity, _maxDepth);
        }

        // A boid that no quarter holds, such as one that strayed out of the world, stays here.
        var held = new List<Boid>(_boids);
        _boids.Clear();
        foreach (var boid in held)
        {
            if (!InsertIntoChild(boid)) _boids.Add(boid);
        }
    }

    bool InsertIntoChild(Boid boid)
    {
        foreach (var child in _children)
        {
            if (child._bounds.ContainsPoint(boid.Position))
            {
                child.Insert(boid);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Only nodes whose bounds intersect the area are searched.
    /// </summary>
    public void Query(AABB area, List<Boid> results)
    {
        if (!_bounds.Intersects(area)) return;

        foreach (var boid in _boids)
        {
            if (area.ContainsPoint(boid.Position)) results.Add(boid);
        }

        if (_children == null) return;
        foreach (var child in _children)
            child.Query(area, results);
    }

    public int CountNodes()
    {
        int count = 1;
        if (_children != null)
        {
            foreach (var child in _children)
                count += child.CountNodes();
        }
        return count;
    }

    /// <summary>
    /// Deeper nodes are drawn redder, the deepest possible fully red.
    /// </summary>
    public void DrawGizmos(int maxDepth)
    {
        Vector3[] c = _bounds.Corners();
        Gizmos.color = Color.Lerp(Color.green, Color.red, _depth / (float)Mathf.Max(1, maxDepth));
        for (int i = 0; i < 4; i++)
        {
            Gizmos.DrawLine(c[i], c[(i + 1) % 4]);
        }

        if (_children == null) return;
        foreach (var child in _children)
            child.DrawGizmos(maxDepth);
    }
}
