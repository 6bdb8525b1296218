/*
 * A planning control that draws a fan-shaped mesh around the owning ship and turns presses or
 * drags on it into the ship's MovementTarget. RefreshUI sizes the fan, drops a stored target that
 * no longer fits, and rebuilds the mesh and collider. It also disables the collider of the first
 * obstacle the ship sits inside. HandleNewPosition checks the straight route for obstacles and
 * tries eight side-steps. If all are blocked, it clamps the target and flashes the obstacle, then
 * places the marker and chevrons. OnDisable undoes the collider and renderer changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Battle_MovementArea : MonoBehaviour
{
	public GameObject movementSprite;
	public GameObject circle;
	public GameObject spinny;
	public GameObject chevronsContainer;
	public MeshFilter meshFilter;
	
	public float BeamWidth = 40;
	public float Radius = 500;
	public int VertexCount = 32;
	public Transform owningShip;
	
	public Battle_Arena arena;
	
	public GameObject obstacleInside;
	private bool shipInsideObstacle;
	
	public Vector3 TargetPosition
	{
		get
		{
			// Within 10 units of the ship, the marker counts as the ship's own position.
			if( (movementSprite.transform.position - owningShip.position).magnitude > 10.0f )
				return movementSprite.transform.position;
			else
				return owningShip.transform.position;
		}
	}
	
	// Use this for initialization
	void Start ()
	{
		// Falls back to the local ship when no owner was assigned.
		if(owningShip == null)
			owningShip = Battle.Instance.LocalShip.transform;
		
		// The circle scales up 1.5x in x and y and back, over and over.
		iTween.ScaleBy(circle.gameObject,iTween.Hash("amount",new Vector3(1.5f,1.5f,1),"easetype",iTween.EaseType.easeInOutQuad,"looptype",iTween.LoopType.pingPong));
	}
	
	// Update is called once per frame
	void Update ()
	{
		spinny.gameObject.transform.rotation *= Quaternion.Euler(0,30*Time.deltaTime,0);
	}
	
	public void RefreshUI()
	{
		Battle_Ship ship = owningShip.GetComponent<Battle_Ship>();
		
		Ship data = ship.ShipData;
		// A new Ship() is used when ShipData is null, so the Utilities calls below always get a
		// value.
		if(data == null) data = new Ship();

		// BeamWidth is the fan's full angle in degrees and Radius is its reach. Microjump ships
		// get a full 360° circle of 2000.
		BeamWidth = ship.PerformsMicroJump ? 360 : Utilities.EffectiveRotation( data );
		Radius = ship.PerformsMicroJump ? 2000 : Utilities.EffectiveMovementRadius( data );
		
		if(ship.MovementTarget != null)
		{
			Vector3 targetVector = ship.MovementTarget.Value - ship.transform.position;
			// show a message if we can no longer go there
			if(targetVector.magnitude > Radius)
			{
				ship.MovementTarget = ship.transform.position;
				
				BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Helm:[FFFFFF] Captain, we can no longer move to that location");
			} else if(!ship.PerformsMicroJump && !Utilities.IsMovementValid( ship, ship.MovementTarget.Value, false ))
			{
				ship.MovementTarget = ship.transform.position;
				
				BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Helm:[FFFFFF] Captain, we can no longer move to that location");
			} else {
				// check if it's away from our beams
				
				// figure out what our heading relative is
				float a0 = Vector3.Angle(ship.transform.forward, targetVector.normalized);
	            Vector3 cr = Vector3.Cross(Vector3.up, ship.transform.forward);
	            if ( Vector3.Dot( cr, targetVector.normalized ) < 0.0f )
	            {
	                a0 = -a0;
	            }

				if(a0 > BeamWidth*0.5f || a0 < -(BeamWidth*0.5f))
				{
					ship.MovementTarget = ship.transform.position;
					if(BattleUI.Instance != null)
						BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Helm:[FFFFFF] Captain, we can no longer move to that location");
				}
			}
		}
		
		List<Vector3> vertices = new List<Vector3>();
		List<int> indices = new List<int>();
		
		vertices.Add(new Vector3(0,0,0));
		
		// The rim runs from -BeamWidth/2 to +BeamWidth/2 in VertexCount steps. Example: 90° and 32
		// vertices give 2.8125° per step.
		float da = (BeamWidth * Mathf.Deg2Rad)/VertexCount;
		float angle = -(BeamWidth*0.5f) * Mathf.Deg2Rad;
		
		// Triangle i uses vertex 0 and rim vertices i and i+1, so one extra rim vertex is added
		// after the loop. i ends at VertexCount+1, the index of that last rim vertex.
		int i=1;
		for(i = 1; i <= VertexCount; i++)
		{
			vertices.Add(new Vector3(Mathf.Sin(angle) * Radius, 0, Mathf.Cos(angle) * Radius));
			angle += da;
			
			indices.Add(0);
			indices.Add(i);
			indices.Add(i+1);
		}
		vertices.Add(new Vector3(Mathf.Sin(angle) * Radius, 0, Mathf.Cos(angle) * Radius));
		
		// For radii above 50, two triangles forming a tail behind the ship are appended at indices
		// i+1 to i+6. With 32 vertices, that is vertices 34–39.
		if(Radius > 50)
		{
			vertices.Add(new Vector3(50,0,-Radius*0.75f));
			vertices.Add(new Vector3(-50,0,-Radius*0.75f));
			vertices.Add(new Vector3(-15,0,-20));
			
			vertices.Add(new Vector3(50,0,-Radius*0.75f));
			vertices.Add(new Vector3(-15,0,-20));
			vertices.Add(new Vector3(15,0,-20));
			
			indices.Add(i+1);
			indices.Add(i+2);
			indices.Add(i+3);
			
			indices.Add(i+4);
			indices.Add(i+5);
			indices.Add(i+6);	
		}
		
		// The new mesh is also set as the MeshCollider's shared mesh, so presses land exactly on
		// the drawn fan.
		meshFilter.mesh = new Mesh();
		meshFilter.mesh.vertices = vertices.ToArray();
		meshFilter.mesh.triangles = indices.ToArray();
		meshFilter.mesh.RecalculateNormals();
		MeshCollider collider = GetComponent<Collider>() as MeshCollider;
		collider.sharedMesh = meshFilter.mesh;
		
		// The marker is reset to the ship and hidden, and every chevron is hidden, until the next
		// press.
		movementSprite.transform.position = owningShip.position;
		
		movementSprite.gameObject.SetActive(false);
	
		chevronsContainer.gameObject.SetActive(true);
		
		foreach(Transform t in chevronsContainer.transform)
		{
			t.gameObject.SetActive(false);
		}
		
		shipInsideObstacle = false;
		obstacleInside = null;
		
		if(Battle_Arena.Instance != null)
		{
			foreach(GameObject obst in Battle_Arena.Instance.obstacles)
			{
				// Only the first obstacle that contains the ship is recorded. Its collider is
				// disabled so it does not block moves out of it, and OnDisable turns it back on.
				if(Utilities.IsInsideSimple(obst.GetComponent<Collider>(),owningShip.transform.position))
				{
					shipInsideObstacle = true;
					obstacleInside = obst;
					obstacleInside.GetComponent<Collider>().enabled = false;
					break;
				}
			}
		}
	}
	
	void OnEnable()
	{
		if(owningShip == null)
		{
			owningShip = Battle.Instance.LocalShip.transform;
		}
		
		// The area takes on the ship's pose, so the fan's local +z points along the ship's
		// heading.
		transform.position = owningShip.transform.position;
		transform.rotation = owningShip.transform.rotation;
		RefreshUI();
	}
	
	void OnDisable()
	{
		StopCoroutine("FlashObstacle");
		flashRunning = false;
		
		// reset any obstacles we had disabled
		if(obstacleInside != null && obstacleInside.GetComponent<Collider>() != null)
		{
			obstacleInside.GetComponent<Collider>().enabled = true;
		}
		
		// The flash coroutine may have been stopped while an obstacle was hidden. So each
		// obstacle's renderer and its direct children's renderers are turned back on.
		if(Battle_Arena.Instance != null)
		{
			// make every obstacle visible again
			foreach(GameObject obst in Battle_Arena.Instance.obstacles)
			{
				if(obst == null) continue;
					
				if(obst.GetComponent<Renderer>() != null)
				{
					obst.GetComponent<Renderer>().enabled = true;
				}
				
				foreach(Transform t in obst.transform)
				{
					if(t.gameObject.GetComponent<Renderer>() != null)
					{
						t.gameObject.GetComponent<Renderer>().enabled = true;
						
					}
				}
			}
		}
	}
	
	void OnPress()
	{
		HandleNewPosition();
	}
	
	void OnDrag()
	{
		HandleNewPosition();
	}
	
	private bool flashRunning;
	
	void HandleNewPosition()
	{
		// Only reacts when the UI camera's last hit was this area's collider.
		if(UICamera.lastHit.collider != GetComponent<Collider>()) return;
			
		bool obstacleBetween = false;
		
		Battle_Ship ship = owningShip.GetComponent<Battle_Ship>();
		
		Vector3 from = owningShip.transform.localPosition;
		Vector3 to = UICamera.lastHit.point;
		
		// Handle collisions
		if(Battle_Arena.Instance != null && !ship.PerformsMicroJump)
		{
			Vector3 shipToTarget = (to - from);
			Vector3 targetDir = shipToTarget.normalized;
			Ray ray = new Ray( from, targetDir );
		
			GameObject obstructingObstacle = null;
			// The mask holds only the asteroid, nebula and gas-cloud layers.
			LayerMask HitMask = 0;
			HitMask = HitMask.value | (1 << LayerMask.NameToLayer("ObstacleAsteroid"));
			HitMask = HitMask.value | (1 << LayerMask.NameToLayer("ObstacleNebula"));
			HitMask = HitMask.value | (1 << LayerMask.NameToLayer("ObstacleGasCloud"));
			
			Vector3 hitPosition = to;
			bool failedForAll = true;
			int layer = 0;
			RaycastHit raycastHit;
			// The ray stops at the pressed point, so obstacles beyond the target are ignored.
			if( Physics.Raycast( ray, out raycastHit, (to - from).magnitude, HitMask ) )
			{
				obstacleBetween = true;
				hitPosition = raycastHit.point;
				layer = raycastHit.collider.gameObject.layer;
				obstructingObstacle = raycastHit.collider.gameObject;
			}
			
			if(obstacleBetween)
			{
				// Find out the nearest place to move that is not an obstacle
				Vector3 pt = from;
				// pick angles every 45
				float da = 45;
				
				// Tries points 50 units from the ship at every 45°; for example, i=2 gives 90° and
				// an offset of (50,0,0). A point inside any obstacle is skipped unless the ship
				// already sits inside one. The first point with a clear ray to the target ends the
				// search, and the pressed point is kept as the target.
				for(int i=0; i<8; i++)
				{
					float angle = (Mathf.Deg2Rad * (da * i));
					pt = from + new Vector3(Mathf.Sin(angle) * 50, 0, Mathf.Cos(angle) * 50);
					bool testPtInside = false;
				
					// If our ship is inside an asteroid field or nebula, we don't need to be concerned with collissions
					if(!shipInsideObstacle)
					{
						// first check if pt is inside any obstacle volumes
						foreach(GameObject obst in arena.obstacles)
						{
							if(Utilities.IsInsideSimple(obst.GetComponent<Collider>(),pt))
							{
								testPtInside = true;
								break;
							}
						}
						
						// try another angle if we're inside
						if(testPtInside) continue;
					}
					
					// now from this point, if there's no collision with this point, then we have a winner
					Vector3 shipToTarget2 = (to - pt);
					targetDir = shipToTarget2.normalized;
					ray = new Ray( pt, targetDir );
				
					if( !Physics.Raycast( ray, out raycastHit, (to - pt).magnitude, HitMask ) )
					{
						failedForAll = false;
						break;
					}
					
					// Keeps the latest blocking obstacle, so the message and flash refer to
					// whatever blocked the last route tried.
					layer = raycastHit.collider.gameObject.layer;
					obstructingObstacle = raycastHit.collider.gameObject;
				}
				
				// if every alternate route is blocked, stop at the obstacle
				if(obstacleBetween && failedForAll && !shipInsideObstacle)
				{
					to = hitPosition;
					
					// Any layer other than asteroid or gas cloud is labelled Nebula.
					string layerDescription = layer == LayerMask.NameToLayer("ObstacleAsteroid") ? "Asteroid Field" : layer == LayerMask.NameToLayer("ObstacleGasCloud") ? "Gas Cloud" : "Nebula";
					BattleUI.Instance.Planning.AddMessageToQueue("[AAFFAA]Helm:[FFFFFF] Captain, we can't risk going through that [FF8888]"+layerDescription);
				
					// Flash the thing we're colliding with so you know
					if(!flashRunning)
					{
						flashRunning = true;
						StartCoroutine("FlashObstacle",obstructingObstacle);
					}
				}
			}
		}
		
		

		
		// Send through settings to our ship
		Vector3 toVec = to - owningShip.position;
		float distance = toVec.magnitude;
		// A target under 100 units from the ship clears MovementTarget and hides the marker and
		// chevrons.
		if(distance < 100)
		{
			((owningShip.GetComponent<Battle_Ship>())).MovementTarget = null;
			
			foreach(Transform t in chevronsContainer.transform)
			{
				t.gameObject.SetActive(false);
			}
			
			movementSprite.gameObject.SetActive(false);
		} else {
			movementSprite.transform.position = to;
			
			chevronsContainer.transform.rotation = Quaternion.LookRotation((movementSprite.transform.position - owningShip.position).normalized);
		
			movementSprite.gameObject.SetActive(true);
		
			foreach(Transform t in chevronsContainer.transform)
			{
				// A chevron shows only if its local distance plus 50 is less than the
				// ship-to-marker distance. Example: with the marker 300 away, chevrons nearer than
				// 250 are shown.
				t.gameObject.SetActive( ((t.localPosition.magnitude + 50) < (movementSprite.transform.position-owningShip.position).magnitude) );
			}
			
			
			((owningShip.GetComponent<Battle_Ship>())).MovementTarget = TargetPosition;
		}
		
		if(BattleUI.Instance != null)
			BattleUI.Instance.Planning.RenderUI();
		
		if(Tutorial.Instance != null)
			Tutorial.Instance.RefreshUI();
	}
	
	IEnumerator FlashObstacle(object param)
	{
		// Hides and then shows the obstacle's own renderer and its direct children's renderers
		// twice, half a second apart. It ends visible after 1.5 s and then allows the next flash.
		GameObject obj = (GameObject)param;
		if( obj.GetComponent<Renderer>() != null)
		{
			obj.GetComponent<Renderer>().enabled = false;
		}
		
		foreach(Transform t in obj.transform)
		{
			if(t.gameObject.GetComponent<Renderer>() != null)
			{
				t.gameObject.GetComponent<Renderer>().enabled = false;
				
			}
		}
			
		yield return new WaitForSeconds(0.5f);
			
		if( obj.GetComponent<Renderer>() != null)
		{
			obj.GetComponent<Renderer>().enabled = true;
		}
		
		foreach(Transform t in obj.transform)
		{
			if(t.gameObject.GetComponent<Renderer>() != null)
			{
				t.gameObject.GetComponent<Renderer>().enabled = true;
				
			}
		}
		
		yield return new WaitForSeconds(0.5f);
		
		if( obj.GetComponent<Renderer>() != null)
		{
			obj.GetComponent<Renderer>().enabled = false;
		}
		
		foreach(Transform t in obj.transform)
		{
			if(t.gameObject.GetComponent<Renderer>() != null)
			{
				t.gameObject.GetComponent<Renderer>().enabled = false;
				
			}
		}
			
		yield return new WaitForSeconds(0.5f);
			
		if( obj.GetComponent<Renderer>() != null)
		{
			obj.GetComponent<Renderer>().enabled = true;
		}
		
		foreach(Transform t in obj.transform)
		{
			if(t.gameObject.GetComponent<Renderer>() != null)
			{
				t.gameObject.GetComponent<Renderer>().enabled = true;
				
			}
		}
		
		flashRunning = false;
	}
}
