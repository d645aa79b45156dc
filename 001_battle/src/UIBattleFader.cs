/*
 * Fader overlay that locks camera input while it is shown. FadeOut activates the object, enables
 * its PauseOnEnableRestoreOnDisable component, and raises alpha from 0.01 to 1 over half a second.
 * FadeIn lowers the alpha back, runs the callback and deactivates the object. OnEnable saves and
 * turns off input on the town camera when PlayerTownStructure.thisStatic exists, and otherwise on
 * the battle camera when UIBattlePlayer.thisStatic does.
 */
using UnityEngine;


/// <summary>
/// Special UI Controller to show a fader.
/// </summary>
public class UIBattleFader : MonoBehaviour
{
    /// <summary>
    /// The trobber.
    /// </summary>
    public GameObject Trobber;

    private bool cameraEnabled = true;

    public void TrobberToggle(bool on)
    {
    }

    /// <summary>
    /// Raises the activate event.
    /// </summary>
    void OnEnable()
    {
        if (PlayerTownStructure.thisStatic != null)
        {
            this.cameraEnabled = UITownCamera.thisStatic.inputEnabled;
            UITownCamera.thisStatic.inputEnabled = false;
        }
        else if (UIBattlePlayer.thisStatic != null)
        {
            this.cameraEnabled = UIBattleCamera.thisStatic.inputEnabled;
            UIBattleCamera.thisStatic.inputEnabled = false;
        }
    }

    void OnDisable()
    {
        if (PlayerTownStructure.thisStatic != null)
        {
            UITownCamera.thisStatic.inputEnabled = this.cameraEnabled;
            // The saved value is written first and then replaced by true, so the camera ends with
            // input enabled.
            UITownCamera.thisStatic.inputEnabled = true;
        }
        else if (UIBattlePlayer.thisStatic != null)
        {
            UIBattleCamera.thisStatic.inputEnabled = this.cameraEnabled;
            UIBattleCamera.thisStatic.inputEnabled = true;
        }
    }

    public void FadeOut(EventDelegate.Callback callback)
    {
        this.gameObject.SetActive(true);
        this.GetComponent<PauseOnEnableRestoreOnDisable>().enabled = true;

        TweenAlpha twAlpha = TweenAlpha.Begin(this.gameObject, 0.5f, 1f);
        twAlpha.from = 0.01F;
        // ignoreTimeScale keeps the fade running while Time.timeScale is 0.
        twAlpha.ignoreTimeScale = true;
        twAlpha.style = UITweener.Style.Once;
        twAlpha.onFinished.Clear();
        EventDelegate.Add(twAlpha.onFinished, callback, true);
    }

    public void FadeIn(EventDelegate.Callback callback)
    {
        this.gameObject.SetActive(true);
        
        TweenAlpha twAlpha = TweenAlpha.Begin(this.gameObject, 0.5f, 0.01F);
        twAlpha.from = 1f;
        twAlpha.ignoreTimeScale = true;
        twAlpha.style = UITweener.Style.Once;
        EventDelegate.Add(twAlpha.onFinished, delegate()
        {
            if (callback != null)
            {
                callback();
            }
            // Deactivation comes after the callback and triggers OnDisable, which turns camera
            // input back on.
            this.gameObject.SetActive(false);
        }, true);
    }
}
