/*
 * Moves the release-note scroll view one slide left per click, tracking the current position in
 * LateUpdate. On the last slide the first click reveals the player's rating and changes the texts,
 * and the second closes the window panel.
 */
using UnityEngine;
using models.user;

public class ReleaseNoteSlideNextButton : MonoBehaviour
{
    public UIScrollView scrollView;

    public bool lastSlide = false;

    public UILabel slideLabel;

    public GameObject ratingObject;

    public UILabel thisLabel;

    private SpringPanel springPanel;
    /// <summary>
    /// Refreshed in every LateUpdate, so each click aims 800 units left of wherever the view
    /// actually is.
    /// </summary>
    private float currentScrollPosition;

	private int step = 0;

    void OnClick()
    {
        if (!lastSlide)
        {
            float targetX = currentScrollPosition - 800f;
            springPanel.target = new Vector3(targetX, scrollView.transform.localPosition.y);
            springPanel.strength = 13;
            springPanel.enabled = true;
        }
        else
        {
            // step only goes up and is never reset, so after the first click every later click on
            // the last slide closes the panel.
            switch (step)
            {
                case 0:
                    {

                        thisLabel.text = Localization.Get("RELEASE_NOTE_GO");
                        slideLabel.text = Localization.Get("RELEASE_NOTE_7");
                        ratingObject.SetActive(true);
                        // A rating of 0 is set directly instead of animated.
                        if (UserModel.Instance.rating != 0)
                        {
                            ratingObject.GetComponent<ResourceStructure>().AnimateByValue(UserModel.Instance.rating, 3f);
                        }
                        else
                        {
                            ratingObject.GetComponent<ResourceStructure>().CurrentValue = 0;
                        }
                        step++;
                        break;
                    }
                case 1:
                    {
                        WindowsPanel panel = FindObjectOfType<WindowsPanel>();
                        panel.Close();
                        break;

                    }

            }
        }
    }

    /// <summary>
    /// Reads the position after the frame's movement, so a click during a spring animation starts
    /// from the partial position.
    /// </summary>
    void LateUpdate()
    {
        currentScrollPosition = scrollView.gameObject.transform.localPosition.x;
    }

    void Awake()
    {
        springPanel = scrollView.GetOrAddComponent<SpringPanel>();
    }
}
