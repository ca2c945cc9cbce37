/*
 * Sets how one campaign-map interactable looks and whether it can be clicked, based on its type
 * and state fields. Awake caches the collider. For watering holes it also caches the mesh
 * renderer, the glow renderer and a material instance. It then copies the inspector edge colours
 * into private fields. UpdateInteractable reads the current state and pushes it into shader
 * properties, the glow child, the mesh renderer and the collider. It has no per-frame update, so a
 * state change only shows once it is called. Boat and base camp types return before any of that
 * runs.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class CampaignMapInteractableObject : MonoBehaviour
{
    public enum CampaignMapInteractableObjectTypes
    {
        WateringHole,
        BaseCamp,
        Boat
    }

    public enum CampaignMapInteractableObjectStates
    {
        Discovered,
        DiscoveredAndSelected,
        Complete,
        CompleteAndSelected,
        Upcoming,
        Future,
        Locked,
        Boat
    }



    /// <summary>
    /// Read in Awake to decide which components to cache, so it must be set before the object
    /// wakes.
    /// </summary>
    public CampaignMapInteractableObjectTypes CampaignMapInteractableObjectType;
    public CampaignMapInteractableObjectStates CampaignMapInteractableObjectState;
    /// <summary>
    /// Used for both selected states; NormalEdgeColor is used for Discovered and Complete.
    /// </summary>
    public Color HighlightedEdgeColor;
    public Color NormalEdgeColor;

    /// <summary>
    /// Renderer.material returns a per-object copy, so the shader values set below change only this
    /// watering hole.
    /// </summary>
    private Material _wateringHoleMaterialInstance;
    /// <summary>
    /// The discovered and undiscovered pairs get identical values in Awake, and only the discovered
    /// ones are read.
    /// </summary>
    private Color _edgeDiscoveredNormalColor;
    private Color _edgeUndiscoveredNormalColor;
    private Color _edgeDiscoveredHighlightedColor;
    private Color _edgeUndiscoveredHighlightedColor;
    private MeshRenderer _meshRenderer;
    private MeshRenderer _glowMeshRenderer;
    private BoxCollider _boxCollider;

    void Awake()
    {
        if (CampaignMapInteractableObjectType == CampaignMapInteractableObjectTypes.WateringHole)
        {
            _meshRenderer = GetComponent<MeshRenderer>();
            // Expects the glow renderer on the first child.
            _glowMeshRenderer = transform.GetChild(0).GetComponent<MeshRenderer>();
            _wateringHoleMaterialInstance = _meshRenderer.material;
        }
        _boxCollider = GetComponent<BoxCollider>();

        _edgeUndiscoveredNormalColor = NormalEdgeColor;
        _edgeDiscoveredNormalColor = NormalEdgeColor;

        _edgeDiscoveredHighlightedColor = HighlightedEdgeColor;
        _edgeUndiscoveredHighlightedColor = HighlightedEdgeColor;
    }

    public void UpdateInteractable()
    {
        // The boat will have its own script to drive specific things about it.
        if (CampaignMapInteractableObjectType == CampaignMapInteractableObjectTypes.Boat)
            return;

        // After these two returns, the switch below only ever runs for watering holes, the one
        // remaining type.
        if (CampaignMapInteractableObjectType == CampaignMapInteractableObjectTypes.BaseCamp)
            return;

        // This is for interactables that are fixed objects with edges in the actual mesh. Currently watering holes.
        switch (CampaignMapInteractableObjectState)
        {
            // Unselected discovered state: full colour, normal edge, no ripple, no glow.
            case CampaignMapInteractableObjectStates.Discovered:
                _wateringHoleMaterialInstance.SetFloat("_DiscoveredUndiscovered", 0f);
                _wateringHoleMaterialInstance.SetFloat("_Desaturate", 0f);
                _wateringHoleMaterialInstance.SetColor("_EdgeNormal", _edgeDiscoveredNormalColor);
                _wateringHoleMaterialInstance.SetFloat("_RippleAmount", 0f);
                _glowMeshRenderer.enabled = false;
                break;
            // Selecting switches to the highlighted edge, turns ripples on and shows the glow.
            case CampaignMapInteractableObjectStates.DiscoveredAndSelected:
                _wateringHoleMaterialInstance.SetFloat("_DiscoveredUndiscovered", 0f);
                _wateringHoleMaterialInstance.SetFloat("_Desaturate", 0f);
                _wateringHoleMaterialInstance.SetColor("_EdgeNormal", _edgeDiscoveredHighlightedColor);
                _wateringHoleMaterialInstance.SetFloat("_RippleAmount", 1f);
                _glowMeshRenderer.enabled = true;
                break;
            // Complete states match the discovered ones except that colour is desaturated by 0.75.
            case CampaignMapInteractableObjectStates.CompleteAndSelected:
                _wateringHoleMaterialInstance.SetFloat("_DiscoveredUndiscovered", 0f);
                _wateringHoleMaterialInstance.SetFloat("_Desaturate", 0.75f);
                _wateringHoleMaterialInstance.SetColor("_EdgeNormal", _edgeDiscoveredHighlightedColor);
                _wateringHoleMaterialInstance.SetFloat("_RippleAmount", 1f);
                _glowMeshRenderer.enabled = true;
                break;
            case CampaignMapInteractableObjectStates.Complete:
                _wateringHoleMaterialInstance.SetFloat("_DiscoveredUndiscovered", 0f);
                _wateringHoleMaterialInstance.SetFloat("_Desaturate", 0.75f);
                _wateringHoleMaterialInstance.SetColor("_EdgeNormal", _edgeDiscoveredNormalColor);
                _wateringHoleMaterialInstance.SetFloat("_RippleAmount", 0f);
                _glowMeshRenderer.enabled = false;
                break;
            // Only the discovered flag and ripple are set here; desaturation and edge colour keep
            // whatever the previous state left.
            case CampaignMapInteractableObjectStates.Upcoming:
                _wateringHoleMaterialInstance.SetFloat("_DiscoveredUndiscovered", 1f);
                _wateringHoleMaterialInstance.SetFloat("_RippleAmount", 0f);
                _glowMeshRenderer.enabled = false;
                break;
            // Locked and Future touch only the glow, so all shader values stay as the last state
            // set them.
            case CampaignMapInteractableObjectStates.Locked:
                _glowMeshRenderer.enabled = false;
                break;
            case CampaignMapInteractableObjectStates.Future:
                _glowMeshRenderer.enabled = false;
                break;
        }

        // Future hides the mesh and disables clicks. Upcoming stays visible but unclickable. Every
        // other state, Locked included, is visible and clickable.
        if (CampaignMapInteractableObjectState == CampaignMapInteractableObjectStates.Future)
        {
            _boxCollider.enabled = false;
            _meshRenderer.enabled = false;
        }
        else if (CampaignMapInteractableObjectState == CampaignMapInteractableObjectStates.Upcoming)
        {
            _boxCollider.enabled = false;
            _meshRenderer.enabled = true;
        }
        else
        {
            _boxCollider.enabled = true;
            _meshRenderer.enabled = true;
        }

    }

    Material _dashedLineMaterial;
    public float PathPercent;

    public void GrowDashedLine()
    {
    }


}
