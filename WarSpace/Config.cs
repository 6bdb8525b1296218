using UnityEngine;
using System;
using Prime31;

public class Config : MonoBehaviour
{
	public static Config Instance;
	
	// Ship weight (tonnes) from which each ability can be used and bought, in the order they unlock (Player.UsefulBooleans)
	public static int DeepScanWeight		= 20;
	public static int AirstrikeWeight		= 25;
	public static int DefenseRestoreWeight	= 30;
	public static int MicroJumpWeight		= 35;
	public static int DisruptorWeight		= 40;
	public static int RepairBotsWeight		= 45;
	
	public Texture2D FacebookProfilePicture;
	
	public event Action OnFacebookProfilePictureChanged;
	
	void Awake()
	{
		// The newest instance replaces Instance and survives scene loads.
		Instance = this;
		DontDestroyOnLoad( gameObject );
	}
	
	// Eonars for the next point of Shield, Armour or Point Defense at the given level
	public static float DefenceUpgradeCost( int level )
	{
		// Costs half an Eonar per level: level 4 costs 2 and level 5 costs 2.5.
		return level * 0.5f;
	}
	
	public void OnFacebookGetMe( string error, FacebookMeResult result )
	{
		// Errors and empty results are ignored, and the picture is left as it was.
		if( error != null || result == null )
			return;
		
		Facebook.instance.fetchProfileImageForUserId( result.id, OnFacebookProfileImage );
	}
	
	void OnFacebookProfileImage( Texture2D texture )
	{
		if( texture == null )
			return;
		
		FacebookProfilePicture = texture;
		if( OnFacebookProfilePictureChanged != null )
			OnFacebookProfilePictureChanged();
	}
}
