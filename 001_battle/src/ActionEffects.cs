/*
 * Spawns a single copy of a prefab at an anchor, parented to it so the copy follows the anchor,
 * and destroys that copy when the effect ends.
 */
using UnityEngine;

public class ActionEffects : MonoBehaviour {
	public GameObject effect1Prefab;
	public Transform effect1Anchor;
	private GameObject effect1Instance;

    private void OnStartEffect1() {
        if (null != effect1Instance)
            return;

        effect1Instance = Instantiate(effect1Prefab, effect1Anchor.position, effect1Anchor.rotation) as GameObject;
        effect1Instance.transform.parent = effect1Anchor;
    }
 
    private void OnEndEffect1() {
        if (null == effect1Instance)
            return;

        Destroy(effect1Instance);
    }
}
