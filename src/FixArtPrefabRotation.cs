/*
 * DoIt wraps this object in a new unrotated empty parent at its position, passes its name to that
 * parent, then removes only this component.
 */
using UnityEngine;

public class FixArtPrefabRotation : MonoBehaviour
{
    public void DoIt()
    {
        var newRoot = Instantiate(Managers.Prefab.emptyObject, transform.position, Quaternion.identity);
        gameObject.transform.SetParent(newRoot.transform);

        newRoot.name = name;
        name = "Rotated Model";
        Destroy(this);
    }
        
    // Update is called once per frame
    void Update()
    {
            
    }
}
