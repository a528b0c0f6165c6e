/*
 * Holds a column's show flag and hint number, filled by GetDisplayHints.
 */
using System;

public class DisplayHint
{
	public Boolean m_bDisplay;
	public int m_displayHint;

	public DisplayHint()
	{
	}
}
