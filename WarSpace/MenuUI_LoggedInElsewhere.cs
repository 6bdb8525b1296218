using UnityEngine;

/// <summary>
/// Opens when the account logs in on another device; closing it logs out.
/// </summary>
public class MenuUI_LoggedInElsewhere : MonoBehaviour
{
	void Start()
	{
		GetComponent<MenuUI_Popup>().OnPopupClosed += OnPopupClosed;
		GetComponent<MenuUI_Popup>().ScreenPanel.alpha = 1.0f;

		// Starts hidden. Deactivating does not end this method, so the subscription below still
		// happens and HandleLoggedInElsewhere can show the popup later.
		gameObject.SetActive(false);

		Interop.Instance.OnLoggedInElsewhere += HandleLoggedInElsewhere;
	}

	void OnDestroy()
	{
		if (Interop.Instance != null)
			Interop.Instance.OnLoggedInElsewhere -= HandleLoggedInElsewhere;
	}

	void HandleLoggedInElsewhere()
	{
		gameObject.SetActive(true);
	}

	void OnPopupClosed()
	{
		Utilities.Logout();
	}
}
