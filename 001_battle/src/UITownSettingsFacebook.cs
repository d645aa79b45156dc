/*
 * Shows a Facebook connect button until the user model holds a Facebook id, then swaps it for a
 * connected label.
 */
using UnityEngine;
using models.user;

public class UITownSettingsFacebook : MonoBehaviour
{
  public UIButton connectButton;
  public UILabel connectedLabel;
  private UIEventListener connectButtonEventsListener;

  private bool isConnected
  {
    get
    {
      long? nullable = UserModel.Instance.fbUserId;
      return nullable.HasValue;
    }
  }

  private void Awake()
  {
    // The click listener is attached at Awake, and the view is synced immediately.
    this.connectButtonEventsListener = this.connectButton.gameObject.AddComponent<UIEventListener>();
    this.connectButtonEventsListener.onClick += new UIEventListener.VoidDelegate(this.ConnectFacebook);
    this.Refresh();
  }

  private void ConnectFacebook(GameObject owner)
  {
    if (this.isConnected)
      return;
    // Linking is skipped when already connected; the callback refreshes the view once linking
    // reports back.
    FacebookUtil.Link((System.Action) (() => this.Refresh()));
  }

  private void Refresh()
  {
    this.connectButton.gameObject.SetActive(!this.isConnected);
    this.connectedLabel.gameObject.SetActive(this.isConnected);
  }
}
