/*
 * Drives a looping idle state so that, at loop boundaries, it sometimes plays a weighted random
 * fidget instead of plain idle. The chosen clip is expressed as two float parameters, with idle at
 * the origin and each fidget on the unit circle. OnStateEnter returns to idle and schedules the
 * next fidget time; OnStateUpdate checks that time whenever the loop count rises and stamps
 * lastIdleFrame, which PersonAnimator reads to tell whether the character is idling.
 */
using UnityEngine;

namespace Wizards.Animation
{
    public class FidgetBehaviour : StateMachineBehaviour
    {
        public static readonly string fidgetParamX = "fidgetX";
        public static readonly string fidgetParamY = "fidgetY";

        public int lastIdleFrame { get; private set; }
        [System.NonSerialized] public bool fidgetsEnabled = true;
        /// <summary>
        /// Index 0 is the idle clip and its weight is never read; indices 1 and up weigh the
        /// fidgets, and the array length also sets how GetPos spaces them.
        /// </summary>
        [HideInInspector] public float[] clipWeights;
        [HideInInspector] public float minFidgetDelay;
        [HideInInspector] public float maxFidgetDelay;

        /// <summary>
        /// A value of -1 marks that the state has not been entered yet, so the first entry uses the
        /// shorter start-of-level delay.
        /// </summary>
        private float fidgetAnimTime = -1;
        private int loopCount;
        private bool playingFidget;
        public override void OnStateEnter(Animator _animator, AnimatorStateInfo _stateInfo, int _layerIndex)
        {
            SetAnimation(_animator, 0);
            loopCount = 0;
            if (fidgetAnimTime <= 0)
            {
                // first run through at the start of the level
                // start off the animation time after the default intro animation
                // but with the same random range as the fidgets
                fidgetAnimTime = Time.time + Random.Range(0, maxFidgetDelay);
            }
            else
            {
                SetFidgetDelay();
            }
        }

        public override void OnStateUpdate(Animator _animator, AnimatorStateInfo _stateInfo, int _layerIndex)
        {
            // The integer part of normalizedTime counts completed loops, so 2.3 means the third
            // pass has begun.
            int currentLoop = Mathf.FloorToInt(_stateInfo.normalizedTime);
            if (currentLoop > loopCount)
            {
                // we've moved into the next loop of animation
                // this is when we should switch in a fidget
                SelectAnimation(_animator);
                loopCount = currentLoop;
            }
            else if(!fidgetsEnabled)
            {
                if (playingFidget)
                {
                    SetAnimation(_animator, 0);
                    SetFidgetDelay();
                }
            }

            lastIdleFrame = Time.frameCount;
        }

        private void SetFidgetDelay()
        {
            fidgetAnimTime = Time.time +
                        Random.Range(minFidgetDelay, maxFidgetDelay);
        }


        private void SelectAnimation(Animator _animator)
        {
            // 0 is always the idle animation
            int index = 0;
           
            if (Time.time >= fidgetAnimTime)
            {
                // The delay restarts even when fidgets are off, so re-enabling them waits for a
                // fresh delay.
                SetFidgetDelay();
                if (fidgetsEnabled)
                    index = RandomFidgetIndex();
            }

            SetAnimation(_animator, index);
            Dev.LogFormat("Fidget", "{2}: Playing clip {0}, next fidget in {1}s", index, (fidgetAnimTime - Time.time), _animator.name);
        }

        private void SetAnimation(Animator _animator, int _clipNumber)
        {
            playingFidget = (_clipNumber != 0);

            var pos = GetPos(_clipNumber, clipWeights.Length);
            _animator.SetFloat(fidgetParamX, pos.x);
            _animator.SetFloat(fidgetParamY, pos.y);
        }

        private int RandomFidgetIndex()
        {
            if(clipWeights.Length > 1)
            {
                float sum = 0.0f;
                for (int i = 1; i < clipWeights.Length; ++i)
                {
                    sum += clipWeights[i];
                }

                // Example: weights [-, 1, 3] give sum 4; rand 2.5 skips clip 1 (rand becomes 1.5)
                // and picks clip 2. A rand equal to the sum falls through to the last clip.
                float rand = Random.Range(0f, sum);
                for (int i = 1; i < clipWeights.Length; ++i)
                {
                    if (clipWeights[i] > rand)
                        return i;

                    rand -= clipWeights[i];
                }

                // just in case.
                return clipWeights.Length - 1;
            }

            // forgot to set up fidget weights
            // probably only have the one idle animation
            return 0;
        }

        public static Vector2 GetPos(int _index, int _count)
        {
            if(_index == 0)
                return Vector2.zero;

            // With 5 clips, fidgets 1 to 4 land at 0, 90, 180 and 270 degrees: (1,0), (0,1),
            // (-1,0), (0,-1).
            float t = (((_index - 1) / (float)(_count - 1)) * Mathf.PI * 2f);
            return new Vector2(Mathf.Cos(t), Mathf.Sin(t));
        }
    }
}
