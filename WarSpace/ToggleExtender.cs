using UnityEngine;

/// <summary>
/// Sits beside a UIToggle: an icon and an info label that are lit while the toggle is on.
/// </summary>
public class ToggleExtender : MonoBehaviour
{
	public UISprite icon;
	public UILabel info;
	public UIToggle toggle;

	public Color onColor = Color.white;
	public Color offColor = new Color(0.5f, 0.5f, 0.5f, 1f);

	void Start()
	{
		EventDelegate.Add(toggle.onChange, OnChange);
		// Run once at start so the colours match the toggle's first value before any change.
		OnChange();
	}

	public void OnChange()
	{
		icon.color = toggle.value ? onColor : offColor;
		info.color = toggle.value ? onColor : offColor;
	}
}
