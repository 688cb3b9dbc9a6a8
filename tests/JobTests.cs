/*
 * Drives the manager through each job a game asks of it. Every test starts from a fresh Scene with
 * 0.25s frames and the player at the origin. A test defines pickups with Scene.Define and starts a
 * manager, then picks up either through OnPickup or by placing models in reach. It advances frames
 * and checks TimeLeft, Duration, audio sources, effect flags and the order of events. The expected
 * numbers follow from durations and cooldowns counted in 0.25s frames.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace BrivaRo.PickupManager.Tests
{
	/// <summary>
	/// One test for each job a game gives the manager
	/// </summary>
	public class JobTests
	{
		public JobTests()
		{
			Scene.Reset();
		}

		[Fact]
		public void StartMakesOneSharedEffectOfEachDefinition()
		{
			var lTimed = Scene.Define<Timed>( 2f, 0f );
			var lAttach = new GameObject( "Effects" ).transform;
			lAttach.position = new Vector3( 1f, 2f, 3f );
			var lManager = Scene.Build( lTimed );
			Scene.Set( lManager, "_attachParticlesTo", lAttach );
			Scene.Set( lManager, "m_PickupEffectOffset", new Vector3( 0f, 0.5f, 0f ) );
			lManager.SendMessage( "Start", SendMessageOptions.DontRequireReceiver );

			// Start is expected to make instances of the prefabs. The burst sits under the attach
			// point at its position plus the offset: (1,2,3)+(0,0.5,0) = (1,2.5,3). The looping
			// instance sits at the attach point without the offset, and its ParticleSystem is on a
			// child.
			var lData = lManager.GetPickup( typeof(Timed) );
			Assert.NotSame( lTimed.m_EffectOnPickedUp, lData.PickupEffect.gameObject );
			Assert.Same( lAttach, lData.PickupEffect.transform.parent );
			Assert.Equal( new Vector3( 1f, 2.5f, 3f ), lData.PickupEffect.transform.position );
			Assert.Same( lAttach, lData.PickupLoopingEffect.transform.parent.parent );
			Assert.Equal( lAttach.position, lData.PickupLoopingEffect.transform.position );

			// Without an attach point the effect stays where the prefab is, at the root
			var lCoin = Scene.Define<Coin>( 0f, 0f );
			// The offset still applies without an attach point: the prefab at (4,0,0) gives
			// (4,0.5,0).
			lCoin.m_EffectOnPickedUp.transform.position = new Vector3( 4f, 0f, 0f );
			var lLoose = Scene.Build( lCoin );
			Scene.Set( lLoose, "m_PickupEffectOffset", new Vector3( 0f, 0.5f, 0f ) );
			lLoose.SendMessage( "Start", SendMessageOptions.DontRequireReceiver );
			Assert.Null( lLoose.GetPickup( typeof(Coin) ).PickupEffect.transform.parent );
			Assert.Equal( new Vector3( 4f, 0.5f, 0f ), lLoose.GetPickup( typeof(Coin) ).PickupEffect.transform.position );
		}

		[Fact]
		public void UpgradeLevelIsReadFromPlayerPrefs()
		{
			var lTimed = Scene.Define<Timed>( 2f, 0f );
			lTimed.Name = "Saved";
			lTimed.upgradeLevel = new[] { lTimed.upgradeLevel[0], new FFPickupDefinitionUpgradeBase { m_Duration = 5f } };
			// The key is "Upgrade_" plus Name, so the saved 1 selects the second level and the
			// pickup lasts its 5s.
			PlayerPrefs.SetInt( "Upgrade_Saved", 1 );
			var lManager = Scene.Start( lTimed );

			Assert.Equal( 1, lManager.GetPickupUpgrade( typeof(Timed) ) );
			Assert.Same( lTimed.upgradeLevel[1], lTimed.GetCurrentUpgradeLevel() );
			Assert.Equal( 5f, lManager.OnPickup( null, typeof(Timed), false ).Duration );
		}

		[Fact]
		public void LookUpsFindWhatIsThere()
		{
			var lManager = Scene.Start( Scene.Define<Timed>( 2f, 0f ) );

			Assert.NotNull( lManager.GetPickup( typeof(Timed) ) );
			// The tag is the definition's Name, which Define sets to the type name.
			Assert.Same( lManager.GetPickup( typeof(Timed) ), lManager.FindPickupFromTag( "Timed" ) );
			Assert.Null( lManager.GetPickup( typeof(Coin) ) );
			Assert.Null( lManager.FindPickupFromTag( "Coin" ) );
			Assert.Null( lManager.GetActivePickup( typeof(Timed) ) );
			Assert.False( lManager.HasActivePickup( typeof(Timed) ) );

			var lActive = lManager.OnPickup( null, typeof(Timed), false );
			Assert.Same( lActive, lManager.GetActivePickup( typeof(Timed) ) );
			Assert.True( lManager.HasActivePickup( typeof(Timed) ) );
		}

		[Fact]
		public void PickingUpStartsThePickupWithItsSoundAndEffects()
		{
			var lTimed = Scene.Define<Timed>( 2f, 1f );
			var lManager = Scene.Start( lTimed );
			// At x = 10 the model is out of reach, so only the OnPickup calls below pick it up.
			var lModel = Scene.Model( lTimed, 10f );
			var lChanges = new List<bool>();
			lManager.OnPickupStateChanged += ( lPickup, lEnabled ) => lChanges.Add( lEnabled );

			// A type the manager holds no data for gives null and changes nothing. So m_Hooks and
			// the state events below count only one pickup.
			Assert.Null( lManager.OnPickup( lModel, typeof(Coin), true ) );
			var lActive = lManager.OnPickup( lModel, typeof(Timed), true );

			Assert.Equal( 1, lTimed.m_Hooks );
			Assert.Equal( 2f, lActive.Duration );
			Assert.Equal( new[] { true }, lChanges );
			var lSource = Object.FindObjectOfType<AudioSource>();
			Assert.True( lSource.isPlaying );
			Assert.Same( lTimed.m_AudioOnPickedUp.m_Clip, lSource.clip );
			Assert.True( lManager.GetPickup( typeof(Timed) ).PickupEffect.isPlaying );
			Assert.True( lManager.GetPickup( typeof(Timed) ).PickupLoopingEffect.isPlaying );
			Assert.True( lModel.PickedUp );

			// Picked up again, it plays on a new source and lets the old one go
			lManager.OnPickup( lModel, typeof(Timed), true );
			Assert.False( lSource.isPlaying );
		}

		[Fact]
		public void TimeCountsDownAndTheSoundLoopsThenFades()
		{
			var lTimed = Scene.Define<Timed>( 2f, 1f );
			var lManager = Scene.Start( lTimed );
			// Duration 2, cooldown 1. Four frames of 0.25 take 1s off, so TimeLeft is 1 even with
			// timeScale at 0.5. The 0.5s pickup sound ends after the second frame, and the same
			// source is expected to play the looping sound next.
			var lActive = lManager.OnPickup( null, typeof(Timed), true );
			var lUpdates = 0;
			lActive.OnUpdate += lPickup => ++lUpdates;
			var lSource = Object.FindObjectOfType<AudioSource>();
			Time.timeScale = 0.5f;

			// The pickup sound ends after 0.5s, the last second starts at 1s
			Scene.Frame( lManager, 4 );

			Assert.Equal( 1f, lActive.TimeLeft );
			Assert.Equal( 4, lUpdates );
			Assert.Same( lTimed.m_AudioLoop.m_Clip, lSource.clip );
			Assert.True( lSource.loop && lSource.isPlaying );
			Assert.Equal( ( 0.5f - 0.25f ) * 0.5f, lSource.volume );
		}

		[Fact]
		public void ModelsWithinReachArePickedUpAndDestroyedOnesDropped()
		{
			var lTimed = Scene.Define<Timed>( 2f, 0f );
			var lManager = Scene.Start( lTimed );
			// The player is at the origin. The model 0.5 away is picked up in the first frame; the
			// one 5 away is not, and gets one OnPickupUpdate.
			var lNear = Scene.Model( lTimed, 0.5f );
			var lFar = Scene.Model( lTimed, 5f );
			lManager.CollectionRegisterPickup( lNear );
			lManager.CollectionRegisterPickup( lFar );

			Scene.Frame( lManager );

			Assert.True( lNear.PickedUp );
			Assert.False( lFar.PickedUp );
			Assert.Equal( 1, lFar.m_Updates );
			Assert.True( lManager.HasActivePickup( typeof(Timed) ) );

			Object.Destroy( lNear.gameObject );
			Assert.Contains( "[Pickups] Removed destroyed 'static' pickup", Scene.Logged( () => Scene.Frame( lManager ) ) );
		}

		[Fact]
		public void APausedPickupStandsStill()
		{
			// The coin's 0.25s duration equals one frame, so it ends within the four frames.
			// Timed, paused, keeps its full 2s.
			var lManager = Scene.Start( Scene.Define<Timed>( 2f, 0f ), Scene.Define<Coin>( 0.25f, 5f ) );
			lManager.OnPickup( null, typeof(Timed), true );
			var lSource = Object.FindObjectOfType<AudioSource>();
			var lLooping = lManager.GetPickup( typeof(Timed) ).PickupLoopingEffect;
			lManager.OnPickup( null, typeof(Coin), true );

			lManager.PausePickup( typeof(Timed), true );
			Scene.Frame( lManager, 4 );

			Assert.True( lManager.PickupPaused( typeof(Timed) ) );
			Assert.Equal( 2f, lManager.GetActivePickup( typeof(Timed) ).TimeLeft );
			Assert.False( lSource.isPlaying );
			Assert.False( lLooping.isPlaying );

			lManager.PausePickups( false );
			Assert.False( lManager.PickupPaused( typeof(Timed) ) );
			Assert.True( lSource.isPlaying );
			Assert.True( lLooping.isPlaying );

			// The coin finished its time in the first frame and stays finished through its cooldown
			Assert.False( lManager.GetPickup( typeof(Coin) ).PickupLoopingEffect.isPlaying );
		}

		[Fact]
		public void ClearEndsEveryPickupAtOnce()
		{
			var lManager = Scene.Start( Scene.Define<Timed>( 0.25f, 5f ), Scene.Define<Coin>( 0.25f, 5f ) );
			lManager.OnPickup( null, typeof(Timed), false );
			lManager.OnPickup( null, typeof(Coin), false );
			// Both 0.25s times end in this frame, leaving both in their 5s cooldown; the coin is
			// then picked up again during that cooldown.
			Scene.Frame( lManager );
			var lCoin = lManager.OnPickup( null, typeof(Coin), false );
			var lEnded = 0;
			var lCompleted = new List<FFActivePickup>();
			lManager.PickupCooldownComplete += lPickup => ++lEnded;
			lManager.PickupComplete += lCompleted.Add;

			// Handlers subscribed after that frame see only what ClearPickups fires.
			lManager.ClearPickups();

			Assert.Equal( 2, lEnded );
			// Both completed at their time end; the coin, picked up again in its cooldown, completes anew
			Assert.Equal( new[] { lCoin }, lCompleted );
			Assert.False( lManager.HasActivePickup( typeof(Timed) ) );
			Assert.False( lManager.HasActivePickup( typeof(Coin) ) );
		}

		[Fact]
		public void ActivePickupControls()
		{
			var lManager = Scene.Start( Scene.Define<Timed>( 2f, 1f ), Scene.Define<Coin>( 2f, 1f ) );
			var lTimed = lManager.OnPickup( null, typeof(Timed), false );
			var lCoin = lManager.OnPickup( null, typeof(Coin), false );
			var lEvents = new List<string>();
			lTimed.OnUpdate += lPickup => lEvents.Add( "update" );
			lTimed.OnTimeEnd += lPickup => lEvents.Add( "time end" );
			lTimed.OnFinish += lPickup => lEvents.Add( "finish" );
			lTimed.OnDestroy += lPickup => lEvents.Add( "destroy" );

			lTimed.AddTime( 1f );
			Assert.Equal( 3f, lTimed.Duration );
			lTimed.Reset( 1f );
			Assert.Equal( 1f, lTimed.TimeLeft );
			lTimed.ExtraTime( 0.5f );
			Assert.Equal( 2.5f, lTimed.TimeLeft );
			lTimed.ExtraTime( 0.5f );
			Assert.Equal( 3f, lTimed.TimeLeft );

			// ScaleCooldown(0.5) turns Timed's 1s cooldown into 0.5s. The coin's cooldown is
			// stopped, so the coin is gone after one frame, while Timed is gone only after two
			// more.
			lTimed.ScaleCooldown( 0.5f );
			lCoin.StopCooldown();
			lTimed.End();
			lCoin.End();
			Scene.Frame( lManager );
			Assert.False( lManager.HasActivePickup( typeof(Coin) ) );
			Assert.Equal( 0f, lTimed.TimeLeft );

			Scene.Frame( lManager, 2 );
			Assert.False( lManager.HasActivePickup( typeof(Timed) ) );
			// OnFinish is expected before OnTimeEnd, and OnDestroy last, once the cooldown is
			// over.
			Assert.Equal( new[] { "finish", "time end", "update", "destroy" }, lEvents );
		}
	}
}
