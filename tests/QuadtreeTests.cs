using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The scripts keep static singletons, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class QuadtreeTests
{
    static Boid At(float x, float y)
    {
        var boid = new GameObject("Boid").AddComponent<Boid>();
        boid.transform.position = new Vector3(x, y, 0);
        return boid;
    }

    static List<Boid> Query(QuadtreeRats tree, Vector2 centre, Vector2 halfSize)
    {
        var found = new List<Boid>();
        tree.Query(new AABB(centre, halfSize), found);
        return found;
    }

    [Fact]
    public void SplitsWithinItsLimitsAndFindsTheBoidsInAnArea()
    {
        SceneHost.NewScene();
        var world = new AABB(Vector2.zero, new Vector2(4, 4));
        var tree = new QuadtreeRats(world, 2, 1);
        Boid edge = At(1, 1), inside = At(2, 2), outside = At(3.1f, 3.1f);
        tree.Insert(edge);
        tree.Insert(inside);
        Assert.Equal(1, tree.CountNodes());
        tree.Insert(outside);
        // Three boids over a capacity of two split the root; the full quarter is at maxDepth.
        Assert.Equal(5, tree.CountNodes());
        Boid lowLeft = At(-2, -2), deep = At(2.5f, 2.5f), stray = At(5, 5);
        tree.Insert(lowLeft);
        tree.Insert(deep);
        tree.Insert(stray);
        Assert.Equal(5, tree.CountNodes());

        // Edges are inclusive: (1, 1) is found, (3.1, 3.1) is not.
        Assert.Equal(new HashSet<Boid> { edge, inside, deep }, Query(tree, new Vector2(2, 2), new Vector2(1, 1)).ToHashSet());
        Assert.Equal(new HashSet<Boid> { edge, inside, lowLeft }, Query(tree, Vector2.zero, new Vector2(2, 2)).ToHashSet());
        // A boid outside the world stays in the root and is still found.
        Assert.Equal(new[] { stray }, Query(tree, new Vector2(5, 5), new Vector2(1.5f, 1.5f)));

        tree.Clear(world);
        Assert.Equal(1, tree.CountNodes());
        Assert.Empty(Query(tree, Vector2.zero, new Vector2(4, 4)));
    }
}
