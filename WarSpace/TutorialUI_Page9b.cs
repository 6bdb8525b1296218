using UnityEngine;
using System.Collections;

public class TutorialUI_Page9b : MonoBehaviour 
{
	public UILabel flashLabel;
	public GameObject handIcon;
	
	public Camera camera3d;
	public Camera camera2d;

	void OnEnable() 
	{
		// flash the text label
		StartCoroutine("Flash");

		// keep the arrow off for a bit
		handIcon.SetActive(false);
		
		// make sure the defence third's properly shown now as well
		var defThirds =  Tutorial.Instance.LocalShip.DefenseThirds;
		foreach (Battle_DefenceThird t in defThirds)
		{
			t.gameObject.SetActive(true);
		}
	}

	void OnDisable()
	{
		StopCoroutine("Flash");
	}

	private IEnumerator Flash() 
	{
		yield return new WaitForSeconds(1.5f);
		
		// bring the arrow on now
		handIcon.SetActive(true);
		
		// work out where this ship is and place the hand icon
		Vector3 viewportSpace = camera3d.WorldToViewportPoint(Tutorial.Instance.LocalShip.transform.position);
				
		// convert it to the 2d camera's frustrum
		Vector3 screenSpace = camera2d.ViewportToWorldPoint(viewportSpace);
		// Depth is zeroed so the hand stays on the 2D UI plane.
		screenSpace.z = 0.0f;
		
		// nudge it a bit
		handIcon.transform.position = screenSpace;				
		// Set after position, so the 125 offset is in the parent's local units.
		handIcon.transform.localPosition = new Vector3(handIcon.transform.localPosition.x + 125.0f, handIcon.transform.localPosition.y, 0.0f);
				
		// make it wobble a bit, to draw the player's attention
		iTween.MoveFrom(handIcon, iTween.Hash("position", handIcon.transform.localPosition + new Vector3(25.0f, 0.0f, 0.0f), "easetype", iTween.EaseType.easeInOutSine, "looptype", iTween.LoopType.pingPong, "islocal", true));
		
		yield return new WaitForSeconds(8.0f); // have this out for a while before flashing, or it'll look annoying 

		// Shown 2 s, hidden 0.5 s, until the object goes inactive or OnDisable stops the
		// coroutine.
		while (gameObject.activeInHierarchy) 
		{			
			flashLabel.gameObject.SetActive(true);
			yield return new WaitForSeconds(2);
			flashLabel.gameObject.SetActive(false);
			yield return new WaitForSeconds(0.5f);
		}
	}
}
