/*
 * A map button that skips text recolouring and always keeps a border. The border turns black when
 * visible and goes back to the colour the background had at Awake otherwise.
 */
using UnityEngine;


 
public class MapButton : Button
{
    Color defaultBorderColor;
    protected override void Awake()
    {
        base.Awake();
        defaultBorderColor = newBackground.BorderColor;
    }
    protected override void UpdateTextColour()
    {
    }

    protected override void SetBorderVisible(bool _visible)
    {
        newBackground.HasBorder = true;
        if (_visible)
        {
            newBackground.BorderColor = Color.black;
        }
        else
        {

            newBackground.BorderColor = defaultBorderColor;
        }
    }
}
