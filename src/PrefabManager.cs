/*
 * Holds ability assets and prefabs assigned in the inspector so other code can reach them through
 * one component; it has no behaviour of its own.
 */
using UnityEngine;

public class PrefabManager : MonoBehaviour
{
	[Header("Ability Masters")]
	public AbilitySO moveAbilityMaster;
	public AbilitySO repositionAbilityMaster;
	public AbilitySO leaveCoverAbilityMaster;
	public AbilitySO blinkOutAbilityMaster;
	public AbilitySO blinkOutSequentialAbilityMaster;
	public AbilitySO throwTapePlayerMaster;

	[Header("Misc")]
	public GameObject emptyObject;
	public GameObject mapConnection;
}
