using UnityEngine;

/// <summary>
/// Town quest condition message.
/// </summary>
public class TownQuestConditionMessage : MonoBehaviour
{
    /// <summary>
    /// Tween state length.
    /// </summary>
    private const float tween_length = 0.3f;

    /// <summary>
    /// Label for condition text.
    /// </summary>
    public UILabel condition_label;

    /// <summary>
    /// Label for reward text.
    /// </summary>
    public UILabel reward_label;

    /// <summary>
    /// Label for show text.
    /// </summary>
    public UILabel show_label;

    /// <summary>
    /// Show button.
    /// </summary>
    public UIButton show_button;

    /// <summary>
    /// Fade button.
    /// </summary>
    public UIButton fade;

    /// <summary>
    /// Register listeners.
    /// </summary>
    private void OnEnable()
    {
        // Added on enable and removed on disable, so the fade button hides this message only while
        // it is active and re-enabling never adds a duplicate handler.
        EventDelegate.Add(fade.onClick, new EventDelegate.Callback(Hide));
    }

    /// <summary>
    /// Unregister listeners.
    /// </summary>
    private void OnDisable()
    {
        EventDelegate.Remove(fade.onClick, new EventDelegate.Callback(Hide));
    }
    
    /// <summary>
    /// Show this message.
    /// </summary>
    public void Show()
    {
        gameObject.SetActive(true);
        // Restart from alpha 0 on every Show; clearing onFinished cancels a deactivate queued by
        // an interrupted Hide, which would otherwise turn the message off right after it appears.
        TweenAlpha tween = TweenAlpha.Begin(gameObject, tween_length, 1.0f);
        tween.from = 0.0f;
        tween.onFinished.Clear();
    }
    
    /// <summary>
    /// Hide this message.
    /// </summary>
    public void Hide()
    {
        TweenAlpha tween = TweenAlpha.Begin(gameObject, tween_length, 0.0f);
        tween.from = 1.0f;
        // The object is switched off only after the fade-out finishes, and the callback removes
        // itself so a later Show is not undone.
        EventDelegate.Set(tween.onFinished, () => { gameObject.SetActive(false); tween.onFinished.Clear(); });
    }
}
