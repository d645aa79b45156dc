/*
 * Wave node whose anchor transform holds that wave's unit models.
 */
using UnityEngine;

public class BattleWave : MonoBehaviour
{
	public Transform anchor;
}
