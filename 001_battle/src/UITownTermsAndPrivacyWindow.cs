/*
 * A scrolling window that shows either the terms of service or the privacy policy as a stack of
 * localized paragraphs. Each Show method picks the three localization keys, hides the shared back
 * button while the window is activated and restores it in the callback passed to Activate, then
 * calls OnLocalize. OnLocalize reads the paragraph count from localization, rebuilds the label
 * clones when that count changes, fills and stacks them, and computes bottomBound. LateUpdate
 * springs the scroll view back when it is dragged more than 50 past either bound and keeps each
 * label's panel clip offset in step with the scroll position.
 */
using System.Collections.Generic;
using UnityEngine;

public class UITownTermsAndPrivacyWindow : MonoBehaviour
{
    public UILabel        labelPrefab;
    public UIScrollView   labelScrollView;

    private WindowsPanel        windowsPanel;
    private List<UILabel>       labelList;
    private List<UIPanel>       panelList;
    private string              windowHeader;
    private string              windowlabelCount;
    private string              localizationPrefix;
    /// <summary>
    /// NGUI colour tags substituted into the text: {COLOR0} becomes the light colour, {COLOR1} the
    /// dark one.
    /// </summary>
    private string              colorDark   = "[4E3B2B]";
    private string              colorLight  = "[86715F]";
    /// <summary>
    /// Scroll view y at the top of the text; bottomBound is computed by OnLocalize from the total
    /// text height.
    /// </summary>
    private float               topBound    = 214;
    private float               bottomBound;

    public void ShowTermsOfService()
    {
        if (this.windowsPanel == null)
            this.windowsPanel = FindObjectOfType<WindowsPanel>();

        this.windowHeader           = "TERMS_OF_SERVICE_HEADER";
        this.windowlabelCount       = "TERMS_OF_SERVICE_TEXT_COUNT";
        this.localizationPrefix     = "TERMS_OF_SERVICE_";

        // The back button stays off while this window is shown and is turned back on by the
        // Activate callback.
        this.GetComponent<Window>().useBackButton = false;
        this.windowsPanel.sharedGroup.backButton.gameObject.SetActive(false);
        this.windowsPanel.sharedGroup.headerSprite.enabled = true;
        this.windowsPanel.Activate(this.GetComponent<Window>(), ()=>{
            this.GetComponent<Window>().useBackButton = true;
            this.windowsPanel.sharedGroup.backButton.gameObject.SetActive(true);
        });

        this.OnLocalize();
    }

    public void ShowPrivacyPolicy()
    {
        if (this.windowsPanel == null)
            this.windowsPanel = FindObjectOfType<WindowsPanel>();

        this.windowHeader           = "PRIVACY_POLICY_HEADER";
        this.windowlabelCount       = "PRIVACY_POLICY_TEXT_COUNT";
        this.localizationPrefix     = "PRIVACY_POLICY_";

        this.GetComponent<Window>().useBackButton = false;
        this.windowsPanel.sharedGroup.backButton.gameObject.SetActive(false);
        this.windowsPanel.sharedGroup.headerSprite.enabled = true;
        this.windowsPanel.Activate(this.GetComponent<Window>(), ()=>{
            this.GetComponent<Window>().useBackButton = true;
            this.windowsPanel.sharedGroup.backButton.gameObject.SetActive(true);
        });

        this.OnLocalize();
    }

    #region UNITY CALLBACKS
    void Awake()
    {
        this.labelList = new List<UILabel>();
        this.panelList = new List<UIPanel>();
    }

    void OnEnable()
    {
        // Instant scroll to the top so each opening starts at the first paragraph.
        this.ScrollToTop(true);
        this.OnLocalize();
    }

    void LateUpdate()
    {
        if (labelScrollView.transform.localPosition.y < topBound - 50)
            this.ScrollToTop();
        else if (labelScrollView.transform.localPosition.y > bottomBound + 50)
            this.ScrollToBottom();

        foreach(UIPanel panel in this.panelList){
            // Example: scroll at y 214 and panel at y 0 give an offset of 250 - 214 - 0 - 25 = 11,
            // moving each panel's clip region against the content scroll.
            float y = (250 - labelScrollView.transform.localPosition.y) - panel.gameObject.transform.localPosition.y - 25;
            panel.clipOffset = new Vector2(0, y);
        }
    }
    #endregion

    /// <summary>
    /// Destroying the label objects also removes their panels, so both lists are cleared together.
    /// </summary>
    private void ClearLabelList()
    {
        foreach(UILabel label in this.labelList)
            Destroy(label.gameObject);
        this.labelList.Clear();
        this.panelList.Clear();
    }

    private void ScrollToTop(bool instant=false)
    {
        SpringPanel springPanel = labelScrollView.GetOrAddComponent<SpringPanel>();
        springPanel.target = new Vector3(-375, this.topBound, 0);
        // Strength 100 for an instant jump, 8 for a gentle spring.
        springPanel.strength = instant ? 100 : 8;
        springPanel.enabled = true;
    }

    private void ScrollToBottom(bool instant=false)
    {
        SpringPanel springPanel = labelScrollView.GetOrAddComponent<SpringPanel>();
        springPanel.target = new Vector3(-375, this.bottomBound, 0);
        springPanel.strength = instant ? 100 : 8;
        springPanel.enabled = true;
    }

    #region EVENT CALLBACKS
    private void OnLocalize()
    {
        if (this.windowsPanel == null)
            this.windowsPanel = FindObjectOfType<WindowsPanel>();
        
        this.windowsPanel.sharedGroup.headerLabel.text = Localization.Get( this.windowHeader);
        // int.Parse throws if the localized count is not an integer.
        int labels = int.Parse(Localization.Get( this.windowlabelCount));
        // Labels are rebuilt only when the paragraph count changes; otherwise the existing ones
        // are just re-texted and re-stacked.
        if (this.labelList.Count != labels)
        {
            ClearLabelList();
            for( int i=0; i<labels; i++)
            {
                UILabel newLabel = Instantiate(this.labelPrefab) as UILabel;
                newLabel.gameObject.name = "Text " + i;
                newLabel.gameObject.SetActive(true);
                newLabel.transform.parent = this.labelScrollView.gameObject.transform;
                newLabel.transform.localPosition = new Vector3(0, 0, -150);
                newLabel.transform.localScale = Vector3.one;

                this.labelList.Add(newLabel);
                this.panelList.Add(newLabel.GetComponent<UIPanel>());
            }
            // The template is hidden once its active clones exist.
            this.labelPrefab.gameObject.SetActive(false);
        }
        float y = 0;
        float y2 = 0;
        for( int i=0; i<this.labelList.Count; i++)
        {
            this.labelList[i].text = Localization.Get(this.localizationPrefix + "TEXT_" + i);
            this.labelList[i].text = this.labelList[i].text.Replace("{COLOR0}", this.colorLight).Replace("{COLOR1}", this.colorDark);
            if (i > 0)
            {
                // Each label sits below the previous one by that label's printed height plus 80;
                // the first stays at y 0. Example: heights 100 and 200 put the second at -180.
                y -= this.labelList[i-1].printedSize.y + 80;
                this.labelList[i].transform.localPosition = new Vector3(this.labelList[i].transform.localPosition.x, y, this.labelList[i].transform.localPosition.z);
            }
            
            // Total height including spacing; heights 100 and 200 give 460.
            y2 += this.labelList[i].printedSize.y + 80;
        }
        // Example: 460 exceeds 330, so bottomBound becomes 130; shorter text keeps bottomBound
        // equal to the total.
        if (y2 > 330)
            this.bottomBound = y2 - 330;
        else
            this.bottomBound = y2;
    }
    #endregion
}
