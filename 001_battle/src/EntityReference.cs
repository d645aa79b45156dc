using UnityEngine;
using battle.EntityEngine;

/// <summary>
/// Put on a unit's scene object by SystemUnityGameObjectManager so that scripts holding the object
/// can find its entity.
/// </summary>
public class EntityReference : MonoBehaviour
{
	public Entity entity;
}
