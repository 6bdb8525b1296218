/*
 * Shows the player's name and two toggles. The guides choice is stored with SaveState, and the
 * challenges choice is sent with SyncParameter as "1" or "0".
 */
using UnityEngine;

public class MenuUI_Settings : MonoBehaviour
{
	public UILabel profileName;
	public UIToggle guidesToggle;
	public UIToggle challengesToggle;

	void Start()
	{
		EventDelegate.Add(guidesToggle.onChange, OnGuidesChange);
		EventDelegate.Add(challengesToggle.onChange, OnChallengesChange);
	}

	void OnEnable()
	{
		profileName.text = Player.Local.Username;
		guidesToggle.value = Player.Local.GuidesEnabled;
		challengesToggle.value = Player.Local.AcceptsChallenges;
	}

	void OnGuidesChange()
	{
		// Setting the toggles in OnEnable can raise onChange; matching values return here without
		// saving.
		if (Player.Local.GuidesEnabled == guidesToggle.value)
			return;
		Player.Local.GuidesEnabled = guidesToggle.value;
		Utilities.SaveState(Player.Local, "local");
	}

	void OnChallengesChange()
	{
		if (Player.Local.AcceptsChallenges == challengesToggle.value)
			return;
		Player.Local.AcceptsChallenges = challengesToggle.value;
		Utilities.SyncParameter(Player.Local, "AcceptsChallenges", challengesToggle.value ? "1" : "0");
	}
}
