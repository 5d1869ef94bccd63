/*
 * Header for an ability's perk group, or personal perks when ability is null. AssignAbility sets
 * its text and icon, and AddButtonToPanel moves buttons into its container. Update polls a
 * MouseOverCheck, asks the quick perks panel to show ability or character info on hover enter, and
 * hides it on hover exit.
 */
using UnityEngine;
using UnityEngine.UI;
using Wizards;
using Wizards.People;
using Wizards.UI;

public class PerkAbilityPanel : MonoBehaviour
{
    public Image icon;
    public TMPro.TextMeshProUGUI myText;
    public Transform buttonContainer;

    public AbilitySO ability = null;
    public CharacterNames character;
    Sprite defaultIcon;

    bool isHovering;
    MouseOverCheck mouseOver;

    private void Awake()
    {
        // GetComponentInChildren also searches this object, so these lookups overwrite whatever
        // the public fields held.
        icon = GetComponentInChildren<Image>();
        myText = GetComponentInChildren<TMPro.TextMeshProUGUI>();

        defaultIcon = icon.sprite;
        isHovering = false;

        mouseOver = new MouseOverCheck(this);
    }

    private void Update()
    {
        // The previous frame's state is kept so callbacks fire only on transitions.
        bool hover = isHovering;
        isHovering = mouseOver.Check();

        if (isHovering && !hover)
        {
            OnHoverEnter();
        }
        else if (!isHovering && hover)
        {
            OnHoverExit();
        }
    }

    public void AssignAbility(AbilitySO _ability, Wizards.People.CharacterNames _character)
    {
        ability = _ability;
        character = _character;

        myText.text = ability == null
            ? "Personal"
            : ability.displayName;

        icon.sprite = ability == null
            ? defaultIcon
            : ability.icon;
    }

    public void AddButtonToPanel(Transform _button)
    {
        // Setting parent keeps world scale, so local scale is reset to match the container.
        _button.parent = buttonContainer;
        _button.localScale = Vector3.one;
    }

    public void OnHoverEnter()
    {
        if (ability == null)
        {
            Managers.InGameMenu.quickPerksPanel.ShowCharacterInfo(character);
        }
        else
        {
            Managers.InGameMenu.quickPerksPanel.ShowAbilityInfo(ability);
        }
    }

    public void OnHoverExit()
    {
        Managers.InGameMenu.quickPerksPanel.HideAbilityInfo();
    }

    void OnDisable()
    {
        // Cleared so that after re-enabling, a cursor already over the panel counts as a new hover
        // enter; no exit callback is sent here.
        isHovering = false;
    }
}
