/*
 * Holds the slide index, grid and owning window that ReleaseNoteWindow assigns in its Awake.
 */
using UnityEngine;

public class ReleaseNoteSlide : MonoBehaviour
{
    [HideInInspector]
    public int slideIndex;

    [HideInInspector]
    public UIGrid slideGrid;

    [HideInInspector]
    public ReleaseNoteWindow ReleaseNoteWindow;

		void OnEnable()
		{
		    OnLocalize();
		}

    public void OnLocalize()
    {
	}
}
