/*
 * On Start, spawns one prefab chosen at random from possibleModels as a child of this object, then
 * destroys the placeholder model.
 */
using System.Collections.Generic;
using UnityEngine;
 
public class UseRandomModel : MonoBehaviour
{
    public List<GameObject> possibleModels;
    public GameObject placeholderModel;
 
    void Start () 
    {
        Instantiate(Dev.GetRandomElementFromList(possibleModels), gameObject.transform).transform.SetParent(gameObject.transform);
        Destroy(placeholderModel);
    }
    
    void Update () 
    {
        
    }
}
