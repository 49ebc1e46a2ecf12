/*
 * Holds the root QuadNodeRats and forwards inserts, area queries, node counts and gizmo drawing to
 * it. The constructor clamps capacity to at least 1 and depth to at least 0. Clear discards the
 * whole tree by replacing the root with a fresh, empty node.
 */
using System.Collections.Generic;
using UnityEngine;

public class QuadtreeRats
{
    public readonly int nodeCapacity;
    public readonly int maxDepth;

    private QuadNodeRats _root;

    public QuadtreeRats(AABB rootBounds, int nodeCapacity, int maxDepth)
    {
        this.nodeCapacity = Mathf.Max(1, nodeCapacity);
        this.maxDepth = Mathf.Max(0, maxDepth);
        _root = new QuadNodeRats(rootBounds, 0, this.nodeCapacity, this.maxDepth);
    }

    public void Clear(AABB newRootBounds)
    {
        _root = new QuadNodeRats(newRootBounds, 0, nodeCapacity, maxDepth);
    }

    public void Insert(Boid boid)
    {
        _root.Insert(boid);
    }

    public void Query(AABB area, List<Boid> results)
    {
        _root.Query(area, results);
    }

    public int CountNodes()
    {
        return _root.CountNodes();
    }

    public void DrawGizmos()
    {
        _root.DrawGizmos(maxDepth);
    }
}
