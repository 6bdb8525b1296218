/*
 * An achievement's title; Achieved stays null and FacebookShared false until set.
 */
using System;

public class Achievement
{
	public string Title;
	public DateTime? Achieved;
	public bool FacebookShared;
	
	public Achievement( string title )
	{
		Title = title;
	}
}
