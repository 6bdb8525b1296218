using UnityEngine;
using System.Collections;

// The arrival before the first planning: the arrival screen, its countdown and the camera's approach, with its own AudioSource
public class Battle_ArrivalAnimation : MonoBehaviour
{
	// Time the arrival screen introduces the players before the countdown
	public float IntroTime = 12f;
	
	void Start()
	{
		StartCoroutine( "Sequence" );
	}
	
	IEnumerator Sequence()
	{
		// A resumed game goes straight on
		if( !Battle.ResumedFlag )
		{
			// Legacy battles use the Arrival screen, all others Arrival2.
			bool legacy = Battle.Type == Battle.BattleType.Legacy;
			GameObject screen = legacy ? BattleUI.Instance.Arrival.gameObject : BattleUI.Instance.Arrival2.gameObject;
			screen.SetActive( true );
			
			if( Player.Local.Music )
				GetComponent<AudioSource>().Play();
			
			BattleUI.Instance.Camera3d.ChangeToPhase( Battle.Phase.Arrival );
			
			yield return new WaitForSeconds( IntroTime );
			
			// Online the opponent may not have arrived yet
			while( Battle.Instance.CurrentPhase == Battle.Phase.None || Battle.Instance.CurrentPhase == Battle.Phase.AwaitStart || Battle.Instance.CurrentPhase == Battle.Phase.Arrival )
				yield return new WaitForSeconds( 0.5f );
			
			if( legacy )
				BattleUI.Instance.Arrival.PrepareForBattle();
			else
				BattleUI.Instance.Arrival2.PrepareForBattle();
			
			// The screen closes itself after its countdown
			while( screen.activeInHierarchy )
				yield return new WaitForSeconds( 0.25f );
		}
		
		GetComponent<AudioSource>().Stop();
		// The arena was inactive until here, so its Start, which lays out the obstacles, runs now.
		Battle_Arena.Instance.gameObject.SetActive( true );
		
		AudioSource music = Battle.Instance.GetComponent<AudioSource>();
		// Music that is already playing is left alone; otherwise a random battle track starts.
		if( Player.Local.Music && !music.isPlaying )
		{
			music.clip = Battle.Instance.BattleMusic[ Random.Range( 0, Battle.Instance.BattleMusic.Length ) ];
			music.Play();
		}
		
		// BattleUI holds the planning screen back while the arrival runs
		if( Battle.Instance.CurrentPhase == Battle.Phase.Planning )
			BattleUI.Instance.Planning.gameObject.SetActive( true );
		
		// Battle_Camera ignores phase changes while the arrival sequence object is active, so it
		// is sent to the current phase here.
		BattleUI.Instance.Camera3d.ChangeToPhase( Battle.Instance.CurrentPhase );
		gameObject.SetActive( false );
	}
}
