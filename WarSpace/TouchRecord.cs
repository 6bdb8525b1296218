/*
 * Plain data: a 2D position with a flag, plus a nested pair of such records.
 */
using UnityEngine;

public class TouchRecord
{
	public Vector2 Position;

	public bool IsNegation;

	public class PointerRecord
	{
		public TouchRecord Record1;

		public TouchRecord Record2;
	}
}
