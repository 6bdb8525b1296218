/*
 * Rebuilds the achievements grid on every enable. It destroys the old icons and creates one icon
 * per entry in Achievements.AllAchievements. Each icon is linked to the shared popup and scroll
 * view and sized to the panel width at a fixed height of 120. A coroutine then repositions the
 * grid at the end of the frame.
 */
using UnityEngine;
using System.Collections;

public class MenuUI_Stats_Achievements : MonoBehaviour
{
    /// <summary>Achievements Grid</summary>
	public UIGrid achievementsGrid;
    /// <summary>Achievements Popup</summary>
	public MenUI_AchievementPopup AchievementsPopup;
	/// <summary>Achievement Icon Prefab</summary>
	public GameObject AchievementPrefab;
    /// <summary>Scroll Panel</summary>
	public UIScrollView scrollView;
	
	void OnEnable()
	{
		foreach(Transform t in achievementsGrid.transform)
		{
			// Destroy takes effect after the current update, so the old icons are gone before
			// RefreshGrid runs at the end of the frame.
			Destroy(t.gameObject);
		}
		
		foreach(Achievement a in Achievements.AllAchievements.Values)
		{
			GameObject o = GameObject.Instantiate(AchievementPrefab) as GameObject;
			o.transform.parent = achievementsGrid.transform;
			o.transform.localScale = Vector3.one;
			MenuUI_AchievementIcon icon = o.GetComponent<MenuUI_AchievementIcon>();
			icon.AchievementReferenced = a;
			icon.Popup = AchievementsPopup;
			// Anchors the left and right edges to the scroll view, with the right edge inset by
			// 32, then drops the top and bottom anchors. Only the width follows the panel, and the
			// height stays at 120.
			icon.GetComponent<UIWidget>().SetAnchor(scrollView.gameObject, 0,-120,-32,0);
			icon.GetComponent<UIWidget>().bottomAnchor.target = null;
			icon.GetComponent<UIWidget>().topAnchor.target = null;
			icon.GetComponent<UIWidget>().UpdateAnchors();
			icon.GetComponent<UIWidget>().height = 120;
			icon.background.SetAnchor(scrollView.gameObject, 0, -120, -32, 0);
			icon.background.bottomAnchor.target = null;
			icon.background.topAnchor.target = null;
			icon.background.height = 120;
			icon.background.UpdateAnchors();
			
			// Dragging an icon scrolls the list instead of stopping at the icon.
			o.GetComponent<UIDragScrollView>().scrollView = scrollView;
		}
		
		StartCoroutine("RefreshGrid");
	}
	
	
	/// <summary>
	/// Refreshs the grid.
	/// </summary>
	private IEnumerator RefreshGrid()
	{
		// Waiting until the end of the frame lets the destroyed icons leave and the new ones
		// settle under the grid before it is repositioned.
		yield return new WaitForEndOfFrame();
		
		achievementsGrid.repositionNow = true;

		foreach(Transform t in achievementsGrid.transform)
		{
			t.gameObject.SetActive(true);
		}
	}
}
