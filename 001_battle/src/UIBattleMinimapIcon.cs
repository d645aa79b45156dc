/*
 * Holds the sprites of a minimap icon. It has no logic of its own.
 */
using UnityEngine;

public class UIBattleMinimapIcon : MonoBehaviour
{
	public UISprite[] icons;
}
