/*
 * The buttons open matchmaking for Legacy or Star League, or open the withdraw popup. RefreshState
 * redraws the start page when the page opens, when the sidebar's ship states update and when the
 * selected ship changes. Opening or closing the page shows or hides the 3D ship view with it.
 */
using UnityEngine;

public class MenuUI_Play : MonoBehaviour
{
	public GameObject gameStartPage;
	public MenuUI_MatchmakingWait MatchmakingWait;
	public MenuUI_Play3d Play3d;
	public UIButton legacyButton;
	public UIButton starLeagueButton;
	public UIButton withdrawButton;
	public MenuUI_Popup withdrawPopup;
	public UILabel shipState;

	// Awake, not Start: the page opens inside the sidebar's Start, which asks the ship states at once
	void Awake()
	{
		EventDelegate.Add(legacyButton.onClick, OnLegacyClick);
		EventDelegate.Add(starLeagueButton.onClick, OnStarLeagueClick);
		EventDelegate.Add(withdrawButton.onClick, OnWithdrawClick);
		MenuUI.Instance.Sidebar.ShipStatesUpdated += RefreshState;
		MenuUI.Instance.OnShipChange += RefreshState;
	}

	void OnDestroy()
	{
		if (MenuUI.Instance != null)
		{
			MenuUI.Instance.Sidebar.ShipStatesUpdated -= RefreshState;
			MenuUI.Instance.OnShipChange -= RefreshState;
		}
	}

	void OnEnable()
	{
		Play3d.gameObject.SetActive(true);
		RefreshState();
	}

	void OnDisable()
	{
		// Skips a Play3d that is already destroyed when the page is disabled.
		if (Play3d != null)
			Play3d.gameObject.SetActive(false);
	}

	void OnLegacyClick()
	{
		StartMatchmaking(false);
	}

	void OnStarLeagueClick()
	{
		StartMatchmaking(true);
	}

	void StartMatchmaking(bool starLeague)
	{
		MatchmakingWait.starLeague = starLeague;
		MatchmakingWait.gameObject.SetActive(true);
	}

	void OnWithdrawClick()
	{
		withdrawPopup.gameObject.SetActive(true);
	}

	/// <summary>
	/// Shows the start page (unless matchmaking is running) with the state of the selected ship.
	/// </summary>
	public void RefreshState()
	{
		// A negative index means no ship is selected.
		Ship ship = Player.Local.SelectedShipIndex < 0 ? null : Player.Local.Ships[Player.Local.SelectedShipIndex];

		// The start page stays hidden while the matchmaking wait is open.
		gameStartPage.SetActive(!MatchmakingWait.gameObject.activeSelf);
		legacyButton.isEnabled = ship != null;
		starLeagueButton.isEnabled = ship != null;
		withdrawButton.gameObject.SetActive(ship != null && ship.IsInBattle);

		// The checks run in order, so a ship X in battle and waiting on the local player reads "X
		// is in battle: your turn!".
		if (ship == null)
			shipState.text = "No ship selected";
		else if (!ship.IsInBattle)
			shipState.text = ship.Name + " is ready for battle";
		else if (ship.WaitingForLocalPlayer)
			shipState.text = ship.Name + " is in battle: your turn!";
		else
			shipState.text = ship.Name + " is in battle: awaiting your opponent";
	}
}
