/*
 * Shows a Twitter connect button until the user model holds a Twitter id, then swaps it for a
 * connected label.
 */
using UnityEngine;
using models.user;

public class UITownSettingsTwitter : MonoBehaviour
{
  public UIButton connectButton;
  public UILabel connectedLabel;
  private UIEventListener connectButtonEventsListener;
  private UIEventListener checkboxEventsListener;

  private bool isConnected
  {
    get
    {
      return UserModel.Instance.twUserId.HasValue;
    }
  }

  private void Awake()
  {
    // The click listener is attached at Awake, and the view is synced right away.
    this.connectButtonEventsListener = this.connectButton.gameObject.AddComponent<UIEventListener>();
    this.connectButtonEventsListener.onClick += new UIEventListener.VoidDelegate(this.ConnectTwitter);
    this.Refresh();
  }

  private void ConnectTwitter(GameObject owner)
  {
    if (this.isConnected)
      return;
    // Linking is skipped when already connected; the callback refreshes the view once linking
    // reports back.
    TwitterManager.Link((System.Action) (() => this.Refresh()));
  }

  private void Refresh()
  {
    this.connectButton.gameObject.SetActive(!this.isConnected);
    this.connectedLabel.gameObject.SetActive(this.isConnected);
  }
}
