/*
 * Pooled wrapper around one AbilityButton that resets itself when taken from or returned to the
 * pool. It also decides whether the button should be hidden. A button with no ability is hidden.
 * TakeCover and ThrowTapePlayer are hidden while unavailable, and so is a dog-only DogBecomeHuman
 * while its druid owner is not in dream self form.
 */
using UnityEngine;
using UnityEngine.UI;

public class AbilityButtonContainer : MonoBehaviour, PoolableObject
{
    public AbilityButton button { get; private set; }

    private void Awake()
    {
        // The button is found once; a container without a child AbilityButton counts as hidden in
        // ShouldHideButton.
        button = GetComponentInChildren<AbilityButton>();
    }

    public PoolableObject createdFrom { get; set; }

    /// <summary>
    /// Explicit interface member, so pool code reaches the same object as MonoBehaviour.gameObject.
    /// </summary>
    GameObject PoolableObject.gameObject { get { return base.gameObject; } }

    public void EnableObject()
    {
        transform.localScale = Vector3.one;
        // Moving to the last sibling puts a reused container at the end of its parent's order.
        transform.SetAsLastSibling();
        gameObject.ChangeActive(true);
    }

    public void DisableObject()
    {
        gameObject.ChangeActive(false);
        transform.localScale = Vector3.one;
    }

    public bool ShouldHideButton()
    {
        if (button == null || button.Ability == null)
        {
            return true;
        }

        if (button.Ability is TakeCover || button.Ability is ThrowTapePlayer)
        {
            if (!button.Ability.IsAvailable())
            {
                return true;
            }
        }

        DruidWizard druid = button.Ability.user as DruidWizard;
        // The dog-form check applies only to a druid owner outside dream self.
        if (druid != null && !druid.isDreamSelf)
        {
            DogBecomeHuman becomeHuman = button.Ability as DogBecomeHuman;
            if (becomeHuman != null && becomeHuman.onlyUsableAsDog && !becomeHuman.IsAvailable())
            {
                return true;
            }
        }

        return false;
    }
}
