using UnityEngine;
using System;

public class Battle_Camera : MonoBehaviour
{
	// While active the camera keeps following the ships after its move has ended (combat)
	public bool Active = false;
	
	public Battle_Ship LocalShip;
	public Battle_Ship HostileShip;
	
	public float MoveTime = 2f;
	public float PlanningHeight = 1800f;
	public float CombatDistance = 700f;
	public float CombatHeight = 250f;
	public float ArrivalDistance = 350f;
	
	public event Action CameraMovementComplete;
	
	private Battle.Phase view = Battle.Phase.None;
	private bool moving = false;
	private float moveAge;
	private Vector3 fromPosition;
	private Vector3 fromLookAt;
	private Vector3 lookAt;
	
	void Awake()
	{
		// A look target straight ahead, so the first move starts from the way the camera already
		// faces.
		lookAt = transform.position + transform.forward * 1000f;
	}
	
	void Start()
	{
		if( LocalShip == null && Tutorial.Instance != null )
		{
			LocalShip = Tutorial.Instance.LocalShip;
			HostileShip = Tutorial.Instance.HostileShip;
		}
		
		if( Battle.Instance != null )
			Battle.Instance.PhaseChanged += OnPhaseChanged;
	}
	
	void OnDestroy()
	{
		if( Battle.Instance != null )
			Battle.Instance.PhaseChanged -= OnPhaseChanged;
	}
	
	private void OnPhaseChanged( int pass )
	{
		// The arrival sequence leads the camera until it ends
		if( pass == 2 && !BattleUI.Instance.ArrivalAnimationSequence.gameObject.activeInHierarchy )
			ChangeToPhase( Battle.Instance.CurrentPhase );
	}
	
	public void ChangeToPhase( Battle.Phase phase )
	{
		Active = phase == Battle.Phase.Combat;
		
		bool ownView = phase == Battle.Phase.Planning || phase == Battle.Phase.Combat || phase == Battle.Phase.Arrival;
		
		// Phases without a view of their own hold the camera; a running move ends as it is and reports then
		if( !ownView && moving )
			return;
		
		// A phase without a view still starts a move. GetView then keeps the start values, so the
		// camera holds still and CameraMovementComplete fires after MoveTime.
		view = ownView ? phase : Battle.Phase.None;
		fromPosition = transform.position;
		fromLookAt = lookAt;
		moveAge = 0;
		moving = true;
	}
	
	private void GetView( out Vector3 position, out Vector3 target )
	{
		position = fromPosition;
		target = fromLookAt;
		
		if( view == Battle.Phase.None || LocalShip == null || HostileShip == null )
			return;
		
		Vector3 local = LocalShip.transform.position;
		Vector3 middle = ( local + HostileShip.transform.position ) * 0.5f;
		Vector3 across = HostileShip.transform.position - local;
		across.y = 0;
		// Ships within 1 unit of each other horizontally give no usable direction, so forward is
		// used instead.
		Vector3 direction = across.magnitude > 1 ? across.normalized : Vector3.forward;
		
		if( view == Battle.Phase.Planning )
		{
			// From high above both ships, a little behind ours
			position = middle + Vector3.up * ( PlanningHeight + across.magnitude * 0.5f ) - direction * ( PlanningHeight * 0.25f );
			target = middle;
		}
		else if( view == Battle.Phase.Combat )
		{
			// Over our ship's shoulder, towards the fight
			position = local - direction * CombatDistance + Vector3.up * CombatHeight;
			target = middle;
		}
		else
		{
			// In front of our ship as it arrives
			position = local + LocalShip.transform.forward * ArrivalDistance + Vector3.up * ( ArrivalDistance * 0.3f );
			target = local;
		}
	}
	
	void Update()
	{
		if( !moving && !Active )
			return;
		
		Vector3 position, target;
		GetView( out position, out target );
		
		if( moving )
		{
			moveAge += Time.deltaTime;
			float t = Mathf.Clamp01( moveAge / MoveTime );
			// Smoothstep easing: t 0.25 becomes 0.15625, and 0.5 stays 0.5.
			t = t * t * ( 3f - 2f * t );
			// The end point is recomputed each frame, so a move tracks ships that are still
			// moving.
			position = fromPosition + ( position - fromPosition ) * t;
			target = fromLookAt + ( target - fromLookAt ) * t;
		}
		
		transform.position = position;
		lookAt = target;
		transform.LookAt( lookAt );
		
		if( moving && moveAge >= MoveTime )
		{
			moving = false;
			if( CameraMovementComplete != null )
				CameraMovementComplete();
		}
	}
}
