/*
 * Unity component exposing a serialized array of HealthSprite icons.
 */
using UnityEngine;

public class UIBattleHealthIcon : MonoBehaviour
{
	public HealthSprite[] icons;
}
