/*
 * Collects the slides under the grid in Awake and gives each its index and a back-reference. Each
 * enable turns scrolling on only when there is more than one slide. Showing goes through
 * WindowsPanel and ends with a spring back to the first slide.
 */
using System.Collections.Generic;
using Rendering.Components;
using Rendering.Utilities;
using models.content;
using models.user;

using UnityEngine;


public class ReleaseNoteWindow : MonoBehaviour
{
    public UIGrid slideGrid;
    public UIScrollView slideScrollView;

    [HideInInspector]
    public List<ReleaseNoteSlide> slideList;

    [HideInInspector]
    public int slideCount;

    public void Show(bool showBackButton = false)
    {
        Window window = GetComponent<Window>();
        window.useBackButton = showBackButton;
        // ShowEnd runs as the activation callback; the header is assigned after Activate is
        // called.
        FindObjectOfType<WindowsPanel>().Activate(window, ShowEnd);
        window.header = "WINDOW_CAPTION_RELEASE_NOTES";
    }

    void ShowEnd()
    {
        ScrollToLeft();
    }

    void LoadSquads()
    {
        for (int i = 0; i < slideList.Count; i++)
        {
        }
        slideCount = slideList.Count;
        // With one slide or none, scrolling is disabled.
        slideScrollView.enabled = slideCount > 1;
        slideGrid.repositionNow = true;
    }

    void ScrollToLeft()
    {
        // Strength 100 makes the spring snap to (0, 43, 0) almost at once, while the next button
        // uses 13 for a slower slide.
        SpringPanel sp = slideScrollView.GetOrAddComponent<SpringPanel>() as SpringPanel;
        sp.target = new Vector3(0, 43, 0);
        sp.strength = 100;
        sp.enabled = true;
    }


    void Awake()
    {
        slideList = new List<ReleaseNoteSlide>();
        // Slide indices follow the order in which GetComponentsInChildren returns the slides.
        foreach (ReleaseNoteSlide slideInfo in slideGrid.GetComponentsInChildren<ReleaseNoteSlide>())
        {
            slideList.Add(slideInfo);
        }

        int index = 0;
        foreach (ReleaseNoteSlide slide in slideList)
        {
            slide.slideGrid = slideGrid;
            slide.slideIndex = index;
            slide.ReleaseNoteWindow = this;
            index++;
        }
    }

    void OnEnable()
    {
        LoadSquads();
    }

    void OnDisable()
    {
        // Every time the window is disabled it records that the notes were shown and saves the
        // current bundle version code.
        PlayerPrefs.SetInt("30ReleaseNotesShown", 1);
        PlayerPrefs.SetInt("lastGameVersion", CurrentBundleVersion.bundleVersionCode);
        PlayerPrefs.Save();
    }


}
