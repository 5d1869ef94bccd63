/*
 * Each frame, stretches this rect horizontally between the two corner markers. The line image
 * shows only when the screen height minus the left corner's y is less than the rect's yMin.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapBorderScaler : MonoBehaviour
{
    public RectTransform rectTra;
    public RectTransform leftCorner;
    public RectTransform rightCorner;
    public Image line;
    public float borderSize;
    void Start()
    {

    }

    void Update()
    {
        rectTra.SetLeft(leftCorner.position.x);
        rectTra.SetRight(Screen.width - rightCorner.position.x);
        Dev.Log("LineHeight", "leftCorner.position.y , rectTra.rect.yMin", leftCorner.position.y, rectTra.rect.yMin);
        line.enabled = Screen.height - leftCorner.position.y < rectTra.rect.yMin;
    }
}
