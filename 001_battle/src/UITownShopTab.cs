/*
 * Forwards a shop tab's toggle selection to its window; index and window are assigned from
 * outside.
 */
using UnityEngine;

public class UITownShopTab : MonoBehaviour
{
  [HideInInspector]
  public int index;
  [HideInInspector]
  public UITownShopWindow window;
  private UIToggle toggle;

  private void Awake()
  {
    this.toggle = this.GetComponent<UIToggle>();
    EventDelegate.Add(this.toggle.onChange, new EventDelegate.Callback(this.StateChange));
  }

  private void OnDestroy()
  {
    // Removes the same callback so the toggle keeps no reference to a destroyed tab.
    EventDelegate.Remove(this.toggle.onChange, new EventDelegate.Callback(this.StateChange));
  }

  private void StateChange()
  {
    // onChange fires on both select and deselect, so only the newly selected tab calls SelectTab.
    if (!UIToggle.current.value)
      return;
    this.window.SelectTab(this.index);
  }
}
