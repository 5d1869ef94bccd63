/*
 * Gives its Mover a downward offset of the hover area's height, enabled while the cursor is lower
 * than that.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimeBar : MonoBehaviour {
    public RectTransform hoverArea;
    Mover mover;

    void Start()
    {
        mover = GetComponent<Mover>();
        mover.SetMove(new Vector3(0, -hoverArea.rect.height, 0));
    }

    void Update()
    {
        mover.on = Managers.Input.CursorPosition.y < hoverArea.rect.height;
    }
}
