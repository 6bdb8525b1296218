/*
 * Builds the battle obstacles and their outlines. Start seeds Unity's random generator from the
 * game id, so the same id gives the same layout. For most maps it scatters random asteroids, gas
 * clouds and nebulae; for map 8 it adopts the preset children of map8. Each obstacle gets a flat
 * outline and a click handler that opens the popup for its kind. Phase changes reveal obstacles
 * and hide outlines; when the camera finishes moving, the outlines are drawn.
 */
using UnityEngine;
using System.Collections.Generic;
using Vectrosity;

public class Battle_Arena : MonoBehaviour {
	public GameObject[] obstaclePrefabs;
	public MenuUI_Popup asteroidsPopup;
	public MenuUI_Popup gasCloudPopup;
	public MenuUI_Popup nebulaPopup;
	public Material gasCloud;
	public Material nebula;
	public Material asteroid;
	
	public GameObject map8;
	
	public Battle_Camera battleCamera;
	
	public static Battle_Arena Instance;
	
	public Material[] MapSkyboxes;
	
	public List<GameObject> obstacles = new List<GameObject>();
	private List<VectorLine> lines = new List<VectorLine>();
	
	public int MapOverride = 0;
	
	void Awake() {
		RenderSettings.skybox = MapSkyboxes[0];

		// Deactivating here delays Start, and so obstacle creation, until something reactivates
		// the arena through Instance.
		Instance = this;
		Instance.gameObject.SetActive(false);
	}
	
	void SpawnObstacle(int type) {
		GameObject obj = (GameObject)Instantiate(obstaclePrefabs[type]);
		obj.transform.parent = transform;
		bool spotTaken = true;
		// Random spots are tried until one is at least 850 units from every placed obstacle; the
		// first obstacle keeps its first spot. Spots lie within radius 2800, with height held
		// within ±20 for asteroids and ±50 otherwise.
		while(spotTaken) {
			obj.transform.position = Random.insideUnitSphere * Random.Range(0, 2800);
			if(obj.layer != LayerMask.NameToLayer("ObstacleAsteroid")) {
				obj.transform.position = new Vector3(obj.transform.position.x, Random.Range(-50, 50), obj.transform.position.z);
			} else {
				obj.transform.position = new Vector3(obj.transform.position.x, Random.Range(-20, 20), obj.transform.position.z);
			}
			obj.transform.localRotation = Quaternion.Euler(0, Random.Range(0, 180), 0);
			if(obstacles.Count == 0){
				break;
			}
			// Breaking at the first obstacle within 850 leaves spotTaken true, so a new spot is
			// drawn.
			foreach(GameObject t in obstacles) {
				spotTaken = (obj.transform.position - t.transform.position).magnitude < 850f; 
				if(spotTaken) {
					break;
				}
			}
		}
		obstacles.Add(obj);
		
		// Any layer other than asteroid or gas cloud gets the nebula material.
		Material mat = obj.layer == LayerMask.NameToLayer("ObstacleAsteroid") ? asteroid :
			(obj.layer == LayerMask.NameToLayer("ObstacleGasCloud") ? gasCloud : nebula);
		// The outline is a rectangle matching the box collider's X and Z size at local Y 0.
		// Parenting it with an identity local transform makes it follow the obstacle.
		VectorLine line = new VectorLine("Cube", new Vector3[24], mat, 1);
		BoxCollider col = obj.GetComponent<Collider>() as BoxCollider;
		line.MakeRect(new Vector3(-col.size.x * 0.5f, 0, col.size.z * 0.5f), new Vector3(col.size.x * 0.5f, 0, -col.size.z * 0.5f));
		line.vectorObject.transform.parent = obj.transform;
		line.vectorObject.transform.localPosition = Vector3.zero;
		line.vectorObject.transform.localRotation = Quaternion.identity;
		line.vectorObject.transform.localScale = Vector3.one;
		lines.Add(line);
		
		if(obj.layer == LayerMask.NameToLayer("ObstacleAsteroid")) {
			UIEventListener.Get(obj).onClick += OnAsteroidsClick;
		}
		else if(obj.layer == LayerMask.NameToLayer("ObstacleGasCloud")) {
			UIEventListener.Get(obj).onClick += OnGasClick;
		} else if(obj.layer == LayerMask.NameToLayer("ObstacleNebula")) {
			UIEventListener.Get(obj).onClick += OnNebulaClick;
		}
	}
	
	void Start () {
		Battle.Instance.PhaseChanged += OnPhaseChanged;
		if(Battle.GameId == -1){
			// For an AI game the seed is drawn from the current random state, 0 to 99.
			Random.seed = Random.Range(0, 100);
		} else {
			Random.seed = Battle.GameId;
		}
		// Integer Range excludes its maximum, so maps below 7 get 2 to 4 of each kind; map 7 and
		// maps above 8 get none.
		if(Battle.Map < 7) {
			int asteroidCount = Random.Range(2, 5);
			int gasCount = Random.Range(2, 5);
			int nebulaCount = Random.Range(2, 5);
			for(int i = 0; i < asteroidCount; i ++) {
				SpawnObstacle(0);
			}
			for(int i = 0; i < gasCount; i ++) {
				SpawnObstacle(1);
			}
			for(int i = 0; i < nebulaCount; i ++) {
				SpawnObstacle(2);
			}
		} else if(Battle.Map == 8) {
			map8.gameObject.SetActive(true);
			foreach(Transform t in map8.transform) {
				// Children without a BoxCollider are skipped, since the outline needs the
				// collider's size.
				if(t.GetComponent<BoxCollider>() == null) {
					continue;
				}
				GameObject obj = t.gameObject;
				obstacles.Add(obj);
				
				Material mat = obj.layer == LayerMask.NameToLayer("ObstacleAsteroid") ? asteroid :
					(obj.layer == LayerMask.NameToLayer("ObstacleGasCloud") ? gasCloud : nebula);
				VectorLine line = new VectorLine("Cube", new Vector3[24], mat, 1);
				BoxCollider col = obj.GetComponent<Collider>() as BoxCollider;
				line.MakeRect(new Vector3(-col.size.x * 0.5f, 0, col.size.z * 0.5f), new Vector3(col.size.x * 0.5f, 0, -col.size.z * 0.5f));
				line.vectorObject.transform.parent = obj.transform;
				line.vectorObject.transform.localPosition = Vector3.zero;
				line.vectorObject.transform.localRotation = Quaternion.identity;
				line.vectorObject.transform.localScale = Vector3.one;
				lines.Add(line);
				
				if(obj.layer == LayerMask.NameToLayer("ObstacleAsteroid")) {
					UIEventListener.Get(obj).onClick += OnAsteroidsClick;
				}
				else if(obj.layer == LayerMask.NameToLayer("ObstacleGasCloud")) {
					UIEventListener.Get(obj).onClick += OnGasClick;
				} else if(obj.layer == LayerMask.NameToLayer("ObstacleNebula")) {
					UIEventListener.Get(obj).onClick += OnNebulaClick;
				}
			}
		}
		battleCamera.CameraMovementComplete += OnCameraMovementComplete;
		
	}
	
	void OnDestroy() {
		Instance = null;
	}
	
	void OnAsteroidsClick(GameObject obj) {
		asteroidsPopup.gameObject.SetActive(true);
	}
	void OnGasClick(GameObject obj) {
		gasCloudPopup.gameObject.SetActive(true);
	}
	void OnNebulaClick(GameObject obj) {
		nebulaPopup.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Outside arrival and pre-start phases every obstacle is activated; while awaiting the
	/// opponent's plan or in combat, outlines are hidden.
	/// </summary>
	void OnPhaseChanged(int pass) {
		if(Battle.Instance.CurrentPhase != Battle.Phase.Arrival && Battle.Instance.CurrentPhase != Battle.Phase.AwaitStart && Battle.Instance.CurrentPhase != Battle.Phase.None) {
			foreach(GameObject g in obstacles) {
				g.SetActive(true);
			}
		}
		if(Battle.Instance.CurrentPhase == Battle.Phase.PlanningAwaitOpponent || Battle.Instance.CurrentPhase == Battle.Phase.Combat) {
			foreach(VectorLine line in lines) {
				line.active = false;
			}
		}
	}
	
	void OnCameraMovementComplete () {
		foreach(VectorLine line in lines) {
			// Each outline is built, then shown only if the battle is in Planning.
			line.Draw3D();
			line.active = Battle.Instance.CurrentPhase == Battle.Phase.Planning;
		}
	}
}
