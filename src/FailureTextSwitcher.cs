/*
 * Each frame, shows the failure or normal text on a TextMeshPro element according to the
 * instruction manager's failure mode, with the matching font size.
 */
using UnityEngine;

public class FailureTextSwitcher: MonoBehaviour
{
    public TMPro.TextMeshProUGUI textElement;
    [TextArea]
    public string normalText;
    [TextArea]
    public string failureText;
    public float normalSize;
    public float failureSize;

    private void Start() {
    }

    private void Update() {
        if(Managers.Instructions.FailureMode) {
            // Zero keeps the current font size.
            if (failureSize != 0) {
                textElement.fontSize = failureSize;
            }
            textElement.text = failureText;
        } else {
            if (normalSize != 0) {
                textElement.fontSize = normalSize;
            }
            textElement.text = normalText;
        }
    }
}
