// Stand-in for the FlyingText 3D-text asset: the glyphs it primes and the colour it gives new text.
// Nothing renders; the game's texts live in Messager.
using System.Collections.Generic;
using UnityEngine;

public static class FlyingText
{
	public static Color defaultColor = Color.white;
	public static readonly HashSet<char> primed = new HashSet<char>();

	public static void PrimeText(string _characters)
	{
		primed.UnionWith(_characters);
	}
}
