/*
 * Shows how much of one defence type a ship has left on one side, as a coloured sprite and a
 * label, and can blink the sprite.
 */
using UnityEngine;
using System.Collections;

// One side of a ship's defences: index 0 of Battle_Ship.DefenseThirds is the front, 1 the rear
public class Battle_DefenceThird : MonoBehaviour
{
	public Battle_Ship.Defence defense;
	
	public UISprite sprite;
	public UILabel label;
	public string[] SpriteNames = { "defence_shield", "defence_armour", "defence_pointdefense" };
	
	private static readonly string[] DefenceNames = { "Shields", "Armour", "Point Defense" };
	
	public void Refresh()
	{
		Battle_Ship ship = transform.parent.GetComponent<Battle_Ship>();
		int index = ship.DefenseThirds.IndexOf( this );
		
		// A defence the ship does not have (0 / 0) shows as empty
		float percent = ship.DefensePercent( defense, index );
		percent = percent > 0 ? Mathf.Clamp01( percent ) : 0;
		
		sprite.spriteName = SpriteNames[ (int)defense ];
		// The colour runs from red at 0% to green at 100%, and alpha from 0.35 to 1, so 50% gives
		// (0.5, 0.5, 0.25, 0.675).
		sprite.color = new Color( 1f - percent, percent, 0.25f, 0.35f + 0.65f * percent );
		label.text = ( index == 0 ? "Front " : "Rear " ) + DefenceNames[ (int)defense ] + " " + percent.ToString( "0%" );
	}
	
	public void Flash()
	{
		// A coroutine cannot start on an inactive object.
		if( gameObject.activeInHierarchy )
			StartCoroutine( "FlashSequence" );
	}
	
	IEnumerator FlashSequence()
	{
		// Six toggles a quarter second apart give 1.5 s of blinking, and the sprite ends visible.
		for( int i = 0; i < 6; i++ )
		{
			sprite.enabled = !sprite.enabled;
			yield return new WaitForSeconds( 0.25f );
		}
		sprite.enabled = true;
	}
}
