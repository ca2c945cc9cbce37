/*
 * Scales the button's RectTransform every frame by sampling PulseScaleCurve over a repeating cycle
 * of PulseInterval seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonPulse: MonoBehaviour
{
    public AnimationCurve PulseColorCurve;
    public AnimationCurve PulseScaleCurve;

    public float PulseInterval;
    private float elapsedTime;
    private float percentComplete;
    private float newColor;
    private float newScale;
    public Image ButtonImage;
    public RectTransform ButtonTransform;

    // Start is called before the first frame update
    void Start()
    {
        // Overrides any inspector value, so each cycle lasts 2 seconds.
        PulseInterval = 2;
    }

    // Update is called once per frame
    void Update()
    {
        elapsedTime += Time.deltaTime;
        if (elapsedTime > PulseInterval)
        {
            // Resetting to 0 drops the overshoot. For example, 1.5 s into a cycle samples the
            // curve at 0.75.
            elapsedTime = 0;
        }
        percentComplete = elapsedTime / PulseInterval;
        newScale = PulseScaleCurve.Evaluate(percentComplete);
        ButtonTransform.localScale = Vector3.one * newScale;
    }
}
