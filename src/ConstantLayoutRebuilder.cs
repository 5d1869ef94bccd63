/*
 * Forces this object's RectTransform layout to rebuild every frame instead of waiting for Unity's
 * deferred layout pass.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConstantLayoutRebuilder : MonoBehaviour
{
    RectTransform rect;
    
    private void Awake()
    {
        rect = GetComponent<RectTransform>();
    }
    // Update is called once per frame
    void Update()
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
    }
}
