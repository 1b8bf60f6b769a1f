using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

/// <summary>
/// Image that draws only where the stencil does not match, cutting a hole through a mask.
/// </summary>
public class MaskCutoutUI : Image
{
    private Material cutoutMaterial;

    public override Material materialForRendering
    {
        get
        {
            // Builds a new material on every read, so the base material stays unchanged. The copy
            // from the previous read is destroyed, so copies do not pile up.
            if (cutoutMaterial != null)
            {
                Destroy(cutoutMaterial);
            }
            Material material = new Material(base.materialForRendering);
            material.SetInt("_StencilComp", (int) CompareFunction.NotEqual);
            return cutoutMaterial = material;
        }
    }
}
