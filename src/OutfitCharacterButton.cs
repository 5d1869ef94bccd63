/*
 * Outfit-screen button for one character. Start copies the character's signature colour and panel
 * sprites from class data. Each Update shows the character's confidence points in the text and
 * pip, swaps between the selected and unselected background, and keeps the border lit while the
 * character is selected. A click selects the character in the outfits panel. A positive
 * secondsTilRevertCostume counts down and, at zero, reassigns the character's assigned costume
 * through the outfits panel.
 */
using UnityEngine;
using UnityEngine.UI;
using Wizards;
using Wizards.People;
using Wizards.UI;

public class OutfitCharacterButton : Button
{
    Image backgroundImage;
    public RoundedPanel pip;

	/// <summary>
	/// 0 means no character: per-character steps are skipped, and IsAvailable and ShouldBeVisible
	/// return false.
	/// </summary>
	public CharacterNames character = 0;
    [Header("Quick Perk Config")]
    public float secondsTilRevertCostume = -1;

	Sprite selectedBackground;
	Sprite unselectedBackground;
	Color characterColour;

	protected override void Awake()
	{
		base.Awake();

        backgroundImage = GetComponent<Image>();
	}

	protected override void Start()
	{
		// Class data is read only here, so a character given later through AssignCharacter does
		// not refresh these colours and sprites.
		if (character != 0)
		{
			ClassData master = Managers.Characters.GetClassData(character);

            activeColour = master.signatureColour;

			selectedBackground = master.classPanelImage;
			unselectedBackground = master.classPanelInactiveImage;
			myText.color = master.signatureColour;

			backgroundImage.sprite = selectedBackground;
            highlightBorder.color = activeColour;
		}
	}

    /// <summary>
    /// Left empty so the signature text colour set in Start is not replaced by the base
    /// availability colours.
    /// </summary>
    protected override void UpdateTextColour()
    {
    }

    protected override void Update()
	{
		base.Update();

		if (character != 0)
		{
			int points = Managers.ConfidencePoints.GetPoints(character);

            myText.text = points.ToString();
            // The text and pip hide at 0 points; 3 points shows "3" with the pip on.
            myText.enabled = points > 0;
			if(pip != null) pip.enabled = points > 0;

			Sprite background = IsActive() ? selectedBackground : unselectedBackground;
			// Without a sprite in the class data the current sprite stays.
			if (background != null) backgroundImage.sprite = background;
		}

        // OR-ing with the current state keeps a border the base Update lit for clicking and adds
        // one for the selected character.
        highlightBorder.enabled = highlightBorder.enabled || IsActive();

        if (secondsTilRevertCostume > 0)
        {
            // Counts down in scaled time; once the value crosses zero the positive check fails, so
            // the costume is reassigned only once.
            secondsTilRevertCostume -= Time.deltaTime;

            if (secondsTilRevertCostume <= 0)
            {
                string costumeName = Managers.Characters.GetAssignedCostume(character);

                if (costumeName != null)
                {
                    Managers.InGameMenu.outfitsPanel.AssignCostume(character, costumeName);
                }
            }
        }
    }

	public override bool IsAvailable()
	{
		return character != 0 && ShouldBeVisible();
	}

	protected override void OnClicked()
	{
		base.OnClicked();

		if (character != 0)
		{
			Managers.OutfitsPanel.SelectCharacter(character);
		}
	}

	protected override bool IsActive()
	{
		return Managers.OutfitsPanel.selectedCharacter == character;
	}

	public void AssignCharacter(CharacterNames _character)
	{
		character = _character;
	}

	protected override bool ShouldBeVisible()
	{
		return Mode.AnyMenu() && gameObject.activeInHierarchy && character != 0;
	}

    /// <summary>
    /// Left empty so image colours are not driven by the base state colours.
    /// </summary>
    protected override void UpdateImageColour()
    {
        
    }
}
