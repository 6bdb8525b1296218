using UnityEngine;

/// <summary>
/// One achievement on the achievements page; a click shows it in the achievement popup.
/// </summary>
public class MenuUI_AchievementIcon : MonoBehaviour
{
	public Achievement AchievementReferenced;
	public MenUI_AchievementPopup Popup;
	public UIWidget background;
	public UILabel title;

	void Start()
	{
		title.text = AchievementReferenced.Title;
		// The tint is set once in Start. Unachieved entries are 40% grey and do not brighten until
		// the icon is rebuilt.
		background.color = AchievementReferenced.Achieved.HasValue ? Color.white : new Color(0.4f, 0.4f, 0.4f, 1f);
	}

	void OnClick()
	{
		// Marked as not new, so the popup heading reads "Achievement".
		Popup.IsNewAchievement = false;
		Popup.AchievementReferenced = AchievementReferenced;
		Popup.gameObject.SetActive(true);
	}
}
