/*
 * Holds a unit class's settings as a Unity asset: stats, abilities, UI art, mana gain, enemy AI
 * flags and level-generation placement data. GetUnitName builds a display name from className. The
 * equality members treat two assets as the same class when className and character match, ignoring
 * every other field.
 */
using static Managers;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Wizards.AI;
using Wizards.LevelBuilding;

namespace Wizards.People
{
    /// <summary>
    /// Lets designers create these assets from the Unity editor's Create menu.
    /// </summary>
    [CreateAssetMenu()]
    public class ClassData : ScriptableObject, IEquatable<ClassData>
    {
        public String className;
        public String personalName;
        public CharacterNames character;
        public CharacterNames getPerksFromCharacter;
        public bool hasAllPerks = false;
        [TextArea]
        public String description;
        //adds a random surname to this unit's class name
        public bool addSurname = false;
        public List<AbilitySO> abilityList;
        public int health;
        public int actionPointsPerTurn;
        public int mana;
        public int armour;
        public int stability;
        public int moveRange;
        [Header("UI")]
        public Sprite classPanelImage;
        public Sprite classPanelInactiveImage;
        public Color signatureColour;
        public Sprite miniPortrait;
        public AudioClip typeSound;
        [Header("Mana Gain")]
        public int manaPerTurn;
        /// <summary>
        /// Keeps values that assets saved under the old field name manaPerDamageTaken when they are
        /// loaded.
        /// </summary>
        [FormerlySerializedAs("manaPerDamageTaken")]
        public int manaGainedWhenDamageTaken;
        [Header("Enemy AI")]
        public int enemyTurnPriority;
        public bool shuffleAbilityList;
        public bool takeTurnInSealedRoom;
        public bool actFromCover = false;
        public bool reactToDamageToSelf = false;
        public bool useLivSpeedMultiplier;

        [Header("Level Gen (Enemy)")]
        public int placementCost = 1;
        public LevelGenerator.EnemyPlacement placement;
        
        public int maxPerLevel = -1;
        public bool enemyDoorAllowed = true;

        public bool isBoss = false;
        public List<Condition> preExistingConditions;
        public MoveSelectorSO moveSelector;

        /// <summary>
        /// Returns className alone, or, when addSurname is set, className followed by a space and
        /// whatever Names.GetRandomName returns, e.g. "Knight" plus that name.
        /// </summary>
        public string GetUnitName()
        {
            string unitName = className;
            if (addSurname)
            {
                unitName += " " + Names.GetRandomName();
            }
            return unitName;

        }

        #region Universal basic unit Comparisons

        public override bool Equals(object obj)
        {
            return Equals(obj as ClassData);
        }

        public bool Equals(ClassData other)
        {
            // other != null runs the overloaded operator below, which checks with 'is null' and so
            // does not recurse back into this method.
            return other != null &&
                   className == other.className &&
                   character == other.character;
        }

        public override int GetHashCode()
        {
            // Mixes in only the two fields Equals compares, so equal instances always share a
            // hash; the multiplications wrap on overflow in C#'s default unchecked context.
            var hashCode = 244697170;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(className);
            hashCode = hashCode * -1521134295 + character.GetHashCode();

            return hashCode;
        }

        public static bool operator ==(ClassData a, ClassData b)
        {
            // The 'is null' pattern skips this overload, so two nulls compare equal and a null
            // against a non-null compares unequal.
            if (a is null)
            {
                return b is null;
            }
            return a.Equals(b);
        }

        public static bool operator !=(ClassData a, ClassData b)
        {
            return !(a == b);
        }

        #endregion
    }
}
