/*
 * Spawns the boid population, rebuilds the shared QuadtreeRats from the boids' positions on a
 * timed coroutine, and holds the steering settings. Awake stores the inspector values of the
 * weights, steer force and fear radius as a baseline for ResetValues. ApplyValues and ResetValues
 * both copy the fear radius into FlowGrid, rebuild its flow field and then raise OnUpdateSettings
 * so that subscribers can re-read the values. FlowGrid reads worldHalfSize, worldCentre and
 * fearRadius from this singleton in its Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class QuadtreeCollisionRats : MonoBehaviour
{
    public static QuadtreeCollisionRats Instance;

    public QuadtreeRats quadtreeRats;

    public Boid boidPrefab;

    [Header("Boids Settings")]
    public int boidCount = 120;

    [Tooltip("The distance/radius for the boid to check other boids")]
    public float rayDistance;

    [Tooltip("Speed")]
    [Range(1, 20)] public float thrust;
    [Range(1, 200)] public float separationWeight;
    [Range(1, 200)] public float alignmentWeight;
    [Range(1, 200)] public float cohesionWeight;
    [Range(1, 200)] public float flowWeight;
    public float steerForce;
    public int fearRadius;

    private float ogSeparationWeight;
    private float ogAlignmentWeight;
    private float ogCohesionWeight;
    private float ogFlowWeight;
    private float ogSteerForce;
    private int ogFearRadius;

    [Header("World Bounds (XY)")]
    public Vector2 worldCentre = Vector2.zero;
    public Vector2 worldHalfSize = new Vector2(6, 3.5f);

    [Header("Quadtree Settings")]
    public int nodeCapacity = 4;
    public int maxDepth = 7;

    [Header("Optimisation")]
    public float rebuildInterval;
    [Tooltip("Limitation on how many neioghbouring boids can be processed")]
    public int maxNeighboursToProcess;

    [Header("Visuals")]
    public bool drawQuadtree = true;

    /// <summary>
    /// Raised after every ApplyValues or ResetValues, once FlowGrid has already been rebuilt.
    /// </summary>
    public event System.Action OnUpdateSettings;

    private readonly List<Boid> boids = new List<Boid>();

    #region Unity Methods

    void Awake()
    {
        if (Instance != null && Instance != this)
            Destroy(this);
        else
            Instance = this;

        // Baseline captured before any UI changes, so ResetValues restores the
        // inspector-configured values.
        ogSeparationWeight = separationWeight;
        ogAlignmentWeight = alignmentWeight;
        ogCohesionWeight = cohesionWeight;
        ogFlowWeight = flowWeight;
        ogSteerForce = steerForce;
        ogFearRadius = fearRadius;
    }

    void Start()
    {
        if (boidPrefab == null)
        {
            Debug.LogError("Please assign a Body prefab.");
            enabled = false;
            return;
        }

        // Spawn bodies
        for (int i = 0; i < boidCount; i++)
        {
            // Offsets are uniform within the half-size rectangle and are added to worldCentre
            // below, so every boid starts inside the world bounds with a random Z rotation.
            Vector2 pos = new Vector2(Random.Range(-worldHalfSize.x, worldHalfSize.x),
                Random.Range(-worldHalfSize.y, worldHalfSize.y));

            int hue = Random.Range(0, 360);
            int angle = Random.Range(0, 360);

            Quaternion rotation = Quaternion.Euler(0, 0, angle);

            Boid boid = Instantiate(boidPrefab,new Vector3(worldCentre.x + pos.x, worldCentre.y + pos.y, 0f), rotation,
                transform);

            boids.Add(boid);
        }

        // Rebuild the quadtree periodically.
        quadtreeRats = new QuadtreeRats(new AABB(worldCentre, worldHalfSize), nodeCapacity, maxDepth);
        StartCoroutine(RebuildQuadtreeLoop());
    }

    public void ResetValues()
    {
        separationWeight = ogSeparationWeight;
        alignmentWeight = ogAlignmentWeight;
        cohesionWeight = ogCohesionWeight;
        flowWeight = ogFlowWeight;
        steerForce = ogSteerForce;
        fearRadius = ogFearRadius;
        // FlowGrid keeps its own copy of the radius, so it must be pushed before the rebuild for
        // the new disk to apply.
        FlowGrid.Instance.fearRadius = fearRadius;
        FlowGrid.Instance.RebuildFromGoal();
        OnUpdateSettings?.Invoke();
    }

    public void ApplyValues(float newSeparationWeight, float newAlignmentWeight, float newCohesionWeight, float newFlowWeight, float newSteerForce, int newFearRadius)
    {
        separationWeight = newSeparationWeight;
        alignmentWeight = newAlignmentWeight;
        cohesionWeight = newCohesionWeight;
        flowWeight = newFlowWeight;
        steerForce = newSteerForce;
        fearRadius = newFearRadius;
        FlowGrid.Instance.fearRadius = fearRadius;
        FlowGrid.Instance.RebuildFromGoal();
        OnUpdateSettings?.Invoke();
    }

    #endregion

    IEnumerator RebuildQuadtreeLoop()
    {
        while (true)
        {
            // The tree is rebuilt from scratch each pass instead of being updated, so between
            // passes queries see positions from the last rebuild.
            quadtreeRats.Clear(new AABB(worldCentre, worldHalfSize));
            for (int i = 0; i < boids.Count; i++)
            {
                // Skips boids that have been destroyed since spawning.
                if (boids[i] != null) quadtreeRats.Insert(boids[i]);
            }

            yield return new WaitForSeconds(rebuildInterval);
        }
    }

    #region Debugging

    void OnDrawGizmos()
    {
        // World bounds
        Vector3[] c = new AABB(worldCentre, worldHalfSize).Corners();

        Gizmos.color = new Color(0.2f, 0.6f, 1f, 0.85f);

        // Joins consecutive corners and wraps from the last back to the first to close the
        // rectangle.
        for (int i = 0; i < 4; i++)
        {
            Gizmos.DrawLine(c[i], c[(i + 1) % 4]);
        }

        if (drawQuadtree && quadtreeRats != null)
        {
            quadtreeRats.DrawGizmos();
        }
    }

    #endregion
}
