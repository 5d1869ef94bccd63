/*
 * A targetable grid object that, while alive and switched on, marks every ground tile in a
 * rectangle around itself as a neutraliser-field tile and as dangerous on each frame, and gives
 * the "Neutralised" condition to any living person standing in that rectangle. Update drives the
 * whole cycle. Once the object has no health left, is not being knocked back and is on the ground,
 * GetDestroyed runs a single blast that damages and knocks back nearby solid targets and hides the
 * renderers. The object is removed only after its audio source falls silent. UsedInGameplay
 * toggles the on state with sounds, and that state survives saving and loading.
 */
using System;
using System.Linq;
using UnityEngine;
using Wizards.People;
using Wizards.LevelBuilding;
using Wizards.SaveSystem;
using Wizards.TileSprite;

namespace Wizards.Interactive
{
	public class NeutraliserField : TargetableObject
	{
		public GameObject destroyPfxPrefab;
		public AudioClip destroySound;
		public AudioClip onSound;
		public AudioClip offSound;
		/// <summary>
		/// The four range fields count whole tiles from the object's own tile along its local axes;
		/// with zPos 2, zNeg 1, xPos 1 and xNeg 1 the covered area is 3 columns by 4 rows, 12 tiles
		/// including its own.
		/// </summary>
		[Header("Neutraliser Field Range")]
		[Tooltip("Z Pos = forward")]
		public int zPos = 0;
		[Tooltip("Z Neg = back")]
		public int zNeg = 0;
		[Tooltip("X Pos = right")]
		public int xPos = 0;
		[Tooltip("X Neg = left")]
		public int xNeg = 0;
		[TextArea]
		public string description;
		public int deathBlastDamage;
		public int deathBlastKB;
		/// <summary>
		/// Set once by GetDestroyed; it blocks a second blast and starts the wait for the sound to
		/// end before removal.
		/// </summary>
		protected bool destroyed = false;
		public bool isOn { get; private set; } = true;


		public Animator animator;
		public GameObject onPFX;


		public override bool CanSwap { get { return true; } }
		public override int InitialArmour { get { return 0; } }
		public override int stability { get { return 0; } }


		protected virtual void Start()
		{
			// Preloads the destruction effect into the effects container's pool, if that prefab is
			// poolable, before GetDestroyed needs it.
			Managers.Pool.PreloadIfPoolable(destroyPfxPrefab, Managers.Effects.pfxContainer);
		}


		protected override void Update()
		{
			base.Update();
			// The on-effect follows isOn every frame, so a toggle or a load shows at once.
			onPFX.SetActive(isOn);

			if (Alive() && isOn)
			{
				// Offsets run along transform.forward and transform.right, so the rectangle turns
				// with the object; the tiles are applied again every frame while the field is on.
				for (int _x = -xNeg; _x <= xPos; ++_x)
				{
					for (int _z = -zNeg; _z <= zPos; ++_z)
					{
						GridPosition _position = (transform.position + (transform.forward * _z) + (transform.right * _x)).AsGridPosition();
						ApplyNeutraliserField(_position);
					}
				}
			}
			else if (!Alive() && !destroyed && !knockedBack && IAmOnGround())
			{
				// Destruction waits until the object is dead, not yet destroyed, not being knocked
				// back and on the ground, so a field knocked into the air blows up where it lands.
				GetDestroyed();
			}

			// Removal waits until the audio source is silent, so the destroy sound started in
			// GetDestroyed can finish first.
			if (destroyed && !myAudioSource.isPlaying)
			{
				Dev.LogSingle("Destroying grenade", "GrenadeThrowing");
				RemoveFromGameplay();
			}
		}


		private void ApplyNeutraliserField(GridPosition _pos)
		{
			// Only ground tiles get the marker and danger flag, but a living person is checked for
			// on every tile in range.
			if (Dev.PositionIsOnGround(_pos))
			{
				Managers.TileSprite.PlaceTileSprite(TileSpriteType.NeutraliserField, _pos, displayName, description);
				Managers.DangerGrid.SetTileAsDangerous(_pos);
			}

			Person _targetablePersonAtTile = Dev.LivingPersonAtPosition(_pos);
			if (_targetablePersonAtTile != null)
			{
				_targetablePersonAtTile.conditions.AddCondition("Neutralised");
			}
		}


		/// <summary>
		/// Also sets the animator's "on" bool so state and visuals change together; LoadData goes
		/// through here for the same reason.
		/// </summary>
		public void SetOn(bool _on)
		{
			isOn = _on;
			animator.SetBool("on", isOn);
		}


		public void UsedInGameplay()
		{
			// The state is flipped first, so the sound chosen below matches the new state.
			SetOn(!isOn);
			if (isOn)
			{
				Managers.Sound.PlaySound(onSound);
			}
			else
			{
				Managers.Sound.PlaySound(offSound);
			}
		}


		public void RemoveFromGameplay()
		{
			// Deactivating first stops updates and visuals right away, since Destroy only takes
			// effect at the end of the frame.
			gameObject.SetActive(false);
			Destroy(gameObject);
		}


		public override void OnCursorHover()
		{
			base.OnCursorHover();
			Managers.UI.ShowInfoPanel(displayName, description, null);
			Managers.UI.infoPanel.statusItems.ShowStatusItem(Managers.StatusItems["Neutralised"]);
		}


		protected virtual void GetDestroyed()
		{
			// The flag makes the blast run once; a radius-1 explosion around the object's grid
			// position damages and knocks back each solid target it finds, pushing away from this
			// object.
			if (!destroyed)
			{
				destroyed = true;
				Managers.Turn.ActionStartedSignal();
				Managers.Events.Log(displayName, "destroyed");

				Dev.Log("BrittlePlant", gameObject.name, GetComponent<PrefabSaveBehaviour>().instanceID, "logging explosion");
				if (destroyPfxPrefab != null)
				{
					Dev.InstantiateOrPool(destroyPfxPrefab, transform.position, Quaternion.identity);
				}
				PlaySound(destroySound);

				Dev.ForEachTileInExplosion(gridPosition, 1,
				(_tile) =>
				{
					TargetableObject _target = Dev.SolidTargetAtPosition(_tile);
					if (_target != null)
					{
						_target.TakeDamageAndKnockback(deathBlastDamage, deathBlastKB, transform.position, null);
					}
				});

				// Renderers are hidden rather than the object deactivated, because Update must
				// keep running until the destroy sound ends.
				Array.ForEach(GetComponentsInChildren<Renderer>(),
				(_renderer) =>
				{
					_renderer.enabled = false;
				});
			}
		}


		public override void TakeDamage(int _damage, Vector3 _sourcePosition, Person _damageDealer, bool _ignoreArmour = false)
		{
			// Aliveness is read before the base call so the mana refund fires only on the hit that
			// kills, not on later hits.
			bool _alive = Alive();
			base.TakeDamage(_damage, _sourcePosition, _damageDealer, _ignoreArmour);

			// If we just died from that hit.
			if (_alive && !Alive())
			{
				// End-of-player-combat sensible refund.
				Dev.GrantManaIfWizardActedLast("destroying a " + displayName);
			}
		}


		public override void SaveData(IDataBlockRecorder writer)
		{
			base.SaveData(writer);
			writer.WriteData("isOn", isOn);
		}


		public override void LoadData(DataBlock data)
		{
			base.LoadData(data);
			// A missing key defaults to on, which matches the field's initial value.
			SetOn(data.GetBoolValueOrDefault("isOn", true));
		}


		public override void FinishLoadingData()
		{
			base.FinishLoadingData();
			animator.SetBool("initialised", true);
		}
	}
}
