/*
 * On Awake, shows "Version " followed by Application.version in the attached TextMeshPro label.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
 
public class VersionText : MonoBehaviour
{
    void Awake ()
    {
        GetComponent<TextMeshProUGUI>().text = "Version " + Application.version;
    }
 
    void Update ()
    {
        
    }
}
