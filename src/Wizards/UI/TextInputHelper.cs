/*
 * Wraps the TMP_InputField on the same object, exposing its text and routing selection. On a Steam
 * Deck, either selecting the field or a gamepad select opens the Steam on-screen keyboard with
 * this helper, whose description, multiline and maxSize fields sit under that header. Elsewhere a
 * gamepad select just selects the field. While the field is selected, this helper is recorded as
 * Managers.Control.activeTextInput.
 */
using UnityEngine;
using TMPro;

namespace Wizards.UI
{
    [RequireComponent(typeof(TMP_InputField))]
    public class TextInputHelper : MonoBehaviour
	{
        TMP_InputField textField;
        [Header("Steam On Screen Keyboard")]
        public string description;
        public bool multiline;
        public uint maxSize = 2000;

        void Awake()
        {
            textField = GetComponent<TMP_InputField>();
        }

        public void GamepadSelect()
        {
            if (Managers.Steam.RunningOnSteamdeck)
            {
                Managers.Steam.ShowKeyboard(this);
            }
            else
            {
                textField.Select();
            }
        }

        public void SetText(string _text)
        {
            textField.text = _text;
        }

        public string GetText()
        {
            return textField.text;
        }

        void Start()
        {
            // Listeners are added in Start, after Awake has cached textField.
            textField.onSelect.AddListener(OnSelected);
            textField.onDeselect.AddListener(OnDeselected);
        }

        public void OnSelected(string a)
        {
            Managers.Control.activeTextInput = this;

            if(Managers.Steam.RunningOnSteamdeck)
            {
                Managers.Steam.ShowKeyboard(this);
            }
        }
        public void OnDeselected(string a)
        {
            // Clears the record only if it still points here, so a field selected elsewhere in the
            // meantime keeps its claim.
            if(Managers.Control.activeTextInput == this)
            {
                Managers.Control.activeTextInput = null;
            }
        }
	}
}
