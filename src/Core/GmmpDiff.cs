/*
 * Creates a new random GUID string on each call, for use as an identifier.
 */
using System;
using WelvaZo.Core; 

namespace WelvaZo.Core
{
	public static class GmmpDiff
	{
		public static string GenerateGMMID()
		{
			// The default "D" format gives 36 characters: 32 lowercase hex digits grouped by
			// hyphens.
			return System.Guid.NewGuid().ToString();
		}

	}
}
