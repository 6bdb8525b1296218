// Stand-in for NGUI (Tasharen Entertainment): panels and lists (UIPanel with its clip region, UIScrollView,
// UIDragScrollView, UIGrid, UIViewport). Positions are in the panel's local units; nothing is drawn or clipped.
using UnityEngine;

public class UIPanel : UIRect
{
	/// <summary>The visible area: centre x, y and size x, y, moved by clipOffset.</summary>
	public Vector4 baseClipRegion;
	public Vector2 clipOffset;

	public override float alpha
	{
		set { }
	}

	public override Vector3[] worldCorners
	{
		get { return Corners(baseClipRegion.x + clipOffset.x, baseClipRegion.y + clipOffset.y, baseClipRegion.z, baseClipRegion.w); }
	}

	/// <summary>How far content spanning min..max must move so that it covers the visible area
	/// (or lies within it, when smaller): negative y when the content is scrolled past its bottom.</summary>
	public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
	{
		float cx = baseClipRegion.x + clipOffset.x, cy = baseClipRegion.y + clipOffset.y;
		float hw = baseClipRegion.z * 0.5f, hh = baseClipRegion.w * 0.5f;
		return new Vector3(Fit(min.x, max.x, cx - hw, cx + hw), Fit(min.y, max.y, cy - hh, cy + hh), 0f);
	}

	static float Fit(float min, float max, float areaMin, float areaMax)
	{
		if (max - min > areaMax - areaMin) return -Fit(areaMin, areaMax, min, max);
		if (min < areaMin) return areaMin - min;
		if (max > areaMax) return areaMax - max;
		return 0f;
	}
}

public class UIScrollView : MonoBehaviour
{
	public delegate void OnDragNotification();

	public OnDragNotification onDragFinished;

	Vector3 startPosition;
	Vector2 startClipOffset;

	void Awake()
	{
		startPosition = transform.localPosition;
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null) startClipOffset = panel.clipOffset;
	}

	/// <summary>The rectangle of the active widgets below the scroll view, in its local space.</summary>
	public Bounds bounds
	{
		get
		{
			Bounds b = new Bounds(Vector3.zero, Vector3.zero);
			bool any = false;
			foreach (UIWidget w in GetComponentsInChildren<UIWidget>())
				foreach (Vector3 corner in w.worldCorners)
				{
					Vector3 p = transform.InverseTransformPoint(corner);
					if (any) b.Encapsulate(p);
					else b = new Bounds(p, Vector3.zero);
					any = true;
				}
			return b;
		}
	}

	/// <summary>Back to where the scroll view started (the top of its content).</summary>
	public void ResetPosition()
	{
		transform.localPosition = startPosition;
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null) panel.clipOffset = startClipOffset;
	}
}

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;
}

/// <summary>Lays its active children out in cells, in child order, at Start and when repositionNow is set.</summary>
public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal }

	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool repositionNow;

	void Start() { Reposition(); }

	void Update()
	{
		if (!repositionNow) return;
		repositionNow = false;
		Reposition();
	}

	public void Reposition()
	{
		int i = 0;
		for (int c = 0; c < transform.childCount; c++)
		{
			Transform child = transform.GetChild(c);
			if (!child.gameObject.activeSelf) continue;
			int along = maxPerLine > 0 ? i % maxPerLine : i, across = maxPerLine > 0 ? i / maxPerLine : 0;
			int col = arrangement == Arrangement.Horizontal ? along : across, row = arrangement == Arrangement.Horizontal ? across : along;
			child.localPosition = new Vector3(col * cellWidth, -row * cellHeight, child.localPosition.z);
			i++;
		}
	}
}

/// <summary>The corners of the screen area a camera draws into (held, not applied).</summary>
public class UIViewport : MonoBehaviour
{
	public Transform topLeft;
	public Transform bottomRight;
}
