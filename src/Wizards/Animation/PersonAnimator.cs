/*
 * Wraps a character's Animator with case-insensitive, type-checked access to its bool and trigger
 * parameters, plus higher-level posture changes and hit reactions. The constructor builds a
 * lowercase name map of the controller's parameters; every getter and setter goes through it,
 * logging and doing nothing (or returning false) when a name is missing or has the wrong type. The
 * posture methods set their own bool and clear most of the others, and many also fire the
 * interrupt trigger so the controller leaves its current state. Idle and fidget queries go through
 * a FidgetBehaviour found on the animator.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace Wizards.Animation
{
    public class PersonAnimator
    {
        private static readonly string myDebugChannel = "PersonAnimator";

        private readonly Animator animator;
        private readonly Dictionary<string, AnimatorControllerParameter> paramMap;

        private FidgetBehaviour _fidget;
        /// <summary>
        /// Looked up lazily and cached; while the animator has no FidgetBehaviour, each access
        /// searches again and yields null.
        /// </summary>
        private FidgetBehaviour Fidget
        {
            get
            {
                if (_fidget == null && animator != null)
                {
                    _fidget = animator.GetBehaviour<FidgetBehaviour>();
                }

                return _fidget;
            }
        }

        public bool FidgetsEnabled
        {
            // Reads false and ignores writes when there is no FidgetBehaviour.
            get { return Fidget != null && Fidget.fidgetsEnabled; }
            set { if(Fidget != null) Fidget.fidgetsEnabled = value; }
        }

        public bool isIdling
        {
            get
            {
                if(Fidget != null)
                    return Fidget.lastIdleFrame >= Time.frameCount - 1;

                Dev.LogError(myDebugChannel, "Cannot determine isIdling for Animators without a FidgetBehaviour:", animator.name);
                return false;
            }
        }

        /// <summary>
        /// Reads the parameter directly by exact name, bypassing the lowercase map and its checks.
        /// </summary>
        public bool InInCover => animator.GetBool("inCover");

        public bool UseUnscaledTime
        {
            get { return animator.updateMode == AnimatorUpdateMode.UnscaledTime; }
            set { if (value) animator.updateMode = AnimatorUpdateMode.UnscaledTime; else animator.updateMode = AnimatorUpdateMode.Normal; }
        }

        public PersonAnimator(Animator animator)
        {
            this.animator = animator;
            // Keeps parameter values and controller state while the object is disabled, so they
            // survive re-enabling.
            animator.keepAnimatorControllerStateOnDisable = true;
            paramMap = new Dictionary<string, AnimatorControllerParameter>();
            foreach (var param in animator.parameters)
                paramMap[param.name.ToLower()] = param;

            animator.SetBool("ready", true);
        }

        public void Reset()
        {
            // Rebind returns the animator to its default state and Update(0) evaluates it at once
            // without advancing time.
            animator.Rebind();
            animator.Update(0);
        }

        public void Pause()
        {
            animator.speed = 0;
        }

        public void SetAnimatorSpeed(float _speed)
        {
            // Values outside 0.01 to 100 are clamped, e.g. 0 becomes 0.01; Pause is the way to
            // reach speed 0.
            _speed = Mathf.Clamp(_speed, 0.01f, 100f);
            animator.speed = _speed;
        }

        public void SetBool(string _name, bool _value)
        {
            _name = _name.ToLower();
            if (paramMap.ContainsKey(_name))
            {
                var param = paramMap[_name];
                if (param.type == AnimatorControllerParameterType.Bool)
                {
                    // The map is keyed in lowercase, but the call uses the parameter's stored name
                    // because animator names are case-sensitive.
                    animator.SetBool(param.name, _value);
                }
                else
                {
                    Dev.LogFormat(myDebugChannel, "Animator {0} param {1} is not a bool", animator.name, _name);
                }
            }
            else
            {
                Dev.LogFormat(myDebugChannel, "Animator {0} missing bool param {1}", animator.name, _name);
            }
        }

        public bool GetBool(string _name)
        {
            _name = _name.ToLower();
            if (paramMap.ContainsKey(_name))
            {
                var param = paramMap[_name];
                if (param.type == AnimatorControllerParameterType.Bool)
                {
                    return animator.GetBool(param.name);
                }
                else
                {
                    Dev.LogFormat(myDebugChannel, "Animator {0} param {1} is not a bool", animator.name, _name);
                }
            }
            else
            {
                Dev.LogFormat(myDebugChannel, "Animator {0} missing bool param {1}", animator.name, _name);
            }

            return false;
        }

        public void SetTrigger(string _name)
        {
            _name = _name.ToLower();
            if (paramMap.ContainsKey(_name))
            {
                var param = paramMap[_name];
                if (param.type == AnimatorControllerParameterType.Trigger)
                {
                    animator.SetTrigger(param.name);
                }
                else
                {
                    Dev.LogFormat(myDebugChannel, "Animator {0} param {1} is not a trigger", animator.name, _name);
                }
            }
            else
            {
                Dev.LogFormat(myDebugChannel, "Animator {0} missing trigger param {1}", animator.name, _name);
            }
        }

        public bool PeekTrigger(string _name)
        {
            _name = _name.ToLower();
            if (paramMap.ContainsKey(_name))
            {
                var param = paramMap[_name];
                if (param.type == AnimatorControllerParameterType.Trigger)
                {
                    // Reads a trigger's current state through GetBool without consuming it; true
                    // while it is set and not yet used.
                    return animator.GetBool(param.name);
                }
                else
                {
                    Dev.LogFormat(myDebugChannel, "Animator {0} param {1} is not a trigger", animator.name, _name);
                }
            }
            else
            {
                Dev.LogFormat(myDebugChannel, "Animator {0} missing trigger param {1}", animator.name, _name);
            }

            return false;
        }

        public void ResetTrigger(string _name)
        {
            _name = _name.ToLower();
            if (paramMap.ContainsKey(_name))
            {
                var param = paramMap[_name];
                if (param.type == AnimatorControllerParameterType.Trigger)
                {
                    animator.ResetTrigger(param.name);
                }
                else
                {
                    Dev.LogFormat(myDebugChannel, "Animator {0} param {1} is not a trigger", animator.name, _name);
                }
            }
            else
            {
                Dev.LogFormat(myDebugChannel, "Animator {0} missing trigger param {1}", animator.name, _name);
            }
        }

        public void TriggerAbility(string _triggerName)
        {
            // Abilities are ignored while prone; otherwise the ability trigger and interrupt are
            // set together.
            if (!GetBool("prone"))
            {
                SetTrigger(_triggerName);
                SetTrigger("interrupt");
            }
            else
            {
                Dev.LogFormat(myDebugChannel, "Animator {0} cannot set trigger while prone: {1}", animator.name, _triggerName);
            }
        }

        /// <summary>
        /// Used only by SetRunning to clear its own interrupt trigger a short time after starting
        /// to run.
        /// </summary>
        private Timer runInterruptTimer = new Timer(false);
        private bool runInterruptReset = true;

        public void ResetHitTriggers()
        {
            // Clears every hit-reaction trigger so a stale one from an earlier hit cannot fire.
            ResetTrigger("knockbackTrigger");
            ResetTrigger("knockedIntoWall");
            ResetTrigger("knockedIntoWallKO");
            ResetTrigger("knockbackRecover");
            ResetTrigger("flinch");
        }

        /// <summary>
        /// Frame of the last TriggerKnockedBack, -1 before any; lets later hit calls in that same
        /// frame keep the knockback trigger.
        /// </summary>
        private int knockbackTriggerFrame = -1;

        public void TriggerKnockedBack()
        {
            if (!GetBool("prone"))
            {
                ResetHitTriggers();

                knockbackTriggerFrame = Time.frameCount;
                SetTrigger("knockbackTrigger");
                SetTrigger("interrupt");
            }
            else
            {
                Dev.LogFormat(myDebugChannel, "Animator {0} cannot set knockback trigger while prone", animator.name);
            }
        }

        public void TriggerKnockedIntoWall(bool _alive)
        {
            // In the frame TriggerKnockedBack ran, its trigger is kept so knockback and the wall
            // hit fire together; in any later frame old hit triggers are cleared first.
            if (knockbackTriggerFrame != Time.frameCount)
            {
                ResetHitTriggers();
            }

            if (_alive)
            {
                SetTrigger("knockedIntoWall");
            }
            else
            {
                SetTrigger("knockedIntoWallKO");
            }
        }

        public void TriggerKnockbackRecover(bool _alive)
        {
            if (knockbackTriggerFrame != Time.frameCount)
            {
                ResetHitTriggers();
            }

            SetTrigger("knockbackRecover");
            // Only a knockout recovery also interrupts the current state.
            if (!_alive)
            {
                SetTrigger("interrupt");
            }
        }

        public void TriggerFlinch()
        {
            // Pending hit triggers are cleared even while prone, but the flinch itself fires only
            // when not prone.
            ResetHitTriggers();

            if (!GetBool("prone"))
            {
                SetTrigger("flinch");
                SetTrigger("interrupt");
            }
        }


        public void SetProne()
        {
            // Interrupt fires only on the change into prone, not on repeated calls.
            if (!GetBool("prone"))
            {
                Dev.Log("ResDamage", "myAnimator set interrupt");
                SetTrigger("interrupt");
            }
            SetBool("prone", true);
            SetBool("inCover", false);
            SetBool("knockedBack", false);
            SetBool("stacked", false);
            SetBool("run", false);
            SetBool("stunned", false);
            Dev.Log("ResDamage", "prone bool after setting", GetBool("prone"));
        }

        public void SetInCover(bool _interrupt = true)
        {
            // Leaves prone unchanged; passing false skips the interrupt.
            SetBool("inCover", true);
            SetBool("knockedBack", false);
            SetBool("stacked", false);
            SetBool("run", false);
            SetBool("stunned", false);
            if(_interrupt)
                SetTrigger("interrupt");
        }

        public void SetIdle()
        {
            SetBool("inCover", false);
            SetBool("knockedBack", false);
            SetBool("run", false);
            SetBool("stacked", false);
            if (GetBool("prone"))
            {
                Dev.Log("ResDamage", "set idle about to set prone false");
            }
            SetBool("prone", false);
            SetBool("stunned", false);
        }

        public void SetStacked()
        {
            // Fires no interrupt and leaves prone unchanged, like SetKnockedBack.
            SetBool("inCover", false);
            SetBool("knockedBack", false);
            SetBool("run", false);
            SetBool("stacked", true);
            SetBool("stunned", false);
        }

        public void SetStunned()
        {
            // No interrupt when already stunned or when a flinch trigger is pending, as
            // TriggerFlinch sets interrupt together with flinch.
            if (!(GetBool("stunned") || PeekTrigger("flinch")))
            {
                Dev.Log("ResDamage", "myAnimator set interrupt");
                SetTrigger("interrupt");
            }
            SetBool("inCover", false);
            SetBool("knockedBack", false);
            SetBool("stacked", false);
            SetBool("run", false);
            SetBool("stunned", true);
        }

        public void SetKnockedBack()
        {
            SetBool("inCover", false);
            SetBool("knockedBack", true);
            SetBool("stacked", false);
            SetBool("run", false);
            SetBool("stunned", false);
        }

        public void SetRunning()
        {
            // On the first call with run false, interrupt fires and a 0.1 s timer starts; on later
            // calls, once the timer reports Complete, interrupt is reset a single time so an
            // unconsumed trigger does not linger.
            if(!GetBool("run"))
            {
                SetTrigger("interrupt");
                runInterruptTimer.SetTimer(.1f);
                runInterruptReset = false;
            }
            else if(runInterruptTimer.Complete && !runInterruptReset)
            {
                ResetTrigger("interrupt");
                runInterruptReset = true;
            }

            SetBool("inCover", false);
            SetBool("knockedBack", false);
            SetBool("stacked", false);
            SetBool("run", true);
            SetBool("stunned", false);
        }
    }
}
