/*
 * Builds a fresh scene in code: a camera, a boid prefab, a flock with its steering weights, a flow
 * grid with goal and fear markers that both point at it, a UI panel whose slider and text fields
 * are filled in from SliderNames, and a manager. Everything it makes is kept in public readonly
 * fields and the two dictionaries so that Commands can reach it; private serialized fields are
 * written through Set.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The scene that Unity would load, built in code as the scene file would hold it. Building it
/// replaces the scene that was there; SceneHost.Play starts it.
/// </summary>
public class BoidsScene
{
    /// <summary>
    /// Each name gives two panel fields and a key in both dictionaries: "flow" gives the fields
    /// flowSlider and flowText. Commands lists the texts in this order.
    /// </summary>
    public static readonly string[] SliderNames = { "separation", "alignment", "cohesion", "flow", "steer", "fear" };

    public readonly Camera camera;
    public readonly GameObject boidPrefab;
    public readonly QuadtreeCollisionRats flock;
    public readonly FlowGrid grid;
    public readonly FlowGoal goal;
    public readonly FlowFear fear;
    public readonly UI panel;
    public readonly BoidsManager manager;
    public readonly Dictionary<string, Slider> sliders = new Dictionary<string, Slider>();
    public readonly Dictionary<string, TextMeshProUGUI> texts = new Dictionary<string, TextMeshProUGUI>();

    public BoidsScene()
    {
        // This is called before any object is made, so every object below is created after the old
        // scene has been replaced.
        SceneHost.NewScene();

        camera = new GameObject("Main Camera").AddComponent<Camera>();
        // The camera sits at z = -10, in front of the z = 0 plane. An orthographicSize of 4 shows
        // 8 units of height, y from -4 to 4.
        camera.transform.position = new Vector3(0, 0, -10);
        camera.orthographicSize = 4f;

        boidPrefab = SceneHost.Prefab("Boid");
        boidPrefab.AddComponent<Rigidbody2D>();
        boidPrefab.AddComponent<Boid>();

        flock = new GameObject("Flock").AddComponent<QuadtreeCollisionRats>();
        flock.boidPrefab = boidPrefab.GetComponent<Boid>();
        flock.boidCount = 60;
        flock.rayDistance = 0.8f;
        flock.thrust = 2f;
        flock.separationWeight = 40f;
        flock.alignmentWeight = 20f;
        flock.cohesionWeight = 10f;
        flock.flowWeight = 30f;
        flock.steerForce = 4f;
        flock.fearRadius = 1;
        flock.rebuildInterval = 0.1f;
        flock.maxNeighboursToProcess = 8;

        // Its own object: the grid destroys its children when it rebuilds.
        grid = new GameObject("FlowGrid").AddComponent<FlowGrid>();
        grid.cellSize = 2f;
        grid.cellSprite = new Sprite { name = "Blank" };

        goal = new GameObject("Goal").AddComponent<FlowGoal>();
        goal.transform.position = new Vector3(5, 2, 0);
        goal.grid = grid;
        fear = new GameObject("Fear").AddComponent<FlowFear>();
        fear.transform.position = new Vector3(-1, 0, 0);
        fear.grid = grid;

        panel = new GameObject("Panel").AddComponent<UI>();
        foreach (string name in SliderNames)
        {
            sliders[name] = new GameObject(name + "Slider").AddComponent<Slider>();
            texts[name] = new GameObject(name + "Text").AddComponent<TextMeshProUGUI>();
            Set(panel, name + "Slider", sliders[name]);
            Set(panel, name + "Text", texts[name]);
        }

        manager = new GameObject("BoidsManager").AddComponent<BoidsManager>();
        // The manager gets the prefab GameObject itself, while the flock above gets its Boid
        // component.
        Set(manager, "boidPrefab", boidPrefab);
        Set(manager, "boidCount", 5);
    }

    // Private [SerializeField] fields are set by reflection, as Unity's loader does.
    static void Set(object target, string field, object value)
    {
        // Only non-public instance fields are found. If the name is missing, GetField gives null
        // and the SetValue call then throws. A value of the wrong type makes SetValue throw
        // ArgumentException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
