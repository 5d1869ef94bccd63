using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Health bar that follows a target on screen. It shows while the target doesn't hide its UI, or
/// while something signals it for this frame (hover, damage preview) or forces it for some seconds.
/// The name only shows on the full signal. After death the bar stays up for deathShowTime.
/// </summary>
public class HealthUI : MonoBehaviour
{
    public TextMeshProUGUI nameText;
    /// <summary>
    /// Health left after any previewed damage.
    /// </summary>
    public Image healthFill;
    /// <summary>
    /// Drawn behind healthFill at the current health, so the previewed loss shows between them.
    /// </summary>
    public Image previewFill;
    public Vector3 worldOffset = new Vector3(0f, 1.6f, 0f);
    public float deathShowTime = 2f;

    /// <summary>
    /// Signals last one frame: they are cleared after each LateUpdate.
    /// </summary>
    [System.NonSerialized]
    public bool showSignal, showFullSignal;
    [System.NonSerialized]
    public float forcedOnForSeconds, forcedOffForSeconds;

    TargetableObject target;
    CanvasGroup canvasGroup;
    float deathShowTimer;
    int previewedDamage;

    void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    public void SetTarget(TargetableObject _target)
    {
        target = _target;
        deathShowTimer = deathShowTime;
        UpdateName();
    }

    public void UpdateName()
    {
        nameText.text = target.displayName;
    }

    /// <summary>
    /// Previews from several attackers in one frame add up. Damage the enemies' plans will deal in
    /// the foresee phase is previewed only before it: in that phase it has been dealt.
    /// </summary>
    public void PreviewDamage(int _damage, int _knockbackDamage, bool _forseePhase)
    {
        if (_forseePhase && Managers.Turn.IsForeseePhase())
        {
            return;
        }
        previewedDamage += _damage + _knockbackDamage;
    }

    /// <summary>
    /// For a target brought back to life, so its next death shows the bar again.
    /// </summary>
    public void ResetDeathShowTimer()
    {
        deathShowTimer = deathShowTime;
    }

    /// <summary>
    /// A target that was already dead when loaded never shows its bar.
    /// </summary>
    public void LoadedAlreadDead()
    {
        deathShowTimer = 0f;
    }

    void LateUpdate()
    {
        if (target == null)
        {
            // The target was destroyed, so its bar goes too.
            Destroy(gameObject);
            return;
        }

        forcedOnForSeconds -= Time.deltaTime;
        forcedOffForSeconds -= Time.deltaTime;
        bool alive = target.Alive();
        if (!alive)
        {
            deathShowTimer -= Time.deltaTime;
        }

        bool shown;
        if (forcedOffForSeconds > 0f)
        {
            shown = false;
        }
        else
        {
            shown = forcedOnForSeconds > 0f || showSignal || showFullSignal || !target.HidePersonUI;
        }
        shown &= (alive || deathShowTimer > 0f) && Managers.UI.on;

        canvasGroup.alpha = shown ? 1f : 0f;
        nameText.enabled = shown && showFullSignal;
        if (shown)
        {
            transform.position = Managers.Camera.camera.WorldToScreenPoint(target.transform.position + worldOffset);
            float max = Mathf.Max(1, target.maxHealth);
            previewFill.fillAmount = target.currentHealth / max;
            healthFill.fillAmount = Mathf.Max(0, target.currentHealth - previewedDamage) / max;
        }

        showSignal = false;
        showFullSignal = false;
        previewedDamage = 0;
    }
}
