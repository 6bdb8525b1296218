/*
 * A guide popup hidden by its close button; OnClosed fires on every disable, however it is caused.
 */
using System;
using UnityEngine;

public class MenuUI_GuidePopup : MonoBehaviour
{
	public int GuidePageId;
	public UIButton closeButton;

	public event Action OnClosed;

	void Start()
	{
		EventDelegate.Add(closeButton.onClick, OnCloseClick);
	}

	void OnCloseClick()
	{
		gameObject.SetActive(false);
	}

	void OnDisable()
	{
		if (OnClosed != null)
			OnClosed();
	}
}
