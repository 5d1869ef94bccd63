/*
 * Asset listing the chat assets that ProgressManager registers in Awake.
 */
using UnityEngine;

namespace Wizards.SaveSystem
{
    [CreateAssetMenu(menuName = "Management/Unlockable Chat List")]
    public class UnlockableChatList : DataListAsset<UnlockableChat>
    {
        
    }
}
