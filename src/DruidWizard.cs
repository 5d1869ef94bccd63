/*
 * Switches a wizard between a human form and a dog form, each with its own art prefab, animator
 * and collider. The isDog flag drives everything: UpdateForm shows the matching art and sets
 * allegiance, myAnimator and HasHands read it, and Update swaps the active collider every frame.
 * ChangeForm flips the flag, marks the turn completed when the wizard becomes a dog and spawns a
 * transition effect. ChangeAllDruids on the dream self also sets every other druid to the opposite
 * form. The flag is saved outside the level editor, and UpdateForm runs again once loading
 * finishes.
 */
using System.Linq;
using UnityEngine;
using Wizards;
using Wizards.Animation;
using Wizards.People;
using Wizards.SaveSystem;

public class DruidWizard : Wizard
{
    public PersonArtPrefab dogArtPrefab;
	/// <summary>
	/// Filled from myArtPrefab in Awake, so it holds the human art while myArtPrefab points at the
	/// dog art.
	/// </summary>
	private PersonArtPrefab humanArtPrefab;
	public GameObject intoDogPFX, intoHumanPFX;
    private PersonAnimator dogAnimator;

	public Collider dogCollider, humanCollider;
	
    public bool isDog, alwaysDog, canMoveWhileDog;
    public bool isDreamSelf;

    protected override bool HasHands 
	{ 
		get
        {
			return !isDog;
        }
	}
	
	public override PersonAnimator myAnimator
	{
		get
		{
			if (isDog)
            {
				return dogAnimator;
            }
			else
            {
				return humanAnimator;
            }
		}
	}
	
	public override bool HidePersonUI
	{
		get
		{
			return (PreviewPositionSet && showModelAtPreviewPosition)
                || !IsDeployed;
		}
	}
    protected override void Awake()
    {
        base.Awake();
		// Must be read before UpdateForm runs, because UpdateForm overwrites myArtPrefab with the
		// dog art when isDog is set.
		humanArtPrefab = myArtPrefab;
		humanCollider = myCollider;
		
		// make sure both animators are loaded, so PreloadIfPoolable finds and caches a pfxAnimationDuration
		dogArtPrefab.gameObject.SetActive(true);
		Animator temp = dogArtPrefab.GetComponent<Animator>();
		if (temp != null)
        {
			dogAnimator = new PersonAnimator(temp);
            Dev.Log("DogAnimator", "Dog animator found", temp, "made", dogAnimator);
        }
        else
        {
			Dev.LogError("No animator in dog");
        }
		
		// Applies the serialized isDog, so the matching art and allegiance are in place from the
		// first frame.
		UpdateForm();
    }

    protected override void Start()
    {
        // base.Start always runs with the human art assigned, even when starting as a dog; the dog
        // art is restored straight afterwards.
        if (isDog)
        {
			myArtPrefab = humanArtPrefab;
			base.Start();
			myArtPrefab = dogArtPrefab;
        }
        else
        {
			base.Start();
        }
        // Asks the pool to preload one instance of each transition effect into the effects
        // container.
        Managers.Pool.PreloadIfPoolable(intoDogPFX, Managers.Effects.pfxContainer, 1);
        Managers.Pool.PreloadIfPoolable(intoHumanPFX, Managers.Effects.pfxContainer, 1);
    }

	protected override void Update()
    {
        // Only a human dream self that owns a DogBecomeHuman ability sends this, and only while no
        // unit is acting and at least one wizard is seen by the AI; because it sits in Update, it
        // repeats on every frame where those conditions hold.
        if (isDreamSelf && !isDog && HasAbilityOfType<DogBecomeHuman>() && !Managers.Turn.GetUnitIsActing() 
            && Lists.Wizards.Any(_wiz => _wiz.SeenByAI))
        {
            Managers.Message.SendMessage("HasSwapFormsAbility", this);
        }
		if (isDog)
		{
			// While in dog form, untargetableForSeconds is set to three frames' worth on every
			// frame, so it keeps renewing for as long as the dog form lasts.
			myCollider = dogCollider;
			humanCollider.enabled = false;
            untargetableForSeconds = Time.deltaTime * 3;
		}
		else
		{
			myCollider = humanCollider;
			dogCollider.enabled = false;
		}
		
		base.Update();
	}

	public override bool CanUseAbility(AbilitySO _ability)
	{
		// A dog with canMoveWhileDog may always use Move and skips the base checks; every other
		// case goes to the base rules.
		if (canMoveWhileDog && isDog && _ability is Move)
		{
			return true;
		}
		else
		{
			return base.CanUseAbility(_ability);
		}
	}

	protected override void SetStartingData()
    {
        base.SetStartingData();
    }

	public void ChangeForm(bool intoDog)
	{
		// The effect and turnCompleted change only on a real switch: becoming a dog sets
		// turnCompleted to true, and becoming human sets it to false.
		if (isDog != intoDog)
		{
			isDog = intoDog;
			turnCompleted = isDog;
			if (intoDog)
			{
				Managers.Effects.CreateAsChildOf(intoDogPFX, Managers.Effects.pfxContainer, transform.position, transform.rotation);
			}
			else
			{
				Managers.Effects.CreateAsChildOf(intoHumanPFX, Managers.Effects.pfxContainer, transform.position, transform.rotation);
			}
		}
		UpdateForm(); // sometimes we need to update the prefabs, which causes us to need to "update the form" even if it isn't changed.
    }
    
    public void ChangeAllDruids(bool makeMeADog)
    {
        ChangeForm(makeMeADog);
        // Only the dream self spreads the change, and it gives every other druid the opposite
        // form; for example, the dream self turning into a dog turns the rest human.
        if (isDreamSelf)
        {
            foreach (Wizard wiz in Lists.Wizards)
            {
                if (wiz is DruidWizard && wiz != this)
                {
                    (wiz as DruidWizard).ChangeForm(!makeMeADog);
                }
            }
        }
    }
    
    // Purely for debug! Doesn't run on start!
    public void ToggleAllDruidsForms()
    {
        Dev.Log("DruidForms", "ToggleAllDruidsForms");
        if (isDreamSelf)
        {
            foreach (Wizard wiz in Lists.Wizards)
            {
                if (wiz is DruidWizard)
                {
                    Dev.Log("DruidForms", wiz, "changing, was wiz.IsDog()");
                    (wiz as DruidWizard).ChangeForm(!wiz.IsDog());
                }
            }
        }
    }
    
    /// <summary>
    /// A dog is NonCombatant and a human sides with Wizards; afterwards only the chosen art object
    /// is left active.
    /// </summary>
    public void UpdateForm()
    {
        if (isDog)
        {
            myArtPrefab = dogArtPrefab;
			allegiance = Allegiance.NonCombatant;
        }
        else
        {
            myArtPrefab = humanArtPrefab;
			allegiance = Allegiance.Wizards;
        }
        
		dogArtPrefab.gameObject.SetActive(isDog);
		humanArtPrefab.gameObject.SetActive(!isDog);
    }

    public override void StartOfTurn()
    {
        // A temporary dog turns back into a human before the base turn logic runs. Dogs with
        // alwaysDog, and the dream self, stay dogs and have their turn marked completed right
        // after.
        if (isDog && !alwaysDog && !isDreamSelf)
        {
            ChangeForm(false);
        }
        base.StartOfTurn();
        if (isDog)
        {
            turnCompleted = true;
        }
    }

	public override void SaveData(IDataBlockRecorder writer)
    {
        base.SaveData(writer);
        // In the level editor isDog is not written, so LoadData keeps the field's current value
        // through its default.
        if (!Managers.Save.inLevelEditor)
		{
			writer.WriteData("isDog", isDog);
		}
    }
	
	public override void LoadData(DataBlock data)
    {
        base.LoadData(data);
        isDog = data.GetBoolValueOrDefault("isDog", isDog);
    }

    public override void FinishLoadingData()
    {
        base.FinishLoadingData();
		// Loading can change isDog after Awake, so the art and allegiance are applied again.
		UpdateForm();
    }
}
