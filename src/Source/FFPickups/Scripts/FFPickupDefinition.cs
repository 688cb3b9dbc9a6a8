using System;
using System.Diagnostics.CodeAnalysis;

using BrivaRo.DesignPatterns.ServiceLocators;
using UnityEngine;

namespace BrivaRo.PickupManager
{
	/// <summary>
	/// The main class that will be accessed when creating new pickups. Holds note only properties but static properties that will not change between different levels (ie who what graphical affect to use) lives
	/// here.
	/// </summary>
	[SuppressMessage( "Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling" , Justification = "Required to build an editor interface")]
	public abstract class FFPickupDefinition : ScriptableObject
	{
		/// <summary>
		/// Used for debugging, can be used for saving data.
		/// </summary>
		[Header("~ Core ~")]
		public string Name;

		/// <summary>
		/// Pickup info for each upgrade level
		/// </summary>
		public FFPickupDefinitionUpgradeBase[] upgradeLevel;


		#region Gameplay

		[Header("~ Gameplay ~")]

		/// <summary>
		/// Collect can always be used, so no need use any cooldowns
		/// </summary>
		public bool m_Collect;
		/// <summary>
		/// When a pickup of this type is already active, picking up another adds its duration
		/// instead of restarting the timer.
		/// </summary>
		public bool m_AddTime;

		/// <summary>
		/// Size of the collision extents for this object
		/// </summary>
		[Tooltip("Size of the collision extents for this object")]
		public Vector3 m_Size = new Vector3(0.65f,1.5f,1.5f);
		#endregion

		#region Effects
		[Header("~ Effects ~")]
		/// <summary>
		/// Add pitch to track last pick up time of that class type 
		/// </summary>
		public bool m_PitchChange;

		public AudioPoolClip m_AudioOnPickedUp;
		/// <summary>
		/// Its clip is swapped into the source returned by m_AudioOnPickedUp, so it only plays if
		/// that clip played too.
		/// </summary>
		public AudioPoolClip m_AudioLoop;
		public GameObject m_EffectOnPickedUp;
		public GameObject m_EffectLooping;
		#endregion

		[Header("- Icon -")]
		public string m_Icon;

		// ReSharper disable InconsistentNaming
		/// <summary>
		/// This should be set from outside this class
		/// </summary>
		public float LastPickupTime { get; set; }

		/// <summary>
		/// Shouldn't be set from anywhere but this class
		/// </summary>
		public float Pitch { get; set; }
		// ReSharper restore InconsistentNaming

		public FFPickupDefinitionUpgradeBase GetCurrentUpgradeLevel()
		{
			// The manager builds its upgrade table on the first query. An index at or past
			// upgradeLevel.Length trips the assert below.
			var lIndex = (ServiceLocator.EditorInstance.GetService<FFPickupManager>().GetPickupUpgrade( GetType() ) );

			DebugUtil.Assert( lIndex < upgradeLevel.Length );

			return upgradeLevel[lIndex];
		}
		public FFPickupDefinitionUpgradeBase GetUpgradeLevelAt(int pUpgradeLevel)
		{
			DebugUtil.Assert( pUpgradeLevel < upgradeLevel.Length );
			return upgradeLevel[pUpgradeLevel];
		}

		/// <summary>
		/// Every level shifts by the same delta, so the gaps between levels are kept. If the base
		/// changes from 5 to 8, a level of 12 becomes 15.
		/// </summary>
		public void SetDurationFromBase( float newBaseDuration )
		{
            float lOldBaseDuration = GetUpgradeLevelAt( 0 ).m_Duration;
            for( int ii = 0; ii < upgradeLevel.Length; ++ii )
			{
				upgradeLevel[ii].m_Duration = upgradeLevel[ii].m_Duration - lOldBaseDuration + newBaseDuration;
            }
        }

		public virtual void OnPickup( bool lPlayEffect ){}
	}

	/// <summary>
	/// Use ONLY public members - visible in the inspector
	/// </summary>
	[Serializable]
	public class FFPickupDefinitionUpgradeBase
	{
		public int m_Value;
		public float m_Duration;
		/// <summary>
		/// Time after the duration ends before the active pickup is destroyed. A value of 0
		/// destroys it as soon as the duration ends.
		/// </summary>
		public float m_CoolDown;
	}
}
