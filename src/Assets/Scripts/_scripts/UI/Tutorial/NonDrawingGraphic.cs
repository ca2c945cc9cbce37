using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A graphic for adding raycast checking to an image
/// </summary>
public class NonDrawingGraphic : Graphic
{
    /// <inheritdoc />
    public override void SetMaterialDirty() { return; }

    /// <inheritdoc />
    public override void SetVerticesDirty() { return; }

    /// <inheritdoc />
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        // Clearing the mesh draws nothing, but the Graphic still takes part in UI raycasts. The
        // empty dirty overrides skip rebuilds that would have no effect.
        vh.Clear();
    }
}
