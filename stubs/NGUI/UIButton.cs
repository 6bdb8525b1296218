// Stand-in for NGUI (Tasharen Entertainment): the controls (UIButton, UIToggle, UIInput, UIProgressBar, UISlider),
// UIEventListener and UICamera.lastHit. Controls react to the messages NGUI's camera sends (OnClick, OnSelect)
// and run their EventDelegate lists, with the static current set while they run.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	/// <summary>Enabled with its collider (a disabled collider takes no touches).</summary>
	public bool isEnabled
	{
		get
		{
			if (!enabled) return false;
			Collider col = GetComponent<Collider>();
			return col == null || col.enabled;
		}
		set
		{
			Collider col = GetComponent<Collider>();
			if (col != null) col.enabled = value;
			else enabled = value;
		}
	}

	void OnClick()
	{
		if (!isEnabled) return;
		UIButton previous = current;
		current = this;
		EventDelegate.Execute(onClick);
		current = previous;
	}
}

public class UIToggle : MonoBehaviour
{
	/// <summary>The enabled toggles.</summary>
	public static List<UIToggle> list = new List<UIToggle>();
	/// <summary>The toggle whose onChange runs; a toggle changed by an onChange callback does not notify.</summary>
	public static UIToggle current;

	/// <summary>Toggles of the same non-zero group are exclusive.</summary>
	public int group;
	public bool optionCanBeNone;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	bool mValue, mStarted;

	/// <summary>Setting true turns the others of the group off; a grouped toggle only goes off by itself when optionCanBeNone.</summary>
	public bool value
	{
		get { return mValue; }
		set
		{
			if (value || group == 0 || optionCanBeNone) Set(value);
		}
	}

	void Set(bool state)
	{
		if (mValue == state) return;
		if (!mStarted) { mValue = state; return; }	// as NGUI: before Start the value is only recorded
		if (state && group != 0)
			foreach (UIToggle other in list.ToArray())
				if (other != this && other.group == group) other.Set(false);
		mValue = state;
		if (current != null) return;
		current = this;
		try { EventDelegate.Execute(onChange); }
		finally { current = null; }
	}

	// NGUI's Start applies the recorded value and notifies once
	void Start() { mStarted = true; mValue = !mValue; Set(!mValue); }

	void OnEnable() { list.Add(this); }

	void OnDisable() { list.Remove(this); }

	void OnClick()
	{
		Collider col = GetComponent<Collider>();
		if (enabled && (col == null || col.enabled)) value = !value;
	}
}

public class UIInput : MonoBehaviour
{
	public static UIInput current;

	public List<EventDelegate> onChange = new List<EventDelegate>();
	public List<EventDelegate> onSubmit = new List<EventDelegate>();

	string mValue = "";

	/// <summary>Setting a different text runs onChange.</summary>
	public string value
	{
		get { return mValue; }
		set
		{
			value = value ?? "";
			if (mValue == value) return;
			mValue = value;
			Run(onChange);
		}
	}

	/// <summary>What the Return key does: runs onSubmit.</summary>
	public void Submit() { Run(onSubmit); }

	void Run(List<EventDelegate> callbacks)
	{
		UIInput previous = current;
		current = this;
		EventDelegate.Execute(callbacks);
		current = previous;
	}
}

public class UIProgressBar : MonoBehaviour
{
	public UIWidget foregroundWidget;

	float mValue = 1f;

	public float value
	{
		get { return mValue; }
		set { mValue = Mathf.Clamp01(value); }
	}
}

public class UISlider : UIProgressBar
{
}

/// <summary>Per-object callbacks for the touch messages; Get adds the listener to the object when it has none.</summary>
public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);
	public delegate void VectorDelegate(GameObject go, Vector2 delta);

	public VoidDelegate onClick;
	public BoolDelegate onSelect;
	public VectorDelegate onDrag;

	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		return listener != null ? listener : go.AddComponent<UIEventListener>();
	}

	void OnClick() { if (onClick != null) onClick(gameObject); }

	void OnSelect(bool selected) { if (onSelect != null) onSelect(gameObject, selected); }
}

/// <summary>NGUI's touch camera: lastHit is what the latest touch ray hit (the host sets it with each touch it sends).</summary>
public class UICamera : MonoBehaviour
{
	public static RaycastHit lastHit;
}
