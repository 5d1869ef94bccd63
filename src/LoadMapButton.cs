/*
 * Each frame, if the cursor is inside this rect while MenuClick is down, loads map data from
 * DevMapState.txt through the save manager.
 */
using UnityEngine;
using Wizards;
using Wizards.SaveSystem;

public class LoadMapButton : MonoBehaviour
{
    private RectTransform rectTra;

    private void Awake()
    {
        rectTra = GetComponent<RectTransform>();
    }

    private void Update()
    {
       if(rectTra.CenteredContains(Managers.Input.CursorPosition) && Managers.Input.ControlDown("MenuClick"))
       {
            Managers.Save.LoadMapData("DevMapState.txt");
        }        
    }
}
