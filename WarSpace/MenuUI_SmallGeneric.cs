/*
 * Holds the title and description labels of a small generic panel.
 */
using UnityEngine;

public class MenuUI_SmallGeneric : MonoBehaviour
{
	/// <summary>Title</summary>
public	UILabel title;
	/// <summary>Description</summary>
public	UILabel description;
}
