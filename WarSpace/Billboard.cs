using UnityEngine;

public class Billboard : MonoBehaviour 
{
	Camera Camera;

	// Use this for initialization
	void Start () 
	{
		Camera = NGUITools.FindCameraForLayer( LayerMask.NameToLayer( "Default" ) );
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Faces the camera each frame, using -Vector3.forward as the up hint.
		this.transform.LookAt(
			Camera.transform,
			-Vector3.forward );
	}
}
