/*
 * Each frame, copies one GameObject's activeSelf onto a Behaviour's enabled flag. activeSelf
 * ignores parent objects. With no object assigned, the Behaviour is left as it is.
 */
using UnityEngine;

public class EnabledIfObjectActive : MonoBehaviour
{
    public Behaviour thingToEnable;
    public GameObject ifGameObjectIsActive;

    void Update()
    {
        if (ifGameObjectIsActive != null)
            thingToEnable.enabled = ifGameObjectIsActive.activeSelf;
	}
}
