/*
 * When clicked, runs the callback that the town's convert window currently holds.
 */
using UnityEngine;

public class UITownConvertWindowConfirmButton : MonoBehaviour 
{

  void OnClick()
  {
    PlayerTownStructure.thisStatic.convertWindow.callback();
  }
}
