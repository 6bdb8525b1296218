using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits beside every popup. One popup is open at a time (Current); a popup activated while another
/// is open waits, inactive, in PopupQueue and opens when the open one closes.
/// </summary>
public class MenuUI_Popup : MonoBehaviour
{
	public enum CloseReason { Ok, Cancel }

	public static MenuUI_Popup Current;
	public static List<MenuUI_Popup> PopupQueue = new List<MenuUI_Popup>();

	public CloseReason Result;
	public UIButton OkButton;
	public UIButton CancelButton;
	public UIRect ScreenPanel;

	public event Action OnPopupClosing;
	public event Action OnPopupClosed;

	void Start()
	{
		if (OkButton != null)
			EventDelegate.Add(OkButton.onClick, OnOkClick);
		if (CancelButton != null)
			EventDelegate.Add(CancelButton.onClick, OnCancelClick);
	}

	void OnEnable()
	{
		// at once, before the screen's components beside run (they come after this one): a popup that waits its turn runs
		// nothing of its screen; one that hides itself in Start gives the screen back in OnDisable
		Open();
	}

	void OnDisable()
	{
		if (Current == this)
		{
			Current = null;
			ShowNext();
		}
	}

	void OnDestroy()
	{
		PopupQueue.Remove(this);
		if (Current == this)
			Current = null;
	}

	void Open()
	{
		if (!gameObject.activeInHierarchy)
			return;

		// Another popup blocks this one only while its object is still active. A Current that was
		// hidden without Close does not block, and this popup takes over.
		if (Current != null && Current != this && Current.gameObject.activeInHierarchy)
		{
			if (!PopupQueue.Contains(this))
				PopupQueue.Add(this);
			// This popup is not Current, so the OnDisable this triggers changes nothing.
			gameObject.SetActive(false);
			return;
		}

		Current = this;
		// Any close other than the Ok button reports Cancel.
		Result = CloseReason.Cancel;
	}

	void OnOkClick()
	{
		Result = CloseReason.Ok;
		Close();
	}

	void OnCancelClick()
	{
		Result = CloseReason.Cancel;
		Close();
	}

	public void Close()
	{
		// A second Close on a hidden popup raises no events and does not advance the queue.
		if (!gameObject.activeSelf)
			return;

		if (OnPopupClosing != null)
			OnPopupClosing();

		// Current is cleared before hiding, so OnDisable skips its own ShowNext and the queue
		// advances once, after OnPopupClosed.
		if (Current == this)
			Current = null;
		gameObject.SetActive(false);

		if (OnPopupClosed != null)
			OnPopupClosed();

		ShowNext();
	}

	static void ShowNext()
	{
		// The loop stops as soon as one popup opens, because its OnEnable sets Current. Destroyed
		// entries and entries that cannot become active are dropped, and the next one is tried.
		while (Current == null && PopupQueue.Count > 0)
		{
			MenuUI_Popup next = PopupQueue[0];
			PopupQueue.RemoveAt(0);
			if (next != null)
				next.gameObject.SetActive(true);
		}
	}
}
