/*
 * Toggles the game's input and pause state when the overlay's windows appear or disappear. Show
 * callbacks deactivate the UICamera's GameObject and disable FingerGestures; hide callbacks turn
 * both back on and unpause TimeManager. isFunzayShown is shared by all four callbacks, so only the
 * first show or hide of a run takes effect. The UICamera is looked up lazily and cached in a
 * field. The remaining callbacks only log what they receive.
 */
using System.Collections.Generic;
using UnityEngine;
using InsightCenter;
public class DragonWarlodsFzObserver: MonoBehaviour, InsightCenter.IFzObserver
{
    [HideInInspector]
    public bool isFunzayShown;
    [HideInInspector]
    private UICamera uicamera;
    public void onHide()
    {
        // A hide with no preceding show is ignored, so re-enabling runs once per shown state.
        if (!isFunzayShown)
            return;
        isFunzayShown = false;
        Debug.Log("Funzay main window was hidden");
        TimeManager.Unpause();
        // The scene-wide FindObjectOfType search runs only until a camera is cached.
        if (null == uicamera)
            uicamera = FindObjectOfType<UICamera>();
        uicamera.gameObject.SetActive(true);
        FingerGestures.Instance.enabled = true;
    }
    public void onOfferHide()
    {
        if (!isFunzayShown)
            return;
        isFunzayShown = false;
        Debug.Log("Funzay offer was hidden");
        TimeManager.Unpause();
        if (null == uicamera)
            uicamera = FindObjectOfType<UICamera>();
        uicamera.gameObject.SetActive(true);
        FingerGestures.Instance.enabled = true;
    }
    public void onOfferShow()
    {
        if (isFunzayShown)
            return;
        isFunzayShown = true;
        Debug.Log("Funzay offer was shown");

        if (null == uicamera)
            uicamera = FindObjectOfType<UICamera>();
        // Turning off the UI camera and gesture input keeps touches from reaching the game while
        // the overlay covers it.
        uicamera.gameObject.SetActive(false);
        FingerGestures.Instance.enabled = false;
    }
    public void onShow()
    {
        if (isFunzayShown)
            return;
        isFunzayShown = true;
        Debug.Log("Funzay main window was shown");
        
        // Time is paused only for the main window; onOfferShow leaves it running.
        TimeManager.Pause();
        if (null == uicamera)
            uicamera = FindObjectOfType<UICamera>();
        uicamera.gameObject.SetActive(false);
        FingerGestures.Instance.enabled = false;
    }
    public void onUserReward(string currency, int amount)
    {
        Debug.Log("Funzay user was rewarded " + amount + " " + currency);
    }
    public void newsCountChange(int newsCount)
    {
        Debug.Log("Funzay news count changes " + newsCount);
    }
    public void executeCommand(string command, List<object> arguments)
    {
        Debug.Log("Funzay executing in-game command " + command + " with args " + arguments);
    }
    public void userDataDidReceive(string data)
    {
        Debug.Log("UserDataDidReceive " + data);
    }
}
