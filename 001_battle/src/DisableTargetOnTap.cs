/*
 * Deactivates the assigned target object whenever this object receives OnClick.
 */
using UnityEngine;

public class DisableTargetOnTap : MonoBehaviour
{
    public GameObject target;

    void OnClick()
    {
        target.SetActive(false);
    }
}
