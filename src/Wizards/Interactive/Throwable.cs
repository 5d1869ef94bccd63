/*
 * An object thrown in an arc to a destination. Throw starts a coroutine that moves it along a
 * straight line lifted by a height curve and plays an optional impact sound once. It then snaps
 * the object to the destination and calls OnLand. While in the air, each physics tick reports that
 * a unit is acting, and a Rewind or LevelComplete message deletes it. Once landed or loaded from a
 * save, the base FixedUpdate runs instead.
 */
using UnityEngine;
using System.Collections;
using Wizards.SaveSystem;

namespace Wizards.Interactive
{
    public class Throwable : ActiveObject
    {
        /// <summary>
        /// Arc height is clamped between 0.5 and 2 world units, and flight time is capped at 0.4
        /// seconds.
        /// </summary>
        private float minThrowHeight = 0.5f;
        private float maxThrowHeight = 2f;
        private float maxThrowTime = 0.4f;
        public AnimationCurve heightCurve;
        /// <summary>
        /// Fraction of the flight, from 0 to 1, at which the impact sound plays. A value of 0 or
        /// less disables it. It is set to -1 after playing, so the sound plays at most once per
        /// object.
        /// </summary>
        public float impactSoundTime = 0f;
        public AudioClip impactSound;
        /// <summary>
        /// Stays at Dev.nullVector until Throw sets it.
        /// </summary>
        protected Vector3 destination = Dev.nullVector;
        public bool landed = false;
        public float speed = 6f;

        #region Draw Accessors
        public override int InitialArmour
        {
            get { return 0; }
        }

        public override int stability
        {
            get { return 0; }
        }
        #endregion

        protected override void Awake()
        {
            base.Awake();
        }

        public void Throw(Vector3 _destination)
        {
            destination = _destination;
            StartCoroutine(MoveRoutine());
        }

        protected override void FixedUpdate()
        {
            // While in the air the base FixedUpdate is skipped; the turn manager is told every
            // tick that a unit is acting.
            if (!landed)
            {
                Managers.Turn.UnitIsActingSignal();
            }
            else
            {
                base.FixedUpdate();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Managers.Message.StartListening("Rewind", DestroyMe);
            Managers.Message.StartListening("LevelComplete", DestroyMe);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Managers.Message.StopListening("Rewind", DestroyMe);
            Managers.Message.StopListening("LevelComplete", DestroyMe);
        }

        protected virtual void DestroyMe()
        {
            // Only an object still in flight is removed. Landed ones survive Rewind and
            // LevelComplete.
            if (!landed)
            {
                gameObject.SetActive(false);
                Destroy(gameObject);
            }
        }

        public override void LoadData(DataBlock data)
        {
            base.LoadData(data);
            // Anything restored from a save counts as landed, so Rewind leaves it alone and the
            // base FixedUpdate runs.
            landed = true;
        }


        #region Landing

        public virtual void OnLand()
        {
            Dev.Log("DoubleLand", "Land called");
            landed = true;
        }

        private IEnumerator MoveRoutine()
        {
            landed = false;

            Vector3 _startPosition = transform.position;

            float actualDistance = (destination - _startPosition).magnitude;
            // Flight time is distance / speed capped at maxThrowTime, and height is distance / 3
            // clamped. For 9 units at speed 6: 1.5 s is capped to 0.4 s, and height 3 is clamped
            // to 2. For 1.2 units: 0.2 s, and height 0.4 is raised to 0.5.
            float _moveTime = Mathf.Min(maxThrowTime, actualDistance / speed);
            float _heightToUse = Mathf.Clamp(actualDistance / 3f, minThrowHeight, maxThrowHeight);

            // A zero distance gives a zero move time, so the loop is skipped and timer / _moveTime
            // is never divided by zero.
            for (float timer = 0; timer < _moveTime; timer += Time.deltaTime)
            {
                float _perc = timer / _moveTime;
                Vector3 newPos = Vector3.Lerp(_startPosition, destination, _perc);
                // The curve value is scaled by the arc height and added on top of the
                // straight-line position.
                newPos.y += heightCurve.Evaluate(_perc) * _heightToUse;
                transform.position = newPos;

                PlayImpactSoundIfNeeded(_perc);

                yield return null;
            }

            // Inside the loop the fraction is always below 1, so this snap puts the object exactly
            // on the destination.
            transform.position = destination;
            PlayImpactSoundIfNeeded(1f); // ensure impact sound is played at the very end (probably not necessary).
            OnLand();
        }

        private void PlayImpactSoundIfNeeded(float _delta)
        {
            // Fires on the first frame whose flight fraction reaches impactSoundTime. For example,
            // 0.8 plays on the first frame at or past 80% of the flight.
            if (impactSound != null && impactSoundTime > 0f && impactSoundTime <= _delta)
            {
                Managers.Sound.PlaySound(impactSound, transform.position, 0.5f);
                impactSoundTime = -1f;
            }
        }

        #endregion
    }
}
