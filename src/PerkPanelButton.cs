/*
 * Pulses a menu button's border and background towards pulseBackgroundColor while it is available,
 * and puts back the colours captured in Start when it is not; the border shows only while the
 * button is clickable.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Wizards;
using Wizards.Perks;

public class PerkPanelButton : Wizards.UI.MainMenuButton
{
	public bool pulseWhenAvailable = false;
	public Color pulseBackgroundColor;
	private Color defaultBackgroundColor;
	private Color defaultBorderColor;

	protected override void Start()
    {
        base.Start();

		defaultBackgroundColor = newBackground.color;
		defaultBorderColor = newBackground.BorderColor;
    }

    protected override void Update()
    {
        base.Update();

		if (pulseWhenAvailable)
		{
			if (IsAvailable())
			{
                float oscilation = Dev.Oscilate(0.75f);
                // Hovering holds the pulse at its peak, so the border becomes pulseBackgroundColor
                // itself and the background sits halfway between black and it.
                if (isHovering)
                {
                    oscilation = 1;
                }
                Color oscilationColor = Color.Lerp(Color.black, pulseBackgroundColor, 0.5f + (0.5f * oscilation));
				
				newBackground.BorderColor = oscilationColor;
				newBackground.color = Color.Lerp(Color.black, pulseBackgroundColor, 0.5f * oscilation);
			}
			else
			{
				newBackground.BorderColor = defaultBorderColor;
				newBackground.color = defaultBackgroundColor;
			}
		}
    }

	protected override bool ShouldShowBorder()
    {
        return clickable;
    }

}
