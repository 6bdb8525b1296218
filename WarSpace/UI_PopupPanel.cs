using UnityEngine;

public class UI_PopupPanel : MonoBehaviour {

	public GameObject Background;
	
	// Update is called once per frame
	void Update () 
	{
		// The background follows the collider's enabled state every frame; with no BoxCollider it
		// is left as it is.
		BoxCollider col = GetComponent<BoxCollider>();
		if (col != null)
		{
			Background.SetActive(col.enabled);
		}
	}
}
