/*
 * Waits until the stage reports it has loaded, then asks the character manager to set this
 * object's costume art.
 */
using UnityEngine;

namespace Wizards.People
{
    public class DialogWizard : MonoBehaviour
    {
        public PersonArtPrefab myArtPrefab;
        public ClassData classSO;

        // Update is called once per frame
        private void Update()
        {
            if (Managers.Stage != null && Managers.Stage.hasBeenLoaded)
            {
                Managers.Characters.SetCostumeArtPrefab(this);
                // Disabling the component stops Update, so the costume is applied only once.
                enabled = false;
            }
        }
    }
}
