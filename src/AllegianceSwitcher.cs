/*
 * Registers each enabled switcher in a shared list and, outside level-editor mode, hides all of
 * its direct children.
 */
using UnityEngine;

public class AllegianceSwitcher : MonoBehaviour
{
    public Wizards.SaveSystem.LevelEditorCategory categoryToSwitch;
    public Wizards.People.Allegiance allegianceToSwitchTo;

    void OnEnable()
    {
        Lists.AllegianceSwitchers.Add(this);
    }
    void OnDisable()
    {
        Lists.AllegianceSwitchers.Remove(this);
    }
    /// <summary>
    /// This runs every frame, so any child re-enabled elsewhere is switched off again.
    /// </summary>
    void Update()
    {
        if (!Mode.LevelEditor())
        {
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(false);
            }
        }
    }
}
