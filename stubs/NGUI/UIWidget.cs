// Stand-in for NGUI (Tasharen Entertainment): the rectangles and widgets (UIRect with its anchors, UIWidget, UILabel,
// UISprite, UITexture, UIAtlas). Widgets hold their state; nothing is drawn. Rectangles are centred on their transform.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// UpdateAnchors places each edge between its target's lower and upper world corners (or at the
/// target's position when it has no UIRect), at relative plus absolute, in the parent's space. It
/// then centres the rectangle between opposite edges and passes the span to OnResize, where
/// UIWidget keeps at least 2. Example: a 200-wide target centred at 0, left +10, right −10: edges
/// −90 and 90, x 0, width 180.
/// </summary>
public abstract class UIRect : MonoBehaviour
{
	public class AnchorPoint
	{
		public Transform target;
		public float relative;
		public int absolute;

		public AnchorPoint(float relative) { this.relative = relative; }

		public void Set(Transform target, float relative, int absolute)
		{
			this.target = target;
			this.relative = relative;
			this.absolute = absolute;
		}
	}

	public AnchorPoint leftAnchor = new AnchorPoint(0f);
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint(0f);
	public AnchorPoint topAnchor = new AnchorPoint(1f);

	public abstract float alpha { set; }

	/// <summary>Bottom-left, top-left, top-right, bottom-right, in world space.</summary>
	public abstract Vector3[] worldCorners { get; }

	/// <summary>Anchors the four edges to the edges of go's rectangle, moved by the given amounts, and applies them.</summary>
	public void SetAnchor(GameObject go, int left, int bottom, int right, int top)
	{
		Transform t = go != null ? go.transform : null;
		leftAnchor.Set(t, 0f, left);
		rightAnchor.Set(t, 1f, right);
		bottomAnchor.Set(t, 0f, bottom);
		topAnchor.Set(t, 1f, top);
		UpdateAnchors();
	}

	/// <summary>Moves and sizes the rectangle along each axis whose two anchors both have a target.</summary>
	public void UpdateAnchors()
	{
		bool horizontal = leftAnchor.target != null && rightAnchor.target != null;
		bool vertical = bottomAnchor.target != null && topAnchor.target != null;
		if (!horizontal && !vertical) return;
		Transform parent = transform.parent;
		Vector3 pos = transform.localPosition;
		if (horizontal)
		{
			float l = Edge(leftAnchor, parent, true), r = Edge(rightAnchor, parent, true);
			pos.x = (l + r) * 0.5f;
			OnResize(Mathf.RoundToInt(r - l), true);
		}
		if (vertical)
		{
			float b = Edge(bottomAnchor, parent, false), t = Edge(topAnchor, parent, false);
			pos.y = (b + t) * 0.5f;
			OnResize(Mathf.RoundToInt(t - b), false);
		}
		transform.localPosition = pos;
	}

	protected virtual void OnResize(int size, bool horizontal) { }

	static float Edge(AnchorPoint anchor, Transform space, bool horizontal)
	{
		UIRect rect = anchor.target.GetComponent<UIRect>();
		Vector3 lo = anchor.target.position, hi = lo;
		if (rect != null)
		{
			Vector3[] corners = rect.worldCorners;
			lo = corners[0];
			hi = corners[2];
		}
		if (space != null)
		{
			lo = space.InverseTransformPoint(lo);
			hi = space.InverseTransformPoint(hi);
		}
		float a = horizontal ? lo.x : lo.y, b = horizontal ? hi.x : hi.y;
		return a + (b - a) * anchor.relative + anchor.absolute;
	}

	protected Vector3[] Corners(float x, float y, float width, float height)
	{
		float w = width * 0.5f, h = height * 0.5f;
		return new Vector3[] {
			transform.TransformPoint(new Vector3(x - w, y - h, 0f)), transform.TransformPoint(new Vector3(x - w, y + h, 0f)),
			transform.TransformPoint(new Vector3(x + w, y + h, 0f)), transform.TransformPoint(new Vector3(x + w, y - h, 0f)) };
	}
}

public class UIWidget : UIRect
{
	public Color color = Color.white;
	public int width = 100;
	public int height = 100;

	public override float alpha
	{
		set { color.a = value; }
	}

	public override Vector3[] worldCorners { get { return Corners(0f, 0f, width, height); } }

	protected override void OnResize(int size, bool horizontal)
	{
		if (horizontal) width = Mathf.Max(2, size);
		else height = Mathf.Max(2, size);
	}
}

public class UILabel : UIWidget
{
	public string text = "";
}

public abstract class UIBasicSprite : UIWidget
{
	public enum Flip { Nothing, Vertically }

	public Flip flip = Flip.Nothing;
}

public class UISprite : UIBasicSprite
{
	public UIAtlas atlas;
	public string spriteName;
}

public class UITexture : UIBasicSprite
{
	public Texture mainTexture;
}

public class UISpriteData
{
	public string name;
}

public class UIAtlas : MonoBehaviour
{
	public List<UISpriteData> spriteList = new List<UISpriteData>();

	public UISpriteData GetSprite(string name)
	{
		return spriteList.Find(s => s.name == name);
	}
}
