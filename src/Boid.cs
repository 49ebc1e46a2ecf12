/*
 * Steers a 2D flocking agent on each physics step. It queries the shared quadtree for nearby
 * agents, blends separation, alignment, cohesion, a flow-field sample and wall avoidance into one
 * steering vector, then turns toward the result and writes it to the Rigidbody2D velocity. Tuning
 * values are copied from the QuadtreeCollisionRats singleton in Start and again each time its
 * OnUpdateSettings event fires, so that singleton must exist before this component is enabled.
 * foundNeighbours is rebuilt every FixedUpdate and is also read by the gizmo drawing.
 */
using System.Collections.Generic;
using UnityEngine;

public class Boid : MonoBehaviour
{
    private int rayCount;
    public List<Boid> foundNeighbours = new List<Boid>();
    private float rayDistance;
    private Rigidbody2D rb;
    private float thrust;
    /// <summary>
    /// Besides the separation term, this value also scales the wall-avoidance push.
    /// </summary>
    public float separationWeight;
    private float alignmentWeight;
    private float cohesionWeight;
    private float flowWeight;
    private float steerForce;

    private int maxNeighboursToProcess;
    public Vector2 Position
    {
        get
        {
            return new Vector2(transform.position.x, transform.position.y);
        }
    }
    public float radius = 0.15f;

    void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
    }

    void Start()
    {
        UpdateSettings();
    }
    void FixedUpdate()
    {
        // The list is emptied first so it holds only this step's query result.
        foundNeighbours.Clear();
        Vector2 halfSize = new Vector2(rayDistance, rayDistance);
        // The query box is a square of side 2 * rayDistance. CalcMovement later drops the hits in
        // its corners that lie outside the circle of that radius.
        AABB range = new AABB(transform.position, halfSize);
        QuadtreeCollisionRats.Instance.quadtreeRats.Query(range, foundNeighbours);
        Vector2 force = CalcMovement();
        Move(force);
    }

    void OnEnable()
    {
        QuadtreeCollisionRats.Instance.OnUpdateSettings += UpdateSettings;
    }
    void OnDisable()
    {
        // Unsubscribe from event
        QuadtreeCollisionRats.Instance.OnUpdateSettings -= UpdateSettings;
    }
    void UpdateSettings()
    {
        rayDistance = QuadtreeCollisionRats.Instance.rayDistance;
        thrust = QuadtreeCollisionRats.Instance.thrust;
        separationWeight = QuadtreeCollisionRats.Instance.separationWeight;
        alignmentWeight = QuadtreeCollisionRats.Instance.alignmentWeight;
        cohesionWeight = QuadtreeCollisionRats.Instance.cohesionWeight;
        steerForce = QuadtreeCollisionRats.Instance.steerForce;
        flowWeight = QuadtreeCollisionRats.Instance.flowWeight;

        maxNeighboursToProcess = QuadtreeCollisionRats.Instance.maxNeighboursToProcess;
    }
    void Move(Vector2 steeringForce)
    {
        // Thrust along the facing is not scaled by the timestep, while steering is. For example,
        // thrust 2, steering (0, 5) and dt 0.02 give transform.up * 2 + (0, 0.1).
        Vector2 moveForce = (Vector2)(transform.up * thrust) + steeringForce * Time.fixedDeltaTime;
        // The facing only turns a fraction steerForce * dt toward the new direction each step, so
        // turns are gradual.
        if (moveForce != Vector2.zero)
            transform.up = Vector3.Lerp(transform.up, ((Vector3)moveForce).normalized, steerForce * Time.fixedDeltaTime);
        rb.linearVelocity = moveForce;
    }
    Vector2 CalcMovement()
    {
        Vector2 wallSteer = CalculateWallAvoidance();
        Vector2 flowFieldSteer = Vector2.zero;
        // Sample the flow field (if present) and add a steering contribution
        if (FlowGrid.Instance != null)
        {
            Vector2 desired = FlowGrid.Instance.SampleFlow(transform.position);
            flowFieldSteer = desired * flowWeight;
        }

        Vector2 separationSteer = Vector2.zero;
        Vector2 alignmentSteer = Vector2.zero;
        Vector2 cohesionSteer = Vector2.zero;
        Vector2 centerOfMass = Vector2.zero;
        int neighbourCount = 0;

        foreach (var boid in foundNeighbours)
        {
            // The query result can include this agent itself, so it is skipped before the cap is
            // checked.
            if (boid == this) continue;
            // Only accepted neighbours count toward the cap, in list order. A cap of 0 leaves only
            // the wall and flow terms.
            if (neighbourCount >= maxNeighboursToProcess) break;

            Transform other = boid.transform;
            Vector2 offset = (Vector2)transform.position - (Vector2)other.position;
            float sqrDist = offset.sqrMagnitude;
            if (sqrDist > rayDistance * rayDistance) continue;

            // SEPARATION
            // A neighbour at the same point has no direction; 0 / 0 would make the sum NaN.
            if (sqrDist > 0f) separationSteer += offset.normalized / offset.magnitude;

            // ALIGNMENT
            alignmentSteer += (Vector2)other.up;

            // COHESION
            centerOfMass += (Vector2)other.position;

            neighbourCount++;
        }

        // With no neighbours, the three flocking terms are skipped entirely.
        if (neighbourCount == 0)
            return wallSteer + flowFieldSteer;

        // These two divisions do not change direction, since both sums are normalized below. Only
        // the centre of mass needs its average.
        separationSteer /= neighbourCount;
        alignmentSteer /= neighbourCount;
        centerOfMass /= neighbourCount;

        Vector2 cohesionVector = centerOfMass - (Vector2)transform.position;
        cohesionSteer = cohesionVector.normalized;

        // Each flocking term is normalized, so its weight alone sets its size. A zero vector
        // normalizes to zero and adds nothing.
        return separationSteer.normalized * separationWeight +
               alignmentSteer.normalized * alignmentWeight +
               cohesionSteer.normalized * cohesionWeight +
               flowFieldSteer +
               wallSteer;
    }
    /// <summary>
    /// Within rayDistance of an edge, the agent is pushed inward on that axis. Near the lower-left
    /// corner the push is (1, 1) normalized, about (0.707, 0.707), times separationWeight * 4.
    /// </summary>
    Vector2 CalculateWallAvoidance()
    {
        // Get world bounds from QuadtreeCollisionRats
        Vector2 worldCentre = QuadtreeCollisionRats.Instance.worldCentre;
        Vector2 worldHalfSize = QuadtreeCollisionRats.Instance.worldHalfSize;

        float minX = worldCentre.x - worldHalfSize.x;
        float maxX = worldCentre.x + worldHalfSize.x;
        float minY = worldCentre.y - worldHalfSize.y;
        float maxY = worldCentre.y + worldHalfSize.y;

        Vector2 avoidance = Vector2.zero;
        Vector2 pos = transform.position;

        // Check X axis
        if (pos.x <= minX + rayDistance)
            avoidance.x = 1f; // steer right
        else if (pos.x >= maxX - rayDistance)
            avoidance.x = -1f; // steer left

        // Check Y axis
        if (pos.y <= minY + rayDistance)
            avoidance.y = 1f; // steer up
        else if (pos.y >= maxY - rayDistance)
            avoidance.y = -1f; // steer down

        // Normalize so multiple axes combine correctly
        if (avoidance != Vector2.zero)
            return avoidance.normalized * separationWeight * 4f; // stronger weight to overpower other forces

        return Vector2.zero;
    }
    

    void CastRays()
    {
    }
    /// <summary>
    /// The square shows the query box and the sphere shows the distance filter. Neighbour lines use
    /// the same filter but ignore the neighbour cap.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        // Draw bounding box
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireCube(transform.position, new Vector3(rayDistance * 2, rayDistance * 2, 0));
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position, rayDistance);

        // Draw lines to neighbours
        if (foundNeighbours != null)
        {
            Gizmos.color = Color.yellow;
            foreach (var boid in foundNeighbours)
            {
                if (boid != null && boid != this)
                {
                    Vector2 offset = (Vector2)transform.position - (Vector2)boid.transform.position;
                    if (offset.sqrMagnitude <= rayDistance * rayDistance)
                    {
                        Gizmos.DrawLine(transform.position, boid.transform.position);
                    }
                }
            }
        }
    }
}
