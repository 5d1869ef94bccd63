/*
 * A downed turret left as a movable obstacle, posed prone through its animator on Awake. Once it
 * is no longer alive and rests on the ground, it plays its effect and sound and hides every
 * renderer. After its audio source stops, it deletes itself and rebuilds the nav mesh. Moving it
 * also rebuilds the nav mesh. The gun's local rotation is saved and restored.
 */
using System;
using UnityEngine;
using Wizards.Animation;

namespace Wizards.Interactive
{
    public class TurretCorpse : TargetableObject
    {
        public GameObject gunObject;
        
        /// <summary>
        /// Set once by Destroy(). Update uses it to delete the object after the audio source stops.
        /// </summary>
        private bool destroyed = false;
        public GameObject pfxPrefab;
        public AudioClip destroySound;

        #region Draw Accessors
        public override bool CanSwap
        {
            get { return true; }
        }

        public override int InitialArmour
        {
            get { return 0; }
        }

        public override int stability
        {
            get { return 1; }
        }
        #endregion

        protected override void Awake()
        {
            base.Awake();

            Animator anim = GetComponentInChildren<Animator>();
            if (anim != null)
            {
                PersonAnimator personAnimator = new PersonAnimator(anim);
                personAnimator.SetProne();
            }
            else
            {
                // A missing Animator only logs an error; the corpse works without the prone pose.
                Debug.LogErrorFormat("Turret Corpse has no Animator in children: {0}", name);
            }
        }

        #region Update

        protected override void Update()
        {
            base.Update();
            // Same resting condition as the coffin, so destruction happens where the corpse lands
            // after knockback.
            bool readyToBeDestroyed = !Alive() && !destroyed && !knockedBack && IAmOnGround();
            if (readyToBeDestroyed)
            {
                Destroy();
            }
            // Renderers are already hidden, so the object stays invisible until myAudioSource
            // stops. It is then deleted and the nav mesh rebuilt.
            if (destroyed && !myAudioSource.isPlaying)
            {
                gameObject.SetActive(false);
                Destroy(gameObject);
                Dev.RebuildNavMesh(true);
            }
        }
        #endregion
        
        /// <summary>
        /// This method only hides the corpse. The Destroy(gameObject) calls in Update resolve to
        /// Unity's Object.Destroy, because that overload takes an argument.
        /// </summary>
        protected virtual void Destroy()
        {
            if (!destroyed)
            {
                destroyed = true;
                Managers.Turn.ActionStartedSignal();

                Managers.Events.Log(displayName, "destroyed");

                // Spawn Particle Effect.
                if (pfxPrefab != null)
                {
                    Dev.InstantiateOrPool(pfxPrefab, transform.position, Quaternion.identity);
                }
                PlaySound(destroySound);


                Array.ForEach(GetComponentsInChildren<Renderer>(), (_r) =>
                {
                    _r.enabled = false;
                });
            }
        }

        public override void ReactToBeingMoved()
        {
            base.ReactToBeingMoved();
            Dev.RebuildNavMesh(true);
        }

        public override void SaveData(SaveSystem.IDataBlockRecorder writer)
        {
            base.SaveData(writer);
            // Stored in local space. A save without the key loads the identity rotation.
            writer.WriteData("gunRotation", gunObject.transform.localRotation);
        }

        public override void LoadData(SaveSystem.DataBlock data)
        {
            base.LoadData(data);
            gunObject.transform.localRotation = data.GetQuaternionValueOrDefault("gunRotation", Quaternion.identity);
        }
    }
}
