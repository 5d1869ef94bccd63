/*
 * Temporarily covers every mesh and skinned mesh renderer found under this object in Awake with a
 * single highlight material, then restores the originals. Highlight copies the original shared
 * material arrays only when none are recorded, so repeated highlights keep the true originals;
 * ClearHighlight puts them back and clears the record.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HighlightBehaviour : MonoBehaviour
{
    private Dictionary<Renderer, List<Material>> originalMaterials;
    private List<Renderer> allRenderers;

    void Awake()
    {
        originalMaterials = null;
        allRenderers = GetComponentsInChildren<MeshRenderer>().Concat<Renderer>(
                        GetComponentsInChildren<SkinnedMeshRenderer>()).ToList();
    }

    public void Highlight(Material _highlightMaterial) {
        if (originalMaterials == null) {
            originalMaterials = new Dictionary<Renderer, List<Material>>();
            foreach (var renderer in allRenderers) {
                // Make sure this is a copy
                List<Material> materialCopy = renderer.sharedMaterials.ToList();
                originalMaterials.Add(renderer, materialCopy);
            }
        }

        foreach (var renderer in allRenderers) {
            // One highlight entry per existing slot keeps each renderer's material count
            // unchanged.
            var blankMaterials = Dev.CreateArray(renderer.sharedMaterials.Length, _highlightMaterial);
            renderer.sharedMaterials = blankMaterials;
        }
    }

    public void ClearHighlight() {
        if (originalMaterials != null) {
            foreach (var renderer in allRenderers) {
                if (originalMaterials.ContainsKey(renderer)) {
                    renderer.sharedMaterials = originalMaterials[renderer].ToArray();
                }
            }
        }
        originalMaterials = null;
    }
}
