/*
 * Logs an error and throws a plain exception whenever the checked condition is false.
 */
using System;
using System.Diagnostics;
using UnityEngine;

namespace BrivaRo.PickupManager
{
	internal class DebugUtil
	{
		internal static void Assert( bool condition )
		{
			if( !condition )
			{
				UnityEngine.Debug.LogError("Assert Failed: "+condition);

				throw new Exception();
			}
		}
	}
}
