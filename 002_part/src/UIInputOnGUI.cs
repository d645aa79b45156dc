/*
 * Adds no behaviour; its attribute makes Unity require a UIInput on the same GameObject.
 */
using UnityEngine;

[RequireComponent(typeof(UIInput))]
public class UIInputOnGUI : MonoBehaviour {



}
