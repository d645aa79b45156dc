using UnityEngine;

/// <summary>
/// Town quest collect message.
/// </summary>
public class TownQuestCollectMessage : MonoBehaviour
{
    /// <summary>
    /// Tween state length.
    /// </summary>
    private const float tween_length = 0.3f;

    /// <summary>
    /// Condition label.
    /// </summary>
    public UILabel condition_label;

    /// <summary>
    /// Reward label.
    /// </summary>
    public UILabel collect_label;

    /// <summary>
    /// Collect button.
    /// </summary>
    public UIButton collect_button;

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
        // it is active and re-enabling never stacks a second handler.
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
        // Always fade in from fully transparent; clearing onFinished drops a deactivate queued by
        // an unfinished Hide, which would otherwise switch the message off mid-show.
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
        // Deactivate only once the fade-out ends; the callback clears itself so it cannot fire
        // after a later Show.
        EventDelegate.Set(tween.onFinished, () => { gameObject.SetActive(false); tween.onFinished.Clear(); });
    }
}
