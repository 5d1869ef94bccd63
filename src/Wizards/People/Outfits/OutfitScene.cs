/*
 * A perk scene whose camera slides along the Z axis to each character, offset from where the
 * camera stood at Awake. Each transition eases through transitionCurve over transitionTime in
 * scaled time, then snaps exactly onto the target.
 */
using System.Collections;
using UnityEngine;
using Wizards.Perks;

namespace Wizards.People.Outfits
{
    public class OutfitScene : PerkScene
    {
        private Vector3 initialPosition;
        private void Awake() {
            initialPosition = cameraTransform.position;
        }
        protected override IEnumerator CharacterTransitionRoutine(PerkSceneCharacter _newCharacter) {
            // Choosing the current character again, or passing null, does nothing.
            if(currentCharacter != _newCharacter && _newCharacter != null) {
                currentCharacter = _newCharacter;
                Vector3 _start = cameraTransform.position;
                Vector3 _end = CharacterCameraPosition(_newCharacter);
                for(float _timer = 0; _timer <= transitionTime; _timer += Time.deltaTime) {
                    float _progress = transitionCurve.Evaluate(_timer / transitionTime);
                    // LerpUnclamped lets the curve overshoot past either end.
                    cameraTransform.position = Vector3.LerpUnclamped(_start, _end, _progress);
                    yield return null;
                }
                cameraTransform.position = _end;
            }
        }
        protected override void SetCharacterTransform(ref Transform _transform, PerkSceneCharacter _char) {
            _transform.position = CharacterCameraPosition(_char);
        }
        private Vector3 CharacterCameraPosition(PerkSceneCharacter _char) {
            // For example, an offset of 2 puts the camera 2 units further along Z than its
            // starting position.
            return initialPosition + new Vector3(0, 0, _char.offset);
        }
    }
}
