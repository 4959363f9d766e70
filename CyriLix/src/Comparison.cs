/*
 * Six relational comparison kinds, ordered from less-than through greater-than.
 */
using System;

namespace CyriLix
{
    public enum Comparison
	{
		LT,
		LE,
		EQ,
		NE,
		GE,
		GT,
	}
}
