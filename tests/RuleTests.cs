/*
 * Checks the rules under the jobs on a fresh Scene with 0.25s frames. It covers the rising pickup
 * pitch, reuse of pooled audio sources, and what a repeat pickup does to time. It also covers time
 * ending with or without a cooldown, collection changes made during an update, how upgrade levels
 * are chosen and scaled, and the service locator finding a replacement manager.
 */
using System;
using System.Collections.Generic;
using BrivaRo.DesignPatterns.ServiceLocators;
using UnityEngine;
using Xunit;

namespace BrivaRo.PickupManager.Tests
{
	/// <summary>
	/// The rules and error paths that the jobs rest on
	/// </summary>
	public class RuleTests
	{
		public RuleTests()
		{
			Scene.Reset();
		}

		[Fact]
		public void PitchRisesWithinASecondUpTo1_2AndResetsAfter()
		{
			var lCoin = Scene.Define<Coin>( 0f, 0f );
			lCoin.m_PitchChange = true;
			var lManager = Scene.Start( lCoin );

			// Within 1s of the last pickup the pitch rises by 0.01 per pickup: 1, then 1.01.
			// Thirty more would reach 1.31 but stop at 1.2, and after a 1s gap it returns to 1.
			// The source follows because the Pitch setter also sets the source played last.
			lManager.OnPickup( null, typeof(Coin), true );
			Assert.Equal( 1f, lCoin.Pitch );
			Time.realtimeSinceStartup += 0.5f;
			lManager.OnPickup( null, typeof(Coin), true );
			Assert.Equal( 1.01f, lCoin.Pitch, 4 );
			Assert.Equal( 1.01f, UnityEngine.Object.FindObjectOfType<AudioSource>().pitch, 4 );

			for( int ii = 0; ii < 30; ++ii )
			{
				lManager.OnPickup( null, typeof(Coin), true );
			}
			Assert.Equal( 1.2f, lCoin.Pitch );

			Time.realtimeSinceStartup += 1f;
			lManager.OnPickup( null, typeof(Coin), true );
			Assert.Equal( 1f, lCoin.Pitch );
		}

		[Fact]
		public void APlayingSoundMakesTheNextTakeAnotherSource()
		{
			var lSound = Scene.Define<Coin>( 0f, 0f ).m_AudioOnPickedUp;

			// The clip is 0.5s long, so the first source is still playing at the second call and a
			// new one is added. A second later both have ended, and Find returns the first free
			// source in pool order: the first one.
			var lFirst = lSound.PlayClip();
			Assert.NotSame( lFirst, lSound.PlayClip() );
			Time.realtimeSinceStartup += 1f;
			Assert.Same( lFirst, lSound.PlayClip() );
		}

		[Fact]
		public void ASecondPickupAddsTimeOrResets()
		{
			var lCoin = Scene.Define<Coin>( 2f, 0f );
			lCoin.m_AddTime = true;
			lCoin.m_Collect = true;
			var lManager = Scene.Start( Scene.Define<Timed>( 2f, 0f ), lCoin );
			// Timed has no m_AddTime, so a repeat returns the same instance reset to 2s. The coin
			// has 1.75s left after one frame and gains its 2s duration, giving 3.75 for both
			// TimeLeft and Duration.
			var lReset = lManager.OnPickup( null, typeof(Timed), false );
			var lAdded = lManager.OnPickup( null, typeof(Coin), true );
			Scene.Frame( lManager );

			Assert.Same( lReset, lManager.OnPickup( null, typeof(Timed), false ) );
			Assert.Equal( 2f, lReset.TimeLeft );
			lManager.OnPickup( null, typeof(Coin), false );
			Assert.Equal( 3.75f, lAdded.TimeLeft );
			Assert.Equal( 3.75f, lAdded.Duration );

			// A collect pickup starts no looping sound or effect
			Time.realtimeSinceStartup += 1f;
			Scene.Frame( lManager );
			Assert.False( UnityEngine.Object.FindObjectOfType<AudioSource>().isPlaying );
			Assert.False( lManager.GetPickup( typeof(Coin) ).PickupLoopingEffect.isPlaying );
		}

		[Fact]
		public void TimeEndsInACooldownOrAtOnce()
		{
			// Both times last one frame. The coin has no cooldown, so it completes, turns off and
			// cools in that frame. Timed completes but stays active with its sound and looping
			// effect stopped, and its 0.5s cooldown ends in the third frame.
			var lManager = Scene.Start( Scene.Define<Timed>( 0.25f, 0.5f ), Scene.Define<Coin>( 0.25f, 0f ) );
			var lEvents = new List<string>();
			lManager.PickupComplete += lPickup => lEvents.Add( lPickup.GetPickupType().Name + " complete" );
			lManager.OnPickupStateChanged += ( lPickup, lEnabled ) => lEvents.Add( lPickup.GetPickupType().Name + ( lEnabled ? " on" : " off" ) );
			lManager.PickupCooldownComplete += lPickup => lEvents.Add( lPickup.GetPickupType().Name + " cooled" );
			lManager.OnPickup( null, typeof(Timed), true );
			lManager.OnPickup( null, typeof(Coin), false );
			var lSource = UnityEngine.Object.FindObjectOfType<AudioSource>();

			Scene.Frame( lManager );
			Assert.Equal( new[] { "Timed on", "Coin on", "Coin complete", "Coin off", "Coin cooled", "Timed complete" }, lEvents );
			Assert.True( lManager.HasActivePickup( typeof(Timed) ) );
			Assert.False( lSource.isPlaying );
			Assert.False( lManager.GetPickup( typeof(Timed) ).PickupLoopingEffect.isPlaying );

			Scene.Frame( lManager );
			Assert.Equal( 6, lEvents.Count );
			Scene.Frame( lManager );
			Assert.Equal( new[] { "Timed off", "Timed cooled" }, lEvents.GetRange( lEvents.Count - 2, 2 ) );
			Assert.False( lManager.HasActivePickup( typeof(Timed) ) );
		}

		[Fact]
		public void CollectionChangesWaitUntilTheUpdateEnds()
		{
			var lTimed = Scene.Define<Timed>( 2f, 0f );
			var lManager = Scene.Start( lTimed );
			var lReleased = Scene.Model( lTimed, 5f );
			var lRegistered = Scene.Model( lTimed, 5f );
			lManager.CollectionRegisterPickup( lReleased );
			// The release and register happen inside OnUpdate during the first frame. The released
			// model still gets that frame's update and the new one gets none; the swap shows in
			// the second frame.
			lManager.OnPickup( null, typeof(Timed), false ).OnUpdate += lPickup =>
			{
				lManager.CollectionReleasePickup( lReleased );
				lManager.CollectionRegisterPickup( lRegistered );
			};

			Scene.Frame( lManager );
			Assert.Equal( 1, lReleased.m_Updates );
			Assert.Equal( 0, lRegistered.m_Updates );

			Scene.Frame( lManager );
			Assert.Equal( 1, lReleased.m_Updates );
			Assert.Equal( 1, lRegistered.m_Updates );
		}

		[Fact]
		public void UpgradeLevelRules()
		{
			var lTimed = Scene.Define<Timed>( 2f, 0f );
			lTimed.Name = "NotPlaying";
			lTimed.upgradeLevel = new[] { lTimed.upgradeLevel[0], new FFPickupDefinitionUpgradeBase { m_Duration = 5f } };
			PlayerPrefs.SetInt( "Upgrade_NotPlaying", 1 );
			// With isPlaying false, the saved level 1 is expected to be ignored, giving 0; the
			// null origin is logged by its index.
			Application.isPlaying = false;
			var lManager = Scene.Build( lTimed );
			lManager.GetPickup( typeof(Timed) ).CollectionOrigin = null;

			var lLog = Scene.Logged( () => Assert.Equal( 0, lManager.GetPickupUpgrade( typeof(Timed) ) ) );
			Assert.Contains( "Expected Collection origin to be non-null for pickup at index: 0", lLog );

			Assert.Contains( "Assert Failed", Scene.Logged( () => Assert.ThrowsAny<Exception>( () => lTimed.GetUpgradeLevelAt( 2 ) ) ) );

			lTimed.SetDurationFromBase( 3f );
			Assert.Equal( 3f, lTimed.GetUpgradeLevelAt( 0 ).m_Duration );
			Assert.Equal( 6f, lTimed.GetUpgradeLevelAt( 1 ).m_Duration );
		}

		[Fact]
		public void ServiceLocatorFindsTheManagerThatReplacesADestroyedOne()
		{
			var lOld = Scene.Start( Scene.Define<Timed>( 2f, 0f ) );
			Assert.Same( lOld, ServiceLocator.Instance.GetService<FFPickupManager>() );

			// The locator has cached the old manager. Once destroyed, it fails the implicit bool
			// check, so FindObjectOfType is asked again and finds the new one.
			UnityEngine.Object.Destroy( lOld.gameObject );
			var lNew = Scene.Start( Scene.Define<Timed>( 2f, 0f ) );
			Assert.Same( lNew, ServiceLocator.EditorInstance.GetService<FFPickupManager>() );
		}
	}
}
