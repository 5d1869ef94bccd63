/*
 * Base for status conditions on a Person: a stack count, an owner, and an optional particle effect
 * attached to that owner. The count starts at 1, and dropping it below 1 removes the condition
 * through the owner's condition list. OnAdd and FinishLoadingData attach the effect at most once,
 * and OnCleared detaches it. Only the count is saved, under "<SaveName>Count". The turn and health
 * hooks are empty for subclasses to override.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Wizards.Effects;
using Wizards.SaveSystem;

namespace Wizards.People {
	public abstract class Condition : StatusData, ISaveableComponent {
		public bool showInHealthUI;
		public bool showCount;
		public bool annotatePrevented;
		public Person owner { get; private set; }
		public int count { get; protected set; }
		[Tooltip("Persists even when killed")]
		public bool permanent;

		[FormerlySerializedAs("personPFX")]
		public GameObject personPFXPrefab;
		protected ContinuousParticleEffect personPFX;

		public List<Condition> preventConditions;
		public override bool showCountInHealthUI => showCount;

		protected override string GetSaveName() {
			// A ClampedCondition, for example, saves as "Clamped".
			return GetType().Name.Replace("Condition","");
		}

		void Awake() {
			if (personPFXPrefab != null && Managers.Pool != null) {
				// Preloads one pooled instance so the first attach can draw from the pool.
				Managers.Pool.PreloadIfPoolable(personPFXPrefab, Managers.Effects.pfxContainer, 1);
			}
			personPFX = null;
		}
		public override string GetHeader() {
			if (showCount) {
				return GetSpriteTag() + Managers.UI.spaceBetweenIconAndNumber + "<color=white>" + count + Managers.UI.spaceBetweenNumberAndText + displayName + "</color>";
			}
			return GetSpriteTag() + Managers.UI.spaceBetweenNumberAndText + "<color=white>" + displayName + "</color>";
		}

		public Condition() {
			// A starting count of 1 stays above the removal threshold, so Remove is not reached
			// while owner is still unset.
			SetCountTo(1);
		}
		public void ChangeCountBy(int _difference) {
			SetCountTo(count + _difference);
		}
		public void SetCountTo(int _newValue) {
			count = _newValue;
			// Zero or negative counts remove the condition: a count of 2 changed by -2 becomes 0
			// and calls Remove.
			if (count < 1) {
				Remove();
			}
		}
		public virtual void SetOwner(Person _owner) {
			owner = _owner;
		}
		public virtual void OnAdd() {
			// The null check keeps a second OnAdd from attaching a duplicate effect.
			if (personPFXPrefab != null && personPFX == null) {
				personPFX = owner.AttachPFX(personPFXPrefab);
			}
		}
		public virtual void OnCleared(bool _onDestroy = false) {
			if (personPFXPrefab != null) {
				owner.RemovePFX(personPFXPrefab, _onDestroy);
				personPFX = null;
			}
		}
		public virtual void OnStartOfTurn() {
		}
		public virtual void OnEndOfTurn() {
		}
		public virtual void OnOwnerHealthChanged(int _change) {
		}

		public virtual void Remove() {
			if (owner != null) {
				owner.conditions.ClearCondition(SaveName);
				Managers.Events.Log(owner.displayName, "is no longer", displayName);
			} else {
				Debug.LogError("Tried to remove condition without owner: " + SaveName);
			}
		}
		public virtual void SaveData(IDataBlockRecorder _writer) {
			_writer.WriteData(SaveName + "Count", count);
		}
		public virtual void LoadData(DataBlock _data) {
			// A missing key reads as 0, and SetCountTo then calls Remove.
			SetCountTo(_data.GetIntValueOrDefault(SaveName + "Count", 0));
		}
		public virtual void FinishLoadingData() {
			if (personPFXPrefab != null && personPFX == null) {
				// Same single-attach guard as OnAdd, but the effect is attached with _prewarm set.
				personPFX = owner.AttachPFX(personPFXPrefab, _prewarm: true);
			}
		}
	}
}
