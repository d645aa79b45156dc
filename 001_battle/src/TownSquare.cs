/*
 * Shows progress for the first unit in the training queue over the town square. While training
 * runs, a progress bar replaces the building caption and train badge. Refresh turns polling on,
 * and LateUpdate then updates the bar each frame. Once the queue is empty, it restores the caption
 * and badge, refreshes the unit slots once and stops polling.
 */
using models.content;
using models.user;
using models.user.queue;
using models.user.building;

using UnityEngine;


public class TownSquare : MonoBehaviour {
    public UITownBuildingCaption buildingCaption; // caption zdaniya

    public UITownBuildingTrainBadge trainBadge;

    public UITownBuildingProgressBar unitProgressBar;

    public void Refresh() {
        isUnitQueueActive = true;
        PlayerTownStructure.thisStatic.unitSlots.Refresh();
    }

	void Awake () {
        unitProgressBar.GetComponent<UISprite>().alpha = 1f;
        trainBadge.Toggle(false);
	}

    void LateUpdate() {
        if (!isUnitQueueActive) {
            return;
        }

        var queue = UserModel.GetFirstTrainedUnit(UserModel.Instance.unitTrainQueue);
        if (queue != null) {
            unitProgressBar.SetUnit(queue.id);
            // Production time is in seconds and the remaining time is divided by 1000. For
            // example, a 60 s unit with 15000 ms left gives left 15, progress 0.75 and a label
            // built from 15 seconds.
            var tt = UnitModel.GetById(queue.id).productionTime ?? 0;
            var left = (queue.productionEndTime - Server.Now)/1000f;
            var progress = (tt - left)/tt;
            unitProgressBar.slider.value = progress;
            unitProgressBar.timeLabel.text = ((int)Mathf.Ceil(left)).SecondsToStringTime();
            unitProgressBar.gameObject.SetActive(true);
            trainBadge.Toggle(false);
            buildingCaption.Toggle(false);
        } else {
            unitProgressBar.gameObject.SetActive(false);
            trainBadge.Toggle(true);
            trainBadge.SetFull(UserModel.Instance.IsPlayerHandFull);
            buildingCaption.Toggle(true);
            isUnitQueueActive = false;
            PlayerTownStructure.thisStatic.unitSlots.Refresh();
        }
    }

    void OnClick() {
        PlayerTownStructure.thisStatic.townSquareWindow.Show();
    }

    /// <summary>
    /// Set by Refresh and cleared once no unit is training; LateUpdate does nothing while it is
    /// false.
    /// </summary>
    private bool isUnitQueueActive;
}
