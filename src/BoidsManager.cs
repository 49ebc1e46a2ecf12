/*
 * Scene-wide singleton that, on Start, instantiates boidCount copies of a prefab near its own
 * position, each with a random heading. Its public fields hold ray and steering settings for the
 * boids.
 */
using UnityEngine;
using Random = UnityEngine.Random;
public class BoidsManager : MonoBehaviour {
    public static BoidsManager Instance;


    [SerializeField] private GameObject boidPrefab;
    [SerializeField] private int boidCount;
    public int rayCount;
    public float rayDistance;
    public LayerMask targetLayer;
    public float thrust;
    public float separation;
    public float alignment;
    public float cohesion;
    public float steer;


    /// <summary>
    /// A duplicate destroys only this component, not its GameObject, so Instance keeps pointing at
    /// the first manager.
    /// </summary>
    void Awake() {
        if (Instance != null && Instance != this) {
            Destroy(this);
            return;
        }

        Instance = this;
    }

    void Start() {

        SpawnBoids();
    }

    // Update is called once per frame
    void Update() {

    }

    void SpawnBoids() {
        for (int i = 0; i < boidCount; i++) {
            var random = Random.Range(0, 360);
            var angle = Random.Range(0, 360);
            // Integer Random.Range excludes its maximum, so offsets are whole units from -5 to 4,
            // putting boids on a 10 by 10 set of points, and angles are whole degrees from 0 to
            // 359.
            var offsetX = Random.Range(-5, 5);
            var offsetY = Random.Range(-5, 5);
            Vector3 spawnPosition = new Vector3(transform.position.x + offsetX, transform.position.y + offsetY, transform.position.z);
            Quaternion spawnRotation = Quaternion.Euler(0, 0, angle);
            Instantiate(boidPrefab, spawnPosition, spawnRotation);
        }
    }
}
