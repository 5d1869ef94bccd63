/*
 * Resets the animator's interrupt trigger whenever the state this behaviour is attached to is
 * entered.
 */
using UnityEngine;

namespace Wizards.Animation
{
    public class ClearInterruptOnEnter : StateMachineBehaviour
    {
        private static readonly string paramName = "interrupt".ToLower();
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            foreach (AnimatorControllerParameter param in animator.parameters)
            {
                // The name match ignores case, and every matching trigger parameter is reset.
                if (param.type == AnimatorControllerParameterType.Trigger &&
                    param.name.ToLower() == paramName)
                {
                    animator.ResetTrigger(param.name);
                }
            }
        }
    }

}
