/*
 * Shows a connection-lost popup in response to Interop's connection-issue events. Start subscribes
 * and then hides the object, so the popup appears only when an issue begins. OnEnable resets it to
 * the lost message and locks the log-out button for 5 seconds. When the issue ends, a visible
 * popup switches to the reestablished message and closes after 2 seconds, while one that is not
 * showing is taken out of MenuUI_Popup.PopupQueue. While the connection is down, a looping tween
 * moves the male sprite, and afterwards it returns to its rest position.
 */
using UnityEngine;
using System.Collections;

public class MenuUI_ConnectionLostPopup : MonoBehaviour {

    public UILabel connectionReestablished;
    public UILabel connectionLost;
    public UIButton facebookButton;
    public UIButton logOutButton;

    public UISprite male;
    public Vector3 initialMalePosition;
    public Vector3 offsetMalePosition;

    public MenuUI_Popup thisPopup;

	// Use this for initialization
	void Start ()
	{
		// Subscribed before the object is deactivated, so events still arrive while it is hidden;
		// OnDestroy removes both handlers.
		Interop.Instance.OnConnectionIssueBegin += OnConnectionIssueBegin;
		Interop.Instance.OnConnectionIssueEnd += OnConnectionIssueEnd;

		this.GetComponent<MenuUI_Popup>().ScreenPanel.alpha = 1;

        gameObject.SetActive(false);
        iTween.Stop(gameObject);
        initialMalePosition = male.transform.localPosition;
        // The loop swings the sprite between its rest position and a point 30 units right and 10
        // units down from it.
        offsetMalePosition = initialMalePosition + new Vector3(30, -10, 0);

        UIEventListener.Get(facebookButton.gameObject).onClick += OnFacebookClick;
        UIEventListener.Get(logOutButton.gameObject).onClick += OnLogOutClick;
	}

    void OnDisable()
    {
        // Stops the timer so a reopened popup starts a fresh 5-second lock from OnEnable.
        StopCoroutine("LogOutTimer");
    }

    void OnLogOutClick(GameObject obj)
    {
        Utilities.Logout();
    }

    void OnFacebookClick(GameObject obj)
    {
        var requestTime = Time.timeSinceLevelLoad;
        Application.OpenURL("fb://profile/000000000000000");
        // fallback if profile page open fails
        if (Time.timeSinceLevelLoad - requestTime < 1)
        {
            Application.OpenURL("https://www.facebook.com/pages/Example-Studio/000000000000000");
        }
    }

    void OnDestroy()
    {
        Interop.Instance.OnConnectionIssueBegin -= OnConnectionIssueBegin;
        Interop.Instance.OnConnectionIssueEnd -= OnConnectionIssueEnd;
    }

    void OnConnectionIssueBegin()
    {
        gameObject.SetActive(true);

        // Moved back to rest before the new tween, so every loop starts from the same point.
        male.transform.localPosition = initialMalePosition;
        iTween.Stop(male.gameObject);
        iTween.MoveTo(male.gameObject, iTween.Hash("islocal", true, "position", offsetMalePosition, "looptype", iTween.LoopType.loop, "easetype", iTween.EaseType.easeOutCirc));
    }
    void OnConnectionIssueEnd()
    {
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine("CountdownToClose");
            iTween.Stop(male.gameObject);
            iTween.MoveTo(male.gameObject, iTween.Hash("islocal", true, "position", initialMalePosition, "looptype", iTween.LoopType.none, "easetype", iTween.EaseType.linear));
        }
        else
        {
            MenuUI_Popup.PopupQueue.Remove(thisPopup);
        }
    }

    IEnumerator CountdownToClose()
    {
        facebookButton.gameObject.SetActive(false);
        connectionReestablished.gameObject.SetActive(true);
        connectionLost.gameObject.SetActive(false);
        yield return new WaitForSeconds(2f);
        GetComponent<MenuUI_Popup>().Close();
    }
    void OnEnable()
    {
        connectionReestablished.gameObject.SetActive(false);
        connectionLost.gameObject.SetActive(true);
        facebookButton.gameObject.SetActive(true);
        logOutButton.isEnabled = false;
        StartCoroutine("LogOutTimer");
    }

    IEnumerator LogOutTimer()
    {
        yield return new WaitForSeconds(5f);
        logOutButton.isEnabled = true;
    }
}
