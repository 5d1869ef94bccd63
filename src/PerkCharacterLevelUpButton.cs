using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Wizards;
using Wizards.People;

/// <summary>
/// Sidebar button for one character on the perk screen: shows name, class, unspent points or level,
/// and animates the XP bar after a stage.
/// </summary>
public class PerkCharacterLevelUpButton : Button, IPerkCharacterButton
{
	public Image portrait;
	public TextMeshProUGUI text;
	public RoundedPanel fillBar;
	public TextMeshProUGUI xpText;

	public float gainXPTime;
	public float levelUpTime;

	/// <summary>
	/// Points already granted for this stage but not yet shown by the XP animation; subtracted from
	/// the displayed count and counted down at each animated level up.
	/// </summary>
	int perkPointDeficit = 0;

	private Color fillBarColor;
	private Color borderColor;
	public AudioClip levelUpSound;

	public CharacterNames character { get; private set; }

    protected override void Awake()
    {
        base.Awake();
		// Cache the editor border colour so UpdateImageColour can restore it when the button is
		// neither clickable nor active.
		borderColor = highlightBorder.color;
    }

    public void AssignCharacter(CharacterNames _character)
	{
		character = _character;
		portrait.sprite = Managers.Characters.GetClassData(character).classPanelImage;

		RecreateText();
	}

    protected override void Update()
    {
        base.Update();

		// Rebuilt every frame so the text follows perk point changes and perkPointDeficit as the
		// XP animation runs.
		RecreateText();
    }

	public void RecreateText()
	{
		ClassData classData = Managers.Characters.GetClassData(character);

		string finalString = Dev.TextInColour(classData.personalName + "\n", Color.white);

		finalString += classData.className;

		// Show unspent perk points
		int _perkPoints = Managers.Perks.GetPerkPoints(character) - perkPointDeficit;
		if (_perkPoints > 0)
		{
			finalString += Dev.TextInColour($"\n{Dev.CountStringPluralised(_perkPoints, "Perk Point")} to spend", classData.signatureColour);
		}
		// Show character level
		else
		{
			// The level shown is the total cost of purchased perks, not a value read from the XP
			// breakpoints.
			finalString += $"\nLevel {Managers.Perks.GetCharacterPurchasedPerkCost(character)}";
		}

		text.text = finalString;
	}

	public void ShowCompleted(ExperienceStageData _stageData, string _stageID)
	{
		List<int> breakpoints = _stageData.CharacterLevelXP(character);

		ExperienceStageData.StageXP stageXP = _stageData.TotalExperienceAtStage(character, _stageID);

		DisplayXpStatus(stageXP.totalXP, breakpoints);
	}

	public void PrepareXpGain(ExperienceStageData _stageData, string _stageID)
	{
		// Cache fill bar colour
		fillBarColor = fillBar.color;

		// Set before any animation so the points unlocked this stage are hidden until their level
		// up plays.
		perkPointDeficit = _stageData.NewPerksUnlockedAtStage(character, _stageID);

		List<int> breakpoints = _stageData.CharacterLevelXP(character);

		ExperienceStageData.StageXP stageXP = _stageData.TotalExperienceAtStage(character, _stageID);

		// Show completed stage xp
		DisplayXpStatus(stageXP.totalXP - stageXP.newXP, breakpoints);
	}

	public Coroutine XpGainRoutine(ExperienceStageData _stageData, string _stageID)
	{
		return StartCoroutine(GainXPRoutine(_stageData, _stageID));
	}

	/// <summary>
	/// Animates the bar from pre-stage XP to total XP over gainXPTime, pausing levelUpTime at each
	/// breakpoint crossed. Breakpoints must be ascending for the index scans to hold.
	/// </summary>
	IEnumerator<YieldInstruction> GainXPRoutine(ExperienceStageData _stageData, string _stageID)
	{
		// Get xp breakpoints
		List<int> breakpoints = _stageData.CharacterLevelXP(character);

		// Get character level data at stage
		ExperienceStageData.StageXP stageXP = _stageData.TotalExperienceAtStage(character, _stageID);

		// Nothing to display, exit the routine
		if (stageXP.newXP <= 0)
		{
			yield break;
		}

		int nextLevelIndex = 0;
		
		bool inProgress = true;

		// Find new level to target
		while (nextLevelIndex < breakpoints.Count && breakpoints[nextLevelIndex] <= stageXP.totalXP - stageXP.newXP)
		{
			nextLevelIndex++;
		}

		// Maxed
		if (nextLevelIndex >= breakpoints.Count)
		{
			DisplayMessage("Max Level");
		}
		// Animate Xp gain
		else
		{
			// Timer for xp gain display
			float timer = 0f;
			while (inProgress)
			{

				// Update timer & check if animation complete
				timer += Time.deltaTime;
				// Clamp so the last frame lands exactly on totalXP; the loop still runs once more
				// to catch a final breakpoint.
				if (timer > gainXPTime)
				{
					timer = gainXPTime;
					inProgress = false;
					// Don't break to check for level up
				}

				// Calculate xp this frame
				var progress = timer / gainXPTime;

				// Floor keeps the shown XP from reaching a breakpoint early, e.g. 120 to 260 at
				// progress 0.5 gives 190.
				int xp = Mathf.FloorToInt(Mathf.Lerp(stageXP.totalXP - stageXP.newXP, stageXP.totalXP, progress));

				// Check if target xp breakpoint has been reached
				if (xp >= breakpoints[nextLevelIndex])
				{
					// Show level up
					nextLevelIndex++;
					// Reveals one of the points hidden by PrepareXpGain.
					perkPointDeficit--;
					DisplayMessage("Level Up!");
					if (levelUpSound != null)
					{
						Managers.Sound.PlaySound(levelUpSound, SoundType.Gameplay);
					}
					// Wait for level up display duration
					yield return new WaitForSeconds(levelUpTime);
					// Maxed
					if (nextLevelIndex >= breakpoints.Count)
					{
						DisplayMessage("Max Level");
						break;
					}
				}

				// Display xp gain
				DisplayXpStatus(xp, breakpoints);

				yield return null;
			}
		}
	}

	/// <summary>
	/// Full bar in the signature colour with black text; DisplayXpStatus restores the cached bar
	/// colour afterwards.
	/// </summary>
	void DisplayMessage(string _message)
	{
		xpText.text = _message;
		xpText.color = Color.black;
		SetFillProgress(1f);
		fillBar.color = Managers.Characters.GetClassData(character).signatureColour;
	}

	/// <summary>
	/// Shows XP within the current level, e.g. breakpoints [100, 250] and 175 XP gives "75 / 150
	/// XP" at half fill. At or past the last breakpoint it shows "Max Level".
	/// </summary>
	void DisplayXpStatus(int _xp, List<int> _breakpoints)
	{
		int currentLevel = 0;
		int nextLevelIndex = 0;
		// Find next breakpoint
		while (nextLevelIndex < _breakpoints.Count && _breakpoints[nextLevelIndex] <= _xp)
		{
			currentLevel = _breakpoints[nextLevelIndex];
			nextLevelIndex++;
		}
		// Maxed
		if (nextLevelIndex >= _breakpoints.Count)
		{
			DisplayMessage("Max Level");
		}
		// Display xp gain
		else
		{
			xpText.text = GetXPString(currentLevel, _breakpoints[nextLevelIndex], _xp);
			xpText.color = Color.white;
			SetFillProgress(GetProgress(currentLevel, _breakpoints[nextLevelIndex], _xp));
			// fillBarColor is only set by PrepareXpGain, so it must run before this path.
			fillBar.color = fillBarColor;
		}
	}

	float GetProgress(int _currentBreakpoint, int _nextBreakpoint, int _xp)
	{
		return (float)(_xp - _currentBreakpoint) / (_nextBreakpoint - _currentBreakpoint);
	}

	string GetXPString(int _currentBreakpoint, int _nextBreakpoint, int _xp)
	{
		return $"{(_xp - _currentBreakpoint)} / {_nextBreakpoint - _currentBreakpoint} XP";
	}

	void SetFillProgress(float _progress)
	{
		// Fill is done by moving the right edge inward by the unfilled share of the parent's
		// width, e.g. progress 0.25 on 200 wide gives offset -150.
		float panelWidth = (fillBar.rectTransform.parent as RectTransform).rect.width;

		fillBar.rectTransform.offsetMax = new Vector2((1 - _progress) * -panelWidth, fillBar.rectTransform.offsetMax.y);
	}

	public override bool IsAvailable()
	{
		return character != CharacterNames.None && ShouldBeVisible();
	}

	protected override void OnClicked()
    {
        base.OnClicked();
		if (character != CharacterNames.None)
		{
			Managers.ActivePerksMenu.SelectPerkCharacter(character);
		}
	}

	protected override bool IsActive()
	{
		return Managers.ActivePerksMenu.selectedCharacter == character;
	}

	protected override bool ShouldBeVisible()
	{
		// CharacterNames.None marks an unassigned button and keeps it hidden and unclickable.
		return Mode.AnyMenu() && gameObject.activeInHierarchy && character != CharacterNames.None;
	}

	protected override bool ShouldShowBorder()
	{
		// Show border if clickable or active
		return clickable || IsActive();
	}

    protected override void SetBorderVisible(bool _visible)
    {
        if (highlightBorder != null)
		{
			highlightBorder.enabled = _visible;
		}
    }

    protected override void UpdateImageColour()
    {
		// If the active character, use signature colour for border
        if (clickable || IsActive())
		{
			highlightBorder.color = Managers.Characters.GetClassData(character).signatureColour;
		}
		// Set border to neutral color, i.e. when character can no longer be used for refunds 
		else
		{
			highlightBorder.color = borderColor;
		}
    }

    protected override void UpdateTextColour()
    {
		// Never change text colour
    }
}
