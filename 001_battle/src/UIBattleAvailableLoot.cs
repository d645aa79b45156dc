/*
 * Drives a loot panel made of a caption and three resource counters. SetReward shows the enemy's
 * stone, wood and gold from CuteTowers.battle under the AVAILABLE_LOOT caption, and ClearReward
 * sets the counters to zero under GAINED_LOOT. Both do the same steps in the same order: cap each
 * ResourceStructure at 250000, call FinishAnimation, then assign CurrentValue. TweenIn and
 * TweenOut slide the panel with the same position tween and differ only in duration.
 */
using UnityEngine;

using Rendering;

public class UIBattleAvailableLoot : MonoBehaviour
{
	public UILabel captionLabel;
	public UILabel stoneLabel;
	public UILabel woodLabel;
	public UILabel goldLabel;

	public void SetReward()
	{
		this.captionLabel.text = Localization.Get("AVAILABLE_LOOT");
		this.stoneLabel.GetComponent<ResourceStructure>().maximumValue = 250000;
		this.woodLabel.GetComponent<ResourceStructure>().maximumValue = 250000;
		this.goldLabel.GetComponent<ResourceStructure>().maximumValue = 250000;
		this.stoneLabel.GetComponent<ResourceStructure>().FinishAnimation();
		this.woodLabel.GetComponent<ResourceStructure>().FinishAnimation();
		this.goldLabel.GetComponent<ResourceStructure>().FinishAnimation();
		this.stoneLabel.GetComponent<ResourceStructure>().CurrentValue = CuteTowers.battle.enemyStone;
		this.woodLabel.GetComponent<ResourceStructure>().CurrentValue = CuteTowers.battle.enemyWood;
		this.goldLabel.GetComponent<ResourceStructure>().CurrentValue = CuteTowers.battle.enemyGold;
	}

	public void ClearReward()
	{
		this.captionLabel.text = Localization.Get("GAINED_LOOT");
		this.stoneLabel.GetComponent<ResourceStructure>().maximumValue = 250000;
		this.woodLabel.GetComponent<ResourceStructure>().maximumValue = 250000;
		this.goldLabel.GetComponent<ResourceStructure>().maximumValue = 250000;
		this.stoneLabel.GetComponent<ResourceStructure>().FinishAnimation();
		this.woodLabel.GetComponent<ResourceStructure>().FinishAnimation();
		this.goldLabel.GetComponent<ResourceStructure>().FinishAnimation();
		this.stoneLabel.GetComponent<ResourceStructure>().CurrentValue = 0;
		this.woodLabel.GetComponent<ResourceStructure>().CurrentValue = 0;
		this.goldLabel.GetComponent<ResourceStructure>().CurrentValue = 0;
	}

    public void TweenIn(EventDelegate.Callback callback = null)
    {
        TweenPosition twPos = null;
        // The target is (300,0) minus the current position, so the panel alternates between two
        // spots: from (0,0) it moves to (300,0), and from (300,0) it moves back to (0,0).
        twPos = TweenPosition.Begin(gameObject, 1f, new Vector3(300f, 0f) - gameObject.transform.localPosition);
        twPos.from = gameObject.transform.localPosition;
        // ignoreTimeScale keeps the slide running while Time.timeScale is 0.
        twPos.ignoreTimeScale = true;
        twPos.style = UITweener.Style.Once;
        twPos.method = UITweener.Method.EaseIn;
        // Clearing onFinished drops callbacks left by an earlier tween on the same component, and
        // the new callback is added as one-shot.
        twPos.onFinished.Clear();
        EventDelegate.Add(twPos.onFinished, delegate()
        {
            if (callback != null)
            {
                callback();
            }
        }, true);
    }
    public void TweenOut(EventDelegate.Callback callback = null)
    {
        TweenPosition twPos = null;
        // Uses the same target rule as TweenIn, but runs over half a second.
        twPos = TweenPosition.Begin(gameObject, 0.5f, new Vector3(300f, 0f) - gameObject.transform.localPosition);
        twPos.from = gameObject.transform.localPosition;
        twPos.ignoreTimeScale = true;
        twPos.style = UITweener.Style.Once;
        twPos.method = UITweener.Method.EaseIn;
        twPos.onFinished.Clear();
        EventDelegate.Add(twPos.onFinished, delegate()
        {
            if (callback != null)
            {
                callback();
            }
        }, true);
    }

}
