/*
 * Spawns a single copy of a prefab at an anchor, parented so it follows the anchor and moved onto
 * the Default layer, and destroys it when the effect ends.
 */
using UnityEngine;

public class IdleEffects : MonoBehaviour {
	public GameObject effect1Prefab;
	public Transform effect1Anchor;
	private GameObject effect1Instance;

    private void OnStartEffect1() {
        if (null != effect1Instance)
            return;

        effect1Instance = Instantiate(effect1Prefab, effect1Anchor.position, effect1Anchor.rotation) as GameObject;
        effect1Instance.transform.parent = effect1Anchor;
        
        effect1Instance.transform.SetLayerRecursively(LayerMask.NameToLayer("Default"));
    }
 
    private void OnEndEffect1() {
        if (null == effect1Instance)
            return;

        Destroy(effect1Instance);
    }
}
