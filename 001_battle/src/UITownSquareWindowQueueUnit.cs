/*
 * One slot of the training queue display. The window's Awake assigns its index, and each frame
 * Update looks up which unit occupies that queue index. It shows the unit sprite, a count such as
 * "x2" and up to three stacked background layers, or clears everything when the slot is empty. A
 * remove click animates a refund of one unit's cost on the iron counter and buffers a remove
 * action through PlayerTownStructure.
 */
using System;
using UnityEngine;
using models.user.queue;

public class UITownSquareWindowQueueUnit : MonoBehaviour
{
    public UILabel countLabel;
    public UISprite unitSprite;
    public UIButton removeButton;
    public UISprite[] backs;
    public int index;

    [NonSerialized]
    public UITownSquareWindow window;
    
    void OnEnable() 
    {
		EventDelegate.Add(removeButton.onClick, RemoveClick);
	}
    
    void OnDisable() 
    {
		EventDelegate.Remove(removeButton.onClick, RemoveClick);
    }

	void Update() 
	{
        var unitId = PlayerTownStructure.thisStatic.GetQueueIdByIndex(index);

        //Noone
        if (unitId < 0)
        {
            countLabel.text = string.Empty;
            unitSprite.cachedGameObject.SetActive(false);
            removeButton.gameObject.SetActive(false);
            
            for (int i = 0; i < backs.Length; i++)
            {
                backs[i].gameObject.SetActive(false);
            }
        }
        else
        {
            var size = PlayerTownStructure.thisStatic.GetQueueSizeForId(unitId);
            // Exactly three layers are toggled, so backs must hold at least three sprites. A size
            // of 2 shows the first two.
            for (int i = 0; i < 3; i++)
            {
                backs[i].gameObject.SetActive(i < size);    
            }
            
            unitSprite.spriteName           = ProjectSettingsDbUnits.sprites[unitId];
            countLabel.text                 = size > 0 ? "x" + size : string.Empty;
            unitSprite.cachedGameObject.SetActive(size > 0);
            removeButton.gameObject.SetActive(size > 0);
        }
	}
	
	private void RemoveClick() 
	{
        var unitId = PlayerTownStructure.thisStatic.GetQueueIdByIndex(index);
        
        //Noone
        if (unitId < 0) return;
        
        var size = PlayerTownStructure.thisStatic.GetQueueSizeForId(unitId);
        // A unit id with nothing queued just logs and refunds nothing.
        if (size == 0)
        {
            Debug.Log("EMPTY!");
            return;
        }
        
        // One unit's cost from GetUnitCostFood is animated back onto the iron counter before the
        // removal is buffered.
        var foodCost = PlayerTownStructure.GetUnitCostFood(unitId, -1);
        PlayerTownStructure.thisStatic.iron.AnimateByValue(foodCost);
        
        SendCommand_UnitTrainRemove(unitId);
    }
    
    private void SendCommand_UnitTrainRemove(int unitID)
	{
		// The removal is only buffered. It is sent at once when the whole queue becomes empty, or
		// when slot 0 loses its last unit of that type. Otherwise it waits for a later flush, such
		// as the window's OnDisable or SpeedUp.
		PlayerTownStructure.thisStatic.AddUnitQueueAction(new QueueAction(unitID, 0));
		
		var leftUnitsInQueue = PlayerTownStructure.thisStatic.GetQueueSize();
        
		if (leftUnitsInQueue == 0)
		{
			PlayerTownStructure.thisStatic.SendUnitQueueActionBuffer();
		}
		else if (index == 0)
		{
			var selectedUnitsLeft = PlayerTownStructure.thisStatic.GetQueueSizeForId(unitID);
			if (selectedUnitsLeft == 0)
			{
				 PlayerTownStructure.thisStatic.SendUnitQueueActionBuffer();
			}
		}
    }
}
