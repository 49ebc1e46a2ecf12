/*
 * Binds six sliders and their labels to the QuadtreeCollisionRats settings. On Start it resets the
 * simulation to its baseline values and copies them into the sliders. ApplyValues sends the
 * current slider values back, truncating the fear slider to an int. UpdateValues refreshes the
 * labels.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI : MonoBehaviour
{
    [SerializeField] private Slider separationSlider;
    [SerializeField] private Slider alignmentSlider;
    [SerializeField] private Slider cohesionSlider;
    [SerializeField] private Slider flowSlider;
    [SerializeField] private Slider steerSlider;
    [SerializeField] private Slider fearSlider;

    [SerializeField] private TextMeshProUGUI separationText;
    [SerializeField] private TextMeshProUGUI alignmentText;
    [SerializeField] private TextMeshProUGUI cohesionText;
    [SerializeField] private TextMeshProUGUI flowText;
    [SerializeField] private TextMeshProUGUI steerText;
    [SerializeField] private TextMeshProUGUI fearText;
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        ResetValues();
    }

    public void ApplyValues()
    {
        QuadtreeCollisionRats.Instance.ApplyValues(separationSlider.value, alignmentSlider.value, cohesionSlider.value, flowSlider.value, steerSlider.value, (int)fearSlider.value);
    }

    public void ResetValues()
    {
        QuadtreeCollisionRats.Instance.ResetValues();

        separationSlider.value = QuadtreeCollisionRats.Instance.separationWeight;
        alignmentSlider.value = QuadtreeCollisionRats.Instance.alignmentWeight;
        cohesionSlider.value = QuadtreeCollisionRats.Instance.cohesionWeight;
        flowSlider.value = QuadtreeCollisionRats.Instance.flowWeight;
        steerSlider.value = QuadtreeCollisionRats.Instance.steerForce;
        // Done after the reset so that the sliders show the restored baseline, not stale values.
        fearSlider.value = QuadtreeCollisionRats.Instance.fearRadius;

        UpdateValues();
    }

    public void UpdateValues()
    {
        // Convert.ToInt32 rounds to the nearest integer with ties to even, so 2.5 shows as 2 and
        // 3.5 as 4.
        separationText.text = System.Convert.ToInt32(separationSlider.value).ToString();
        alignmentText.text = System.Convert.ToInt32(alignmentSlider.value).ToString();
        cohesionText.text = System.Convert.ToInt32(cohesionSlider.value).ToString();
        flowText.text = System.Convert.ToInt32(flowSlider.value).ToString();
        steerText.text = System.Convert.ToInt32(steerSlider.value).ToString();
        fearText.text = System.Convert.ToInt32(fearSlider.value).ToString();
    }
}
