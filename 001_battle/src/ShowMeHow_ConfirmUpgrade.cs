/*
 * Lays out an upgrade's resource costs on a resizable confirm button. When the button is clicked,
 * it fades out the town's showMeHow overlay and runs a one-time callback.
 */
using UnityEngine;
using System;

public class ShowMeHow_ConfirmUpgrade : MonoBehaviour
{
    public UIButton confirmButton;

    public UILabel stoneLabel;
    public UILabel woodLabel;
    public UILabel goldLabel;

    [HideInInspector]
    public Action callback;

    /// <summary>
    /// The stone label's base position; SetResources restarts from it on each call, so the centring
    /// shift does not pile up.
    /// </summary>
    private Vector3 stoneLabelPosition = new Vector3(-12, -18, 0);
    public void SetResources(int stone, int wood, int gold) {
		stoneLabel.text = stone.FormatNumber();
		woodLabel.text = wood.FormatNumber();
		goldLabel.text = gold.FormatNumber();
		
		stoneLabel.gameObject.SetActive(stone > 0);
		woodLabel.gameObject.SetActive(wood > 0);
		goldLabel.gameObject.SetActive(gold > 0);

		// Hidden labels still add their printed width. The button is at least 210 wide, so widths
		// 100, 80 and 60 give a total of 290 and a 340 button.
		var totalWidth = stoneLabel.printedSize.x + woodLabel.printedSize.x + goldLabel.printedSize.x + 50;
		confirmButton.GetComponent<UISprite>().width = (int)Mathf.Max(210, totalWidth + 50);
		// Stone and wood are laid out from the base position, then both shift by (80 - total) / 2,
		// while the gold label keeps its own position.
		var woodOffsetFromSprite = (80 - totalWidth) / 2;
		stoneLabel.transform.localPosition = stoneLabelPosition;
		woodLabel.transform.localPosition = new Vector3(stoneLabel.transform.localPosition.x + stoneLabel.printedSize.x + 50, woodLabel.transform.localPosition.y, woodLabel.transform.localPosition.z);
		
		stoneLabel.transform.localPosition = new Vector3(woodOffsetFromSprite + stoneLabel.transform.localPosition.x, stoneLabel.transform.localPosition.y, stoneLabel.transform.localPosition.z);
		woodLabel.transform.localPosition = new Vector3(woodOffsetFromSprite + woodLabel.transform.localPosition.x, woodLabel.transform.localPosition.y, woodLabel.transform.localPosition.z);
	}

    void Awake()
    {
        EventDelegate.Set(confirmButton.onClick, delegate()
        {
            ShowMeHow.UpdateResourcesDepth(0, 0, 0, 0, 0, 1);
			TweenAlpha fade = TweenAlpha.Begin(PlayerTownStructure.thisStatic.showMeHow.gameObject, 0.3f, 0);
			fade.from = 1;
			fade.ignoreTimeScale = true;
			fade.style = UITweener.Style.Once;
			// The callback is cleared after it runs, so a later click does not repeat it, and the
			// handler itself is one-shot.
			EventDelegate.Add(fade.onFinished, delegate() {
				PlayerTownStructure.thisStatic.showMeHow.gameObject.SetActive(false);
				if (callback != null) {
                    callback();
                    callback = null;
                }
			}, true);	
        });
    }
	
	/// <summary>
	/// Disabling resets the same depths that a click does.
	/// </summary>
	void OnDisable() {
		ShowMeHow.UpdateResourcesDepth(0, 0, 0, 0, 0, 1);
	}
}
