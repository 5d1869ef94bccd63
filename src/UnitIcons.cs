using UnityEngine;
using UnityEngine.UI;

public class UnitIcons : MonoBehaviour
{

    /// <summary>
    /// This only holds a reference; neither method does anything.
    /// </summary>
    public Text healthText;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
