/*
 * Animator state behaviour that logs when a state is entered and left; subclasses override only
 * the state name, so all of them log to the MeleeArrive channel unless they also override
 * logChannel.
 */
using UnityEngine;

public class AnimationStateLogger : StateMachineBehaviour
{
    public virtual string logChannel { get { return "MeleeArrive"; } }
    public virtual string stateName { get { return "UnknownState"; } }
    /// <summary>
    /// Both callbacks log the same channel and name, differing only in the event text.
    /// </summary>
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        Dev.Log(logChannel, stateName, "OnStateEnter");
    }
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        Dev.Log(logChannel, stateName, "OnStateExit");
    }
}

public class RunAnimBehaviour : AnimationStateLogger
{
    public override string stateName { get { return "Run"; } }
}

public class RunEndAnimBehaviour : AnimationStateLogger
{
    public override string stateName { get { return "RunEnd"; } }
}

public class ShootAnimLog : AnimationStateLogger
{
    public override string stateName { get { return "Shoot"; } }
}
