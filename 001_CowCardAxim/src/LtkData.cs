/*
 * Shared static string-to-int lookup table that starts out null.
 */
using System;
using System.Collections.Generic;

internal class LtkData {

	#region LTK
	internal static Dictionary<String, int> LtkIndexes = null;
	#endregion
}
