using UnityEngine;

/// <summary>
/// Shows one achievement: a newly earned one (IsNewAchievement) or one picked on the achievements page.
/// </summary>
public class MenUI_AchievementPopup : MonoBehaviour
{
	public bool IsNewAchievement;
	public Achievement AchievementReferenced;

	public UILabel heading;
	public UILabel title;
	public UILabel achieved;

	/// <summary>
	/// Both fields are read on every enable, so callers set them before SetActive(true). The date
	/// uses current-culture month names.
	/// </summary>
	void OnEnable()
	{
		heading.text = IsNewAchievement ? "New Achievement!" : "Achievement";
		title.text = AchievementReferenced.Title;
		achieved.text = AchievementReferenced.Achieved.HasValue ? "Achieved " + AchievementReferenced.Achieved.Value.ToString("d MMMM yyyy") : "Not yet achieved";
	}
}
