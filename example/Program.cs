/*
 * Acts as both the engine and a small game on the stub engine. It defines a speed boost and a
 * coin, and builds a manager whose private inspector fields are set by reflection. It then
 * registers six models along the x axis and sends Start once, followed by Update for 120 frames of
 * 0.1s each. The player moves 0.4 per frame, so it reaches x = 6 at frame 15 (1.5s) and x = 44 at
 * frame 110. Fields and models must be in place before Start, and the clock advances before each
 * Update.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace BrivaRo.PickupManager.Example
{
	// The game's pickups
	public class SpeedBoostPickup : FFPickupDefinition {}
	public class CoinPickup : FFPickupDefinition {}

	/// <summary>
	/// Does the engine's part (loads the scene, fills the inspector fields, sends Start and Update frame by frame)
	/// and a small game's (its pickups, a spawner, a player running through them), and prints what happens.
	/// </summary>
	public static class Program
	{
		private const float FrameTime = 0.1f;
		private const float PlayerSpeed = 4f;

		public static void Main()
		{
			// Saved by an earlier session of the game
			PlayerPrefs.SetInt( "Upgrade_SpeedBoost", 1 );
			// The tests expect the key "Upgrade_" plus the definition's Name to pick the
			// upgradeLevel index, so the boost below runs on its second level (4s with a 2s
			// cooldown). They expect that pick only while Application.isPlaying is true; with it
			// false the level is 0.
			Application.isPlaying = true;

			var lBoost = ScriptableObject.CreateInstance<SpeedBoostPickup>();
			lBoost.Name = "SpeedBoost";
			lBoost.upgradeLevel = new[] { Level( 3f, 1f ), Level( 4f, 2f ) };
			lBoost.m_PitchChange = true;
			lBoost.m_AudioOnPickedUp = Sound( 0.5f, 1f );
			lBoost.m_AudioLoop = Sound( 2f, 0.6f );
			lBoost.m_EffectOnPickedUp = Effect( "BoostBurst", false );
			lBoost.m_EffectLooping = Effect( "BoostTrail", true );

			var lCoin = ScriptableObject.CreateInstance<CoinPickup>();
			lCoin.Name = "Coin";
			// The tests show what these flags do. With m_AddTime a repeat pickup adds to the
			// coin's time instead of restarting it. With m_Collect no looping sound or effect
			// starts.
			lCoin.upgradeLevel = new[] { Level( 0f, 0f ) };
			lCoin.m_Collect = true;
			lCoin.m_AddTime = true;
			lCoin.m_PitchChange = true;
			lCoin.m_AudioOnPickedUp = Sound( 0.3f, 1f );

			// The scene
			var lPlayer = new GameObject( "Player" );
			var lManager = new GameObject( "Pickups" ).AddComponent<FFPickupManager>();
			// Both entries use the player as collection origin, so reach is measured from the
			// player. These fields must be filled before Start, which makes the shared effect
			// instances from the prefabs.
			Inspector( lManager, "_pickups", new[] { Data( lBoost, lPlayer.transform ), Data( lCoin, lPlayer.transform ) } );
			Inspector( lManager, "_attachParticlesTo", new GameObject( "Effects" ).transform );
			Inspector( lManager, "m_PickupEffectOffset", new Vector3( 0f, 0.5f, 0f ) );

			var lModels = new List<FFPickupModel>();
			foreach( var lSpawn in new[] { 2f, 2.5f, 3f, 6f, 30f, 44f } )
			{
				var lModel = new GameObject( "Model" ).AddComponent<FFPickupModel>();
				lModel.ModelType = lSpawn == 6f || lSpawn == 44f ? (FFPickupDefinition)lBoost : lCoin;
				lModel.transform.position = new Vector3( lSpawn, 0f, 0f );
				lManager.CollectionRegisterPickup( lModel );
				lModels.Add( lModel );
			}

			lManager.OnPickupStateChanged += ( lPickup, lEnabled ) => Print( lPickup, lEnabled ? "on" : "off" );
			lManager.PickupComplete += lPickup => Print( lPickup, "complete" );
			lManager.PickupCooldownComplete += lPickup => Print( lPickup, "cooldown complete" );

			lManager.SendMessage( "Start", SendMessageOptions.DontRequireReceiver );
			Time.deltaTime = FrameTime;
			for( int lFrame = 1; lFrame <= 120; ++lFrame )
			{
				Time.realtimeSinceStartup += FrameTime;
				lPlayer.transform.position += new Vector3( PlayerSpeed * FrameTime, 0f, 0f );

				// Frame 25 (2.5s) pauses every pickup and frame 38 (3.8s) resumes them; the player
				// keeps moving in between.
				if( lFrame == 25 || lFrame == 38 )
				{
					Console.WriteLine( "{0,5:0.0}s  {1}", Time.realtimeSinceStartup, lFrame == 25 ? "paused" : "resumed" );
					lManager.PausePickups( lFrame == 25 );
				}

				lManager.SendMessage( "Update", SendMessageOptions.DontRequireReceiver );

				foreach( var lModel in lModels )
				{
					// The implicit bool skips models destroyed in an earlier frame. The tests
					// expect the manager to drop a destroyed model, with a log line, on its next
					// Update.
					if( lModel && lModel.PickedUp )
					{
						UnityEngine.Object.Destroy( lModel.gameObject );
					}
				}

				var lActive = lManager.GetActivePickup( typeof(SpeedBoostPickup) );
				if( lActive != null && lFrame % 10 == 0 )
				{
					Print( lActive, lActive.TimeLeft > 0f ? "time left " + lActive.TimeLeft.ToString( "0.0" ) : "cooling down" );
				}
			}

			Console.WriteLine( "{0,5:0.0}s  clear", Time.realtimeSinceStartup );
			// The tests expect this to end every active pickup at once, with a cooldown-complete
			// event for each.
			lManager.ClearPickups();
		}

		private static void Print( FFActivePickup lPickup, string lWhat )
		{
			Console.WriteLine( "{0,5:0.0}s  {1}: {2}", Time.realtimeSinceStartup, lPickup.GetPickupType().Name, lWhat );
		}

		private static FFPickupDefinitionUpgradeBase Level( float lDuration, float lCoolDown )
		{
			return new FFPickupDefinitionUpgradeBase { m_Duration = lDuration, m_CoolDown = lCoolDown };
		}

		private static AudioPoolClip Sound( float lLength, float lVolume )
		{
			var lSound = ScriptableObject.CreateInstance<AudioPoolClip>();
			lSound.m_Clip = new AudioClip { length = lLength };
			lSound.m_Volume = lVolume;
			return lSound;
		}

		// A prefab, its ParticleSystem on the object itself or on a child
		private static GameObject Effect( string lName, bool lOnChild )
		{
			var lPrefab = new GameObject( lName );
			var lHolder = lPrefab;
			// The looping trail keeps its ParticleSystem on a child, as the tests' definitions do;
			// the burst has it on the prefab itself.
			if( lOnChild )
			{
				lHolder = new GameObject( "Particles" );
				lHolder.transform.parent = lPrefab.transform;
			}
			lHolder.AddComponent<ParticleSystem>();
			return lPrefab;
		}

		private static FFPickupData Data( FFPickupDefinition lDefinition, Transform lOrigin )
		{
			return new FFPickupData { DataReference = lDefinition, CollectionOrigin = lOrigin };
		}

		// As the inspector fills a serialized field
		private static void Inspector( FFPickupManager lManager, string lField, object lValue )
		{
			typeof(FFPickupManager).GetField( lField, BindingFlags.Instance | BindingFlags.NonPublic ).SetValue( lManager, lValue );
		}
	}
}
