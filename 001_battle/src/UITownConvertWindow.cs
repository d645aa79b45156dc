/*
 * Builds the exchange prompt. The localization key depends on how many resource kinds are needed,
 * and the crystal cost is put into the text.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UITownConvertWindow : MonoBehaviour 
{
  
  public UILabel convertLabel;
  
  [HideInInspector]
  public Action callback;
  private float requiredCrystal;
  
  private List<int> neededResources = new List<int>();
  
  private void OnEnable()
  {
    OnLocalize();
  }
  
  private void OnLocalize()
  {
    string labelKey = "RESOURCES_EXCHANGE_"+neededResources.Count.ToString();
    string labelValue = Localization.Get(labelKey);
    labelValue = labelValue.Replace("{CRYSTAL}", requiredCrystal.ToString());
    // Turns literal backslash-n sequences in the localized text into real line breaks.
    labelValue = labelValue.Replace("\\n", "\n");
    
    
    convertLabel.text = labelValue;
  }
	
}
