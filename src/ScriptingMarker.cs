/*
 * Level marker that adds itself to Lists.Markers while enabled, so other code can find markers by
 * type. Outside the level editor it hides its children every frame. It can spawn its prefab at its
 * own transform and test whether a point lies in front of it.
 */
using Wizards;
using Wizards.People;
using UnityEngine;

public class ScriptingMarker : MonoBehaviour
{
    public string type;
    public GameObject thingToSpawn;

    private void OnEnable()
    {
        Lists.Markers.Add(this);
    }

    private void OnDisable()
    {
        Lists.Markers.Remove(this);
    }

    void Update()
    {
        if (!Mode.LevelEditor())
        {
            foreach(Transform _child in transform)
            {
                _child.gameObject.SetActive(false);
            }
        }
    }

    public GameObject SpawnSomething()
    {
        GameObject newThing = Instantiate(thingToSpawn);
        Dev.CopyTransformFromAndTo(transform, newThing.transform, true);
        return newThing;
    }

    public bool PositionIsNotBehind(Vector3 _checkPos)
    {
        // The offset is not normalised, so the -0.5 limit is a distance along forward. A point 1
        // unit straight behind gives -1 and counts as behind; one 0.4 behind gives -0.4 and does
        // not.
        return Vector3.Dot((_checkPos - transform.position), transform.forward) > -0.5f;
    }
    
    public bool PositionIsNotBehind(GridPosition _checkPos)
    {
        return PositionIsNotBehind(_checkPos.AsVector3());
    }
}
