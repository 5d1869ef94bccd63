/*
 * A Death's Door portal on the grid. JustCreated plays its spawn animation and sound. Consume
 * starts a one-second death countdown that Update runs down before destroying the object. Saving
 * records the countdown and the extra-range flag. When loading finishes, a portal that was already
 * consumed is destroyed at once rather than resuming its countdown.
 */
using UnityEngine;
using Wizards.SaveSystem;

public class DeathsDoorObject : MonoBehaviour, ISaveableComponent, InfoPanelMouseOver
{
	public Animator myAnimator;
	public AudioClip consumeSound;
	public AudioClip spawnSound;
	public GameObject consumePFX;
	private float timeToDie = 1.0f;
	/// <summary>
	/// -1 means not consumed yet. Any positive value is seconds until destruction.
	/// </summary>
	private float secondsLeftToLive = -1.0f;

	public GridPosition gridPosition => transform.position.AsGridPosition();
	public bool extraRange { get; private set; }

	public void JustCreated(bool _extraRange)
	{
		extraRange = _extraRange;
		myAnimator.SetBool("spawn", true);
		Managers.Sound.PlaySound(spawnSound, SoundType.Gameplay);

		// We will likely pool this thing. Preload it into the pool if possible.
		Managers.Pool.PreloadIfPoolable(consumePFX, Managers.Effects.pfxContainer, 1);
	}

	public void Consume()
	{
		myAnimator.SetBool("eat", true);
		secondsLeftToLive = timeToDie;
		Managers.Sound.PlaySound(consumeSound, SoundType.Gameplay);
		Dev.InstantiateOrPool(consumePFX, transform.position, transform.rotation);
		// The turn is held busy for 1.1 seconds, 0.1 seconds longer than the object lives.
		Managers.Turn.UnitIsActingFor(timeToDie + 0.1f);  // Show the consume animation and sound
	}

	void Update()
    {
		if (extraRange)
		{
			// The tile sprite is placed again every frame while extraRange is set.
			Managers.TileSprite.PlaceTileSprite(Wizards.TileSprite.TileSpriteType.DeathsDoor, gridPosition);
		}

		// The -1 sentinel fails this test, so an unconsumed portal never counts down. Example:
		// from 1.0 at 0.02 seconds per frame, it is destroyed on the 50th frame.
		if (secondsLeftToLive > 0)
		{
			secondsLeftToLive -= Time.deltaTime;
			if (secondsLeftToLive <= 0)
			{
				Destroy(gameObject);
			}
		}
	}

	public virtual void SaveData(Wizards.SaveSystem.IDataBlockRecorder _writer)
	{
		_writer.WriteData("secondsLeftToLive", secondsLeftToLive);
		_writer.WriteData("extraRange", extraRange);
	}

	public virtual void LoadData(DataBlock _data)
	{
		// If the key is absent, the current value is kept, which is -1 on a fresh object.
		secondsLeftToLive = _data.GetFloatValueOrDefault("secondsLeftToLive", secondsLeftToLive);
		extraRange = _data.GetBoolValueOrDefault("extraRange", false);
	}

	public virtual void FinishLoadingData()
	{
		if(secondsLeftToLive != -1) // Will only be -1 (the default value) if we haven't been consumed yet
			Destroy(gameObject);
	}

	public void ShowInfoPanel()
	{
		Managers.UI.ShowInfoPanel("Death's Door", "Anyone pushed into the portal is gone from this fight.");
	}
}
