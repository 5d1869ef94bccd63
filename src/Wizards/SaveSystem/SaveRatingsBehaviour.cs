/*
 * Empty abstract subtype of NamedSaveBehaviour, so components of this kind can be told apart by
 * type.
 */
using UnityEngine;
using Steamworks;

namespace Wizards.SaveSystem {
    public abstract class SaveRatingsBehaviour : NamedSaveBehaviour {
    }
}
