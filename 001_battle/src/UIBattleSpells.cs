using UnityEngine;

/// <summary>
/// Marks the panel that holds the spell buttons; PVPEnemy hides it while an opponent is visited
/// or chosen.
/// </summary>
public class UIBattleSpells : MonoBehaviour
{
}
