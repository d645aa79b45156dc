/*
 * Animates a label with dots: each refreshInterval seconds, waited through WaitForRealSeconds, one
 * dot is added, and text longer than six characters is cleared, so "..." grows to seven dots,
 * empties and starts again.
 */
using System.Collections;
using UnityEngine;

public class LabelDotsAnimation : MonoBehaviour
{
    public float refreshInterval = .5f;
    private UILabel label;
    private bool isRefreshing = false;

    void Awake () {
        label = GetComponent<UILabel>();
    }

    void OnEnable()
    {
        label.text = "...";
        // Resetting the flag lets Update start a new cycle even if a refresh was cut off when the
        // object was disabled.
        isRefreshing = false;
    }

    void Update () 
	{
        if (isRefreshing)
        {
            return;
        }
        CoroutineHandler.StartCoroutine_Static(RefreshLabel());
	}
    
    IEnumerator RefreshLabel()
    {
        isRefreshing = true;
        yield return StartCoroutine(refreshInterval.WaitForRealSeconds());
        if (label.text.Length > 6)
        {
            label.text = string.Empty;
        }
        else
        {
            label.text += ".";
        }
        isRefreshing = false;
    }

}
