/*
 * Builds the shared test scene on the stub engine. It provides two test definitions, a model that
 * counts its updates, and helpers that reset the scene, define pickups, build or start managers,
 * send frames and capture console output. Scene objects, the clock and PlayerPrefs are all static.
 * For that reason, test parallelization is switched off for the assembly and each test starts with
 * Reset.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace BrivaRo.PickupManager.Tests
{
	public class Timed : FFPickupDefinition
	{
		public int m_Hooks;

		/// <summary>
		/// Counts calls to the definition's pickup hook, so a test can check it ran once.
		/// </summary>
		public override void OnPickup( bool lPlayEffect ) { ++m_Hooks; }
	}

	public class Coin : FFPickupDefinition {}

	public class CountingModel : FFPickupModel
	{
		public int m_Updates;

		public override void OnPickupUpdate() { ++m_Updates; }
	}

	/// <summary>
	/// The scene as the example builds it: a player, a manager with its inspector fields filled, frames sent with Time set.
	/// </summary>
	internal static class Scene
	{
		public static Transform Player;

		public static void Reset()
		{
			Transform lLive;
			// Every GameObject gets a Transform in its constructor, and Destroy removes it from
			// the live list. So the loop ends with the scene empty, the audio pool included.
			while( ( lLive = UnityEngine.Object.FindObjectOfType<Transform>() ) != null )
			{
				UnityEngine.Object.Destroy( lLive.gameObject );
			}
			Application.isPlaying = true;
			Time.timeScale = 1f;
			Time.deltaTime = 0.25f;
			// The clock only moves forward, so times kept from an earlier test, such as the 1s
			// pitch window, have lapsed. PlayerPrefs are not cleared; the tests that save a level
			// use their own Name.
			Time.realtimeSinceStartup += 100f;
			Player = new GameObject( "Player" ).transform;
		}

		// Pickup sound 0.5s, looping sound at half volume, looping effect's ParticleSystem on a child
		public static T Define<T>( float lDuration, float lCoolDown ) where T : FFPickupDefinition, new()
		{
			var lDefinition = ScriptableObject.CreateInstance<T>();
			lDefinition.Name = typeof(T).Name;
			// One upgrade level only; tests that need more replace the array.
			lDefinition.upgradeLevel = new[] { new FFPickupDefinitionUpgradeBase { m_Duration = lDuration, m_CoolDown = lCoolDown } };
			lDefinition.m_AudioOnPickedUp = ScriptableObject.CreateInstance<AudioPoolClip>();
			lDefinition.m_AudioOnPickedUp.m_Clip = new AudioClip { length = 0.5f };
			lDefinition.m_AudioLoop = ScriptableObject.CreateInstance<AudioPoolClip>();
			lDefinition.m_AudioLoop.m_Clip = new AudioClip { length = 2f };
			lDefinition.m_AudioLoop.m_Volume = 0.5f;
			lDefinition.m_EffectOnPickedUp = new GameObject( "Effect" );
			lDefinition.m_EffectOnPickedUp.AddComponent<ParticleSystem>();
			lDefinition.m_EffectLooping = new GameObject( "Looping" );
			var lChild = new GameObject( "Particles" );
			lChild.AddComponent<ParticleSystem>();
			lChild.transform.parent = lDefinition.m_EffectLooping.transform;
			return lDefinition;
		}

		public static FFPickupManager Build( params FFPickupDefinition[] lDefinitions )
		{
			// Fills the fields without sending Start, so a test can set more fields first; Start
			// does both.
			var lManager = new GameObject( "Pickups" ).AddComponent<FFPickupManager>();
			var lPickups = new FFPickupData[lDefinitions.Length];
			for( int ii = 0; ii < lDefinitions.Length; ++ii )
			{
				lPickups[ii] = new FFPickupData { DataReference = lDefinitions[ii], CollectionOrigin = Player };
			}
			Set( lManager, "_pickups", lPickups );
			return lManager;
		}

		public static FFPickupManager Start( params FFPickupDefinition[] lDefinitions )
		{
			var lManager = Build( lDefinitions );
			lManager.SendMessage( "Start", SendMessageOptions.DontRequireReceiver );
			return lManager;
		}

		public static void Set( FFPickupManager lManager, string lField, object lValue )
		{
			typeof(FFPickupManager).GetField( lField, BindingFlags.Instance | BindingFlags.NonPublic ).SetValue( lManager, lValue );
		}

		public static void Frame( FFPickupManager lManager, int lFrames = 1 )
		{
			for( int ii = 0; ii < lFrames; ++ii )
			{
				// The clock moves before Update, as in the example, so each Update sees time
				// advanced by deltaTime.
				Time.realtimeSinceStartup += Time.deltaTime;
				lManager.SendMessage( "Update", SendMessageOptions.DontRequireReceiver );
			}
		}

		/// <summary>
		/// Not registered with the manager; tests register it themselves or pass it to OnPickup.
		/// </summary>
		public static CountingModel Model( FFPickupDefinition lType, float lX )
		{
			var lModel = new GameObject( "Model" ).AddComponent<CountingModel>();
			lModel.ModelType = lType;
			lModel.transform.position = new Vector3( lX, 0f, 0f );
			return lModel;
		}

		public static string Logged( Action lAction )
		{
			var lConsole = Console.Out;
			var lLog = new StringWriter();
			Console.SetOut( lLog );
			try
			{
				lAction();
			}
			finally
			{
				// Restored in finally, so a failed assertion inside the action does not leave the
				// console redirected.
				Console.SetOut( lConsole );
			}
			return lLog.ToString();
		}
	}
}
