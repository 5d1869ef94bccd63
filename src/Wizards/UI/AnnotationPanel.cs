/*
 * Pins a screen-space panel over an owning object, or over a fixed world point, every frame, and
 * destroys it once neither is set. SetOwner must run first, because it fetches the CanvasGroup
 * that LateUpdate writes to.
 */
using UnityEngine;
using Wizards.Interactive;

namespace Wizards.UI
{
  public class AnnotationPanel : MonoBehaviour
  {
    ActiveObject owner;
    Vector3? worldPosition;
    CanvasGroup canvasGroup;

    /// <summary>
    /// The anchor sits 0.4 units above the owner and 0.3 units toward camera right. It is
    /// recomputed each frame, so it follows camera turns.
    /// </summary>
    Vector3 worldOffset => Vector3.up * 0.4f + Managers.Camera.Right * 0.3f;

    public void SetOwner(ActiveObject _object)
    {
      owner = _object;
      canvasGroup = GetComponent<CanvasGroup>();
    }

    public void SetPosition(Vector3 _worldPosition) => worldPosition = _worldPosition;

    void LateUpdate()
    {
      canvasGroup.alpha = Managers.UI.on || Mode.Dialogue() ? 1f : 0f;

      if (owner != null)
      {
        transform.position = Managers.Camera.camera.WorldToScreenPoint(owner.transform.position + worldOffset);
      }
      else if (worldPosition.HasValue && transform.childCount > 0)
      {
        transform.position = Managers.Camera.camera.WorldToScreenPoint(worldPosition.Value);
      }
      else
      {
        gameObject.SetActive(false);
        Destroy(gameObject);
      }
    }
  }
}
