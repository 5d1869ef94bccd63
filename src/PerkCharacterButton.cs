/*
 * Character selector for the full perks menu and, when quickPerksMenu is set, the quick perks
 * panel. Start copies the signature colour and panel sprites from class data, and Update rewrites
 * the label and background each frame. The full menu shows name, grey class name and rating string
 * in the signature colour. The quick menu shows a perk count whose form depends on class data and
 * panel state, and shrinks the button to shrinkToSize unless its character is selected. Clicks
 * select the character in the active perks menu.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Wizards;
using Wizards.People;
using Wizards.UI;

public class PerkCharacterButton : Button, IPerkCharacterButton
{
    public CharacterNames character { get; private set; }

    public Image backgroundImage;
    public Image pip;

    public RoundedPanel levelUpPanel;

    public GameObject backToGamePrompt;

    [Header("Quick Perk Config")]
    public bool quickPerksMenu;
    public float shrinkToSize;


    Sprite selectedBackground;
    Sprite unselectedBackground;
    Color characterColour;

    /// <summary>
    /// -1 means the width is not yet captured; the first quick-menu Update records the rect's
    /// width.
    /// </summary>
    float initialSize = -1;

    protected override Color textColor => Color.black;

    protected override void Awake()
    {
        base.Awake();

        backToGamePrompt.SetActive(false);
    }

    protected override void Start()
    {
        if (character != 0)
        {
            ClassData master = Managers.Characters.GetClassData(character);

            activeColour = master.signatureColour;

            selectedBackground = master.classPanelImage;
            unselectedBackground = master.classPanelInactiveImage;

            if (pip != null) pip.color = master.signatureColour;

            backgroundImage.sprite = selectedBackground;
        }
    }

    protected override void Update()
	{
		base.Update();

		if (character != 0)
		{
            if (quickPerksMenu)
            {
                string text;

                ClassData master = Managers.Characters.GetClassData(character);

                //Get character to get perks from.
                CharacterNames getPerksFromCharacter = master.getPerksFromCharacter == 0 ? character : master.getPerksFromCharacter;

                if (master.hasAllPerks)
                {
                    // Characters with every perk show a plain count of purchasable perks, such as
                    // "12 Perks".
                    int spent = Managers.Perks.GetCharacterPurchasablePerkCount(getPerksFromCharacter);
                    text = $"{spent} Perks";
                    myText.color = Color.white;
                }
                else
                {
                    int spent = Managers.Perks.GetCharacterPurchasedPerkCost(getPerksFromCharacter, true);

                    // A read-only panel shows what was spent without a total.
                    if (Managers.InGameMenu.quickPerksPanel.PerksReadOnly)
                    {
                        text = $"{spent} Perks";
                        myText.color = Color.white;
                    }
                    else if(Managers.InGameMenu.quickPerksPanel.suggestedPerkPoints == null)
                    {
                        // Without suggested points the label is spent over total points, such as
                        // "4/6 Perks".
                        text = $"{spent}/{Managers.Perks.GetTotalPerkPoints(getPerksFromCharacter)} Perks";
                        myText.color = Color.white;
                    }
                    else
                    {
                        int actualPoints = 0;
                        
                        // A character missing from the suggestions gets 0, so any spending shows
                        // as over.
                        if(Managers.InGameMenu.quickPerksPanel.suggestedPerkPoints.ContainsKey(getPerksFromCharacter))
                        {
                            actualPoints = Managers.InGameMenu.quickPerksPanel.suggestedPerkPoints[getPerksFromCharacter];
                        }

                        text = $"{spent}/{actualPoints} Perks";

                        // Equal to the suggestion uses the friendly colour and over it the enemy
                        // colour; "5/4 Perks", for example, is drawn in the enemy colour.
                        if (spent == actualPoints)
                        {
                            myText.color = Managers.UI.friendlyHealthColour;
                        }
                        else if (spent > actualPoints)
                        {
                            myText.color = Managers.UI.enemyHealthColour;
                        }
                        else
                        {
                            myText.color = Color.white;
                        }
                    }
                }

                myText.text = text;
            }
            else
            {
                ClassData data = Managers.Characters.GetClassData(character);

                string displayText =
                    Dev.TextInColour(data.personalName + "\n", Color.white)
                    + Dev.TextInColour(data.className, new Color(0.3f, 0.3f, 0.3f)) + "\n"
                    + Managers.PerkRatingsMenu.GetCharacterRatingString(character);

                myText.text = displayText;
                myText.color = data.signatureColour;
            }

            Sprite background = IsActive() ? selectedBackground : unselectedBackground;
            if (background != null) backgroundImage.sprite = background;
        }


        if (quickPerksMenu)
        {
            if (initialSize < 0)
            {
                initialSize = myRectTra.rect.width;
            }

            // Both axes get the same size, making the button square at either the first width
            // captured or shrinkToSize.
            float size = quickPerksMenu && !IsActive()
                ? shrinkToSize
                : initialSize;

            myRectTra.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size);
            myRectTra.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size);
        }


        Dev.Log("ClassHover", new object[] { character, "hover", isHovering, "selected", AmSelected() });
    }

    bool AmSelected()
    {
        return Managers.ActivePerksMenu.selectedCharacter == character;
    }

    public override bool IsAvailable()
    {
        // The quick panel can switch off every character button at once.
        if(quickPerksMenu && !Managers.InGameMenu.quickPerksPanel.ButtonsAvailable)
        {
            return false;
        }

        return character != 0 && ShouldBeVisible();
	}

	protected override void OnClicked()
	{
		if (character != 0)
		{
            // In the quick menu, clicking the already selected character does nothing, not even
            // the base click; the full menu reselects.
            if (!quickPerksMenu || !AmSelected())
            {
                base.OnClicked();
                Managers.ActivePerksMenu.SelectPerkCharacter(character);
            }
        }
	}

	protected override bool IsActive()
	{
		return Managers.ActivePerksMenu.selectedCharacter == character;
	}

	public void AssignCharacter(CharacterNames _character)
	{
		character = _character;

        // The border colour is set from class data here because Start reads it only once.
        if(highlightBorder != null)
            highlightBorder.color = Managers.Characters.GetClassData(character).signatureColour;
    }

	protected override bool ShouldBeVisible()
	{
		return Mode.AnyMenu() && gameObject.activeInHierarchy && character != 0;
    }

    protected override bool ShouldShowBorder()
    {
        // The border shows while the button is clickable or its character is selected.
        return clickable || IsActive();
    }
}
