// Stand-in for EZ GUI (Above and Beyond Software): SpriteText, a text control; only named as a field type.
using UnityEngine;

public class SpriteText : MonoBehaviour
{
}
