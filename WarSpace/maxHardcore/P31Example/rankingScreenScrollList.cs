/*
 * Inspector-set collider, SpriteText, flag and string fields, with no methods or behaviour.
 */
using UnityEngine;

namespace maxHardcore.P31Example
{
	public class rankingScreenScrollList : MonoBehaviour
	{
		public BoxCollider toutchArea;

		public SpriteText bodyText;

		public bool openClose;

		public string mainText;
	}
}
