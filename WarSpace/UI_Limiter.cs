/*
 * Clamps this object's local X and Y every LateUpdate, after other scripts have moved it that
 * frame. A bound of zero means no limit on that side.
 */
using UnityEngine;

/// <summary>
/// Limits this transform's local postion to a certain range
/// </summary>
public class UI_Limiter : MonoBehaviour 
{
	public int minX;
	public int maxX;
	public int minY;
	public int maxY;
	
	void LateUpdate() 
	{
		int? newPosX = null;
		// Example: with minX 0 and maxX 200, an x of -50 stays put and an x of 250 becomes 200.
		if (transform.localPosition.x < minX && minX != 0)
		{
			newPosX = minX;
		}
		else if (transform.localPosition.x > maxX && maxX != 0)
		{
			newPosX = maxX;
		}
		
		int? newPosY = null;
		if (transform.localPosition.y < minY && minY != 0)
		{
			newPosY = minY;
		}
		else if (transform.localPosition.y > maxY && maxY != 0)
		{
			newPosY = maxY;
		}
		
		if (newPosX != null || newPosY != null)
		{
			transform.localPosition = new Vector3(
				newPosX ?? transform.localPosition.x,
				newPosY ?? transform.localPosition.y, 
				transform.localPosition.z);
		}
	}
}
