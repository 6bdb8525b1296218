using UnityEngine;

public class MenuUI_Stats : MonoBehaviour
{
	/// <summary>
	/// Leagues Menu
	/// </summary>
	public UIToggle leagueToggle;
    /// <summary>
	/// Achievements Menu
	/// </summary>
	public UIToggle achievementsToggle;
    /// <summary>
	/// Match History Menu
	/// </summary>
	public UIToggle historyToggle;
    /// <summary>
	/// Star League Menu
	/// </summary>
	public UIToggle starLeagueToggle;
	
	

    /// <summary>
	/// Leagues Page
	/// </summary>
	public MenuUI_Stats_Leagues leaguePage;
    /// <summary>
	/// Achievements Page
	/// </summary>
	public MenuUI_Stats_Achievements achievementsPage;
	/// <summary>
	/// Match History Page
	/// </summary>
	public MenuUI_Stats_History historyPage;
	/// <summary>
	/// Star League Page
	/// </summary>
	public MenuUI_Starleague starLeaguePage;
	
	/// <summary>
	/// Each toggle's change event shows its page while the toggle is on and hides it when off. The
	/// toggles are wired to their pages in order.
	/// </summary>
	void Start()
	{
		
		EventDelegate.Add(leagueToggle.onChange, OnLeagueToggle);
		EventDelegate.Add(achievementsToggle.onChange, OnAchievementsToggle);
		EventDelegate.Add(historyToggle.onChange, OnHistoryToggle);
		EventDelegate.Add(starLeagueToggle.onChange, OnStarLeagueToggle);
		
		// The star league page is switched on at start whatever its toggle's state, and stays on
		// until that toggle next changes.
		starLeaguePage.gameObject.SetActive(true);
		
	}
	
	/// <summary>
	/// Each handler copies the toggle's current value, so one handler covers both switching on and
	/// switching off.
	/// </summary>
	void OnLeagueToggle()
	{
		leaguePage.gameObject.SetActive(leagueToggle.value);
	}
	
	void OnAchievementsToggle()
	{
		achievementsPage.gameObject.SetActive(achievementsToggle.value);
	}
	
	void OnHistoryToggle()
	{
		historyPage.gameObject.SetActive(historyToggle.value);
	}
	
	
	void OnStarLeagueToggle()
	{
		starLeaguePage.gameObject.SetActive(starLeagueToggle.value);
	}
	
}
