using System;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// One short-lived lightning bolt: a jagged line of points between two ends. It follows the
/// anchors it was given while they exist and destroys itself after lifetime seconds.
/// </summary>
public class LightningRenderer : MonoBehaviour
{
	public int segments = 8;
	public float amplitude = 0.4f;
	public float lifetime = 0.3f;

	[NonSerialized]
	public Transform from;
	[NonSerialized]
	public Transform to;
	[NonSerialized]
	public Vector3[] points;

	public void BuildShaft(Vector3 start, Vector3 end)
	{
		points = new Vector3[segments + 1];
		for (int i = 0; i <= segments; i++)
		{
			var point = Vector3.Lerp(start, end, (float)i / segments);
			// The ends stay on the anchors; only the inner points are displaced.
			if (0 < i && i < segments)
			{
				point += new Vector3(Random.Range(-amplitude, amplitude), Random.Range(-amplitude, amplitude), Random.Range(-amplitude, amplitude));
			}
			points[i] = point;
		}
	}

	void Start()
	{
		Destroy(gameObject, lifetime);
	}

	void LateUpdate()
	{
		if (null == points || (null == from && null == to))
			return;

		BuildShaft(null != from ? from.position : points[0], null != to ? to.position : points[points.Length - 1]);
		transform.position = points[0];
	}
}
