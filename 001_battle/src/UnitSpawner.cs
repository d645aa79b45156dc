using UnityEngine;

/// <summary>
/// Builds the scene object of a unit or tower from its prefab (ProjectSettingsDbUnits.prefabs).
/// </summary>
public static class UnitSpawner
{
	/// <summary>
	/// Each unit id has one prefab, so every grade gets the same model; the grade shows in the
	/// health bar instead.
	/// </summary>
	public static GameObject InstantiateUnit(int id, int grade = 0)
	{
		var prefab = Resources.Load<GameObject>(ProjectSettingsDbUnits.prefabs[id]);
		return Object.Instantiate(prefab) as GameObject;
	}
}
