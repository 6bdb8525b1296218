using UnityEngine;

public class TutorialUI_PageEnd : MonoBehaviour 
{
	//in OnEnable we go back to the menus
	void OnEnable() 
	{
		// Scenes load by name here, so "menus" must be in the build settings.
		Application.LoadLevel("menus");
	}
}
