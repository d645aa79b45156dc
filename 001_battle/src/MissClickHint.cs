using UnityEngine;

/// <summary>
/// Sits on the tooltip's blocking widget while a click proxy waits for its tap. A tap that misses
/// the proxy lands on the block; the hint then darkens the screen around the proxy, through the
/// tooltip's overlay hole, so the player sees where to tap. TargetProxy also calls Hint when the
/// step starts without an overlay.
/// </summary>
public class MissClickHint : MonoBehaviour
{
	public GameObject proxy;

	void OnClick()
	{
		Hint();
	}

	/// <summary>
	/// The hole is worked out as Tooltip.SetOverlay does it: the proxy widget's top-left and
	/// bottom-right corners in viewport units give the centre and size.
	/// </summary>
	public void Hint()
	{
		UIWidget widget = proxy.GetComponent<UIWidget>();
		Camera cam = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("NGUI"));
		Vector3 corner1 = cam.WorldToViewportPoint(widget.worldCorners[1]);
		Vector3 corner2 = cam.WorldToViewportPoint(widget.worldCorners[3]);
		Vector2 position = new Vector2((corner2.x + corner1.x) / 2, (corner1.y + corner2.y) / 2);
		Vector2 size = new Vector2(corner2.x - corner1.x, corner1.y - corner2.y);

		UITexture overlayTexture = TooltipSystem.thisStatic.tooltip.overlayTexture;
		TooltipOverlayHole hole = overlayTexture.GetComponent<TooltipOverlayHole>();
		hole.Set(position, size);
		hole.FadeIn();
		overlayTexture.gameObject.SetActive(true);
	}
}
