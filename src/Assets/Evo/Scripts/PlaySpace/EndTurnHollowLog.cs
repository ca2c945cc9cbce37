/*
 * Animates an end-turn control made of a text mesh, a light and this object's own rotation. Each
 * public trigger starts a coroutine that snaps the parts to a start state, then linearly
 * interpolates toward an end state over a configured duration, advancing by Time.deltaTime once
 * per frame. Reveal fades the text from the off to the on colour and the light from zero to normal
 * intensity. Press brightens the light, tilts the object 15 degrees about X and fades the text
 * from white to the on colour. Release runs back to zero light, upright and the off colour, then
 * switches the light off. No trigger stops a coroutine already running, so overlapping triggers
 * each write the same properties every frame until their own durations end.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EndTurnHollowLog : MonoBehaviour
{
    public TextMeshPro EndTurnTextMesh;
    public Color TextOffColor;
    public Color TextOnColor;

    public Light LogLight;
    public float LightNormalIntensity;
    public float LightPressedIntensity;

    public float RevealTime;
    public float PressTime;
    public float ReleaseTime;
    public float HoverTime;

    public void RevealEndTurn()
    {
        StartCoroutine(this.RevealEndTurnCo());
    }

    public void PressEndTurn()
    {
        StartCoroutine(this.PressEndTurnCo());
    }

    public void ReleaseEndTurn()
    {
        StartCoroutine(this.ReleaseEndTurnCo());
    }

    /// <summary>
    /// Shows or hides the text and light objects together; enabling also replays the reveal
    /// animation from zero light.
    /// </summary>
    public void SetEnabled(bool enabled)
    {
        this.EndTurnTextMesh.gameObject.SetActive(enabled);
        this.LogLight.gameObject.SetActive(enabled);

        if (enabled)
        {
            this.RevealEndTurn();
        }
    }

    public void PointerEnterEndTurn()
    {
        StartCoroutine(this.PointerEnterEndTurnCo());
    }

    public void PointerExitEndTurn()
    {
        StartCoroutine(this.PointerExitEndTurnCo());
    }

    /// <summary>
    /// Starts at the on colour and moves toward white over HoverTime. The last value written is the
    /// one from the last frame with elapsed time below HoverTime, so the text stops short of pure
    /// white: with HoverTime 0.2 and 0.05 s frames, t runs 0, 0.25, 0.5, 0.75 and the loop ends at
    /// 75%. A HoverTime of zero or less skips the loop and leaves the first colour.
    /// </summary>
    private IEnumerator PointerEnterEndTurnCo()
    {
        this.EndTurnTextMesh.color = this.TextOnColor;

        float elapsedTime = 0.0f;
        while (elapsedTime < this.HoverTime)
        {
            this.EndTurnTextMesh.color = Color.Lerp(this.TextOnColor, Color.white, (elapsedTime / this.HoverTime));
            elapsedTime += Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Mirror of the hover-enter fade, from white back toward the on colour, with the same
    /// stop-short behaviour.
    /// </summary>
    private IEnumerator PointerExitEndTurnCo()
    {
        this.EndTurnTextMesh.color = Color.white;

        float elapsedTime = 0.0f;
        while (elapsedTime < this.HoverTime)
        {
            this.EndTurnTextMesh.color = Color.Lerp(Color.white, this.TextOnColor, (elapsedTime / this.HoverTime));
            elapsedTime += Time.deltaTime;
            yield return null;
        }
    }

    private IEnumerator RevealEndTurnCo()
    {
        // Activates the text object and turns the light on at zero so the fade starts from
        // darkness even if the log was hidden or released before.
        this.EndTurnTextMesh.gameObject.SetActive(true);
        this.LogLight.enabled = true;
        this.LogLight.intensity = 0.0f;

        float         elapsedTime   = 0.0f;

        this.EndTurnTextMesh.color = this.TextOffColor;
        while (elapsedTime < this.RevealTime)
        {
            this.EndTurnTextMesh.color = Color.Lerp(this.TextOffColor, this.TextOnColor, (elapsedTime / this.RevealTime));
            this.LogLight.intensity = Mathf.Lerp(0.0f, this.LightNormalIntensity, (elapsedTime / this.RevealTime));

            elapsedTime += Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Values are snapped first so the press always starts from the normal light, upright rotation
    /// and white text, whatever an earlier animation left.
    /// </summary>
    private IEnumerator PressEndTurnCo()
    {
        this.EndTurnTextMesh.color = Color.white;
        this.LogLight.intensity      = this.LightNormalIntensity;
        this.transform.localRotation = Quaternion.identity;

        float elapsedTime = 0.0f;
        while (elapsedTime < this.PressTime)
        {
            this.LogLight.intensity      = Mathf.Lerp(this.LightNormalIntensity, this.LightPressedIntensity, (elapsedTime / this.PressTime));
            this.transform.localRotation = Quaternion.Lerp(Quaternion.identity, Quaternion.Euler(15.0f, 0.0f, 0.0f), elapsedTime / this.PressTime);
            this.EndTurnTextMesh.color = Color.Lerp(Color.white, this.TextOnColor, elapsedTime / this.PressTime);

            elapsedTime += Time.deltaTime;
            yield return null;
        }
    }

    private IEnumerator ReleaseEndTurnCo()
    {
        // Starts from the end state of a full press, even if the press animation was still
        // running.
        this.LogLight.intensity      = this.LightPressedIntensity;
        this.transform.localRotation = Quaternion.Euler(15.0f, 0.0f, 0.0f);
        this.EndTurnTextMesh.color = this.TextOnColor;

        float elapsedTime = 0.0f;
        while (elapsedTime < this.ReleaseTime)
        {
            this.LogLight.intensity      = Mathf.Lerp(this.LightPressedIntensity, 0.0f, (elapsedTime / this.ReleaseTime));
            this.transform.localRotation = Quaternion.Lerp(Quaternion.Euler(15.0f, 0.0f, 0.0f), Quaternion.identity, elapsedTime / this.ReleaseTime);
            this.EndTurnTextMesh.color = Color.Lerp(this.TextOnColor, this.TextOffColor, (elapsedTime / this.ReleaseTime));
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // Disabling the light makes it fully dark, since the interpolation loop ends before
        // intensity reaches zero.
        this.LogLight.enabled = false;
    }
}
