/*
 * Asset listing the mission assets that ProgressManager registers in Awake.
 */
using UnityEngine;

namespace Wizards.SaveSystem
{
    [CreateAssetMenu(menuName = "Management/Unlockable Mission List")]
    public class UnlockableMissionList : DataListAsset<UnlockableMission>
    {
        
    }
}
