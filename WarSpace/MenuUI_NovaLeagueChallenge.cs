/*
 * Shows two ship models side by side, one for the local ship and one for the hostile ship.
 * Assigning a Ship to either write-only property spawns that hull's prefab from Resources, parents
 * it under this object on the same layer, and places it at the x of its camera. Update spins the
 * hostile model every frame.
 */
using UnityEngine;

public class MenuUI_NovaLeagueChallenge : MonoBehaviour {

    public Camera localShipCamera;

    private GameObject LocalShip;
    private GameObject HostileShip;

    public Camera hostileShipCamera;

    /// <summary>
	/// Update local viewed ship model
	/// </summary>
	public Ship LocalViewedShip
    {
        set
        {
            // Builds the prefab path from the hull index, e.g. HullIndex 3 with Weight 120 gives
            // "Ships/ship3_up", while HullIndex 12 with Weight 120 stays "Ships/ship12".
            string prefab_name = "Ships/ship";
            prefab_name += value.HullIndex;

            // Check for upgraded ship edge case
            if (value.Weight >= 100)
                if (value.HullIndex < 10)
                    prefab_name += "_up";

            // Destroys the previous model so each side keeps only one instance.
            if (LocalShip != null)
                Destroy(LocalShip);
            LocalShip = Instantiate(Resources.Load(prefab_name)) as GameObject; ;
            LocalShip.layer = gameObject.layer;
            LocalShip.transform.parent = this.transform;
            LocalShip.transform.localPosition = Vector3.zero;
            LocalShip.transform.localPosition = new Vector3(localShipCamera.transform.position.x, 0, 0);
        }
    }

    /// <summary>
	/// Update hostile viewed ship model
	/// </summary>
	public Ship HostileViewedShip
    {
        set
        {
            string prefab_name = "Ships/ship";
            prefab_name += value.HullIndex;

            // Check for upgraded ship edge case
            if (value.Weight >= 100)
                if (value.HullIndex < 10)
                    prefab_name += "_up";

            if (HostileShip != null)
                Destroy(HostileShip);
            HostileShip = Instantiate(Resources.Load(prefab_name)) as GameObject;
            HostileShip.layer = gameObject.layer;
            HostileShip.transform.parent = this.transform;            
            HostileShip.transform.localPosition = new Vector3(hostileShipCamera.transform.position.x,0,0);
        }
    }

    private void Update()
    {
        // Multiplying by deltaTime makes the turn 15 degrees per second about Y, whatever the
        // frame rate.
        HostileShip.transform.rotation *= Quaternion.Euler(0, 15 * Time.deltaTime, 0);
    }

}
