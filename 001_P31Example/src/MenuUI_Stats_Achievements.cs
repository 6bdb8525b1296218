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
			Destroy(t.gameObject);
		}
		
		foreach(Achievement a in Achievements.AllAchievements.Values)
		{
			GameObject o = GameObject.Instantiate(AchievementPrefab) as GameObject;
			o.transform.parent = achievementsGrid.transform;
			o.transform.localScale = Vector3.one;
			MenuUI_AchievementIcon ucui = o.GetComponent<MenuUI_AchievementIcon>();
			ucui.AchievementReferenced = a;
			ucui.Popup = AchievementsPopup;
			ucui.GetComponent<UIWidget>().SetAnchor(scrollView.gameObject, 0,-120,-32,0);
			ucui.GetComponent<UIWidget>().bottomAnchor.target = null;
			ucui.GetComponent<UIWidget>().topAnchor.target = null;
			ucui.GetComponent<UIWidget>().UpdateAnchors();
			ucui.GetComponent<UIWidget>().height = 120;
			ucui.background.SetAnchor(scrollView.gameObject, 0, -120, -32, 0);
			ucui.background.bottomAnchor.target = null;
			ucui.background.topAnchor.target = null;
			ucui.background.height = 120;
			ucui.background.UpdateAnchors();
			
			o.GetComponent<UIDragScrollView>().scrollView = scrollView;
		}
		
		StartCoroutine("RefreshGrid");
	}
	
	
	/// <summary>
	/// Refreshs the grid.
	/// </summary>
	private IEnumerator RefreshGrid()
	{
		yield return new WaitForEndOfFrame();
		
		achievementsGrid.repositionNow = true;

		foreach(Transform t in achievementsGrid.transform)
		{
			t.gameObject.SetActive(true);
		}
	}
}
