/*
 * Shows the model of the ship assigned to ViewedShip under this object and spins it about Y at 15
 * degrees per second.
 */
using UnityEngine;

public class MenuUI_HostileShipView : MonoBehaviour {

    private GameObject Ship;

    public Ship ViewedShip
    {
        set
        {
            var modelPath = "Ships/ship" + value.HullIndex;
            // HullIndex 3 with Weight 120 loads "Ships/ship3_up"; weight below 100 or a hull index
            // of 10 or more loads the plain model.
            if (value.Weight >= 100 && value.HullIndex < 10)
            {
                modelPath += "_up";
            }

            if (Ship != null)
            {
                Destroy(Ship);
            }
            Ship = (GameObject)Instantiate(Resources.Load(modelPath));
            Ship.layer = gameObject.layer;
            Ship.transform.parent = transform;
            Ship.transform.localPosition = Vector3.zero;
        }
    }
    void Update()
    {
        Ship.transform.rotation *= Quaternion.Euler(0, 15 * Time.deltaTime, 0);
    }
}
