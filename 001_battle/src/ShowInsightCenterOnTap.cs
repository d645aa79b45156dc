/*
 * On click, opens InsightCenter's Funzay view with no path.
 */
using UnityEngine;

public class ShowInsightCenterOnTap : MonoBehaviour {
    void OnClick() {
        InsightCenter.Funzay.ShowFunzay();
    }
}
