/*
 * Popup that enables its OK button only when the typed text equals expectedPassword. On OK it
 * sends the new value to the back end. On success it stores the password locally and saves state.
 * Either way it shows the generic prompt with the outcome.
 */
using UnityEngine;

public class MenuUI_Password : MonoBehaviour
{	
	public UIInput newPassword;
		
	public string expectedPassword;
	
	
	private void Start()
	{
		EventDelegate.Add(newPassword.onChange, OnInputChange);
		EventDelegate.Add (gameObject.GetComponent<MenuUI_Popup>().OkButton.onClick,  OnOkClick);
	}
	
	private void OnEnable()
	{
		// Each time the popup opens it clears the input and disables OK, so it starts in the
		// not-matching state.
		newPassword.value = string.Empty;
		gameObject.GetComponent<MenuUI_Popup>().OkButton.isEnabled = false;
		gameObject.GetComponent<MenuUI_Popup>().OkButton.GetComponentInChildren<UILabel>().text = "Passwords do\nnot match";
	}
	
	private void OnInputChange()
	{
		// The comparison is exact and case-sensitive.
		gameObject.GetComponent<MenuUI_Popup>().OkButton.isEnabled = newPassword.value == expectedPassword;
		if(!gameObject.GetComponent<MenuUI_Popup>().OkButton.isEnabled)
			gameObject.GetComponent<MenuUI_Popup>().OkButton.GetComponentInChildren<UILabel>().text = "Passwords do\nnot match";
		else
			gameObject.GetComponent<MenuUI_Popup>().OkButton.GetComponentInChildren<UILabel>().text = "Ok";
	}
	
	private void OnOkClick()
	{
		Request request = Utilities.SyncParameterReliable(Player.Local, "Password", newPassword.value);
		request.OnComplete += OnPasswordChangeComplete;
	}
	
	private void OnPasswordChangeComplete()
	{
		if (Request.current.successful)
		{
			MenuUI.Instance.GenericPrompt.Title.text = "Password Change";
			MenuUI.Instance.GenericPrompt.Detail.text ="Password succesfully changed.";
			// The local copy and saved state change only after the server confirms, so a failed
			// request leaves the stored password as it was.
			Player.Local.Password = newPassword.value;
			Utilities.SaveState(Player.Local, "local");
		}
		else
		{
			MenuUI.Instance.GenericPrompt.Title.text = "Password Change ";
			MenuUI.Instance.GenericPrompt.Detail.text = "Unable to change your password.";
		}
		
		MenuUI.Instance.GenericPrompt.gameObject.SetActive(true);
		
		Request.current.OnComplete -= OnPasswordChangeComplete;
	}
}
