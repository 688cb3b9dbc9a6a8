/*
 * Holds the configured pickups and builds one shared particle instance per definition at Start. It
 * also keeps at most one active pickup per definition type. Each frame it ticks the active pickups
 * and tests the registered world models for collection. A collected model goes through OnPickup,
 * which runs the definition's hook, then ActivatePickup (create, extend or restart), then the
 * active pickup's and the model's OnPickup. Registering or releasing a model during that update is
 * queued and applied afterwards. Upgrade levels per definition type are read lazily from
 * PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using BrivaRo.DesignPatterns.ServiceLocators;
using UnityEngine;


namespace BrivaRo.PickupManager
{
	public class FFPickupManager : MonoBehaviour
	{
		/// <summary>
		/// Represents the pickup data for this game instance. This includes things with direct reference to prefabs.
		/// </summary>
		[SerializeField] 
		protected FFPickupData[] _pickups;				
		
		/// <summary>
		/// Particle effects are created in single instance and parented under this object (optional)~
		/// </summary>
		[SerializeField] 
		private Transform _attachParticlesTo;			

		/// <summary>
		/// May want to offset pickups to allow for particle effect that extend below pickups
		/// </summary>
		[SerializeField] 
		protected float _pickupYOffset = 0.75f;

		[SerializeField] 
		private Vector3 m_PickupEffectOffset = Vector3.zero;

		/// <summary>
		/// While m_IsUpdatingPickups is set, changes to m_ActiveCollection go into the two pending
		/// lists, so the collection is never modified while it is being iterated.
		/// </summary>
		protected List< FFPickupModel > m_ActiveCollection = new List< FFPickupModel > ( 64 );
		protected List< FFPickupModel > m_PendingRegister = new List< FFPickupModel > ( 64 );
		protected List< FFPickupModel > m_PendingRelease = new List< FFPickupModel > ( 64 );

		protected float m_LastPickupTime;
		protected float m_Pitch = 1f;
		
		protected bool m_IsUpdatingPickups;

		/// <summary>
		/// Created in Start, so any method that uses it must run after Start.
		/// </summary>
		protected List< FFActivePickup > _activePickups;
		protected Bounds m_CollisionBounds;

		/// <summary>
		/// Maps each definition's runtime type to its current upgrade index; built by
		/// PreparePickups.
		/// </summary>
		protected Dictionary<Type, int> m_Upgrades = new Dictionary<Type, int>();

		public delegate void FFPickupStateChangedDelegate( FFActivePickup pPickup, bool pEnabled );
        public event Action<FFActivePickup> PickupCooldownComplete;
		public event Action<FFActivePickup> PickupComplete;

		public event FFPickupStateChangedDelegate OnPickupStateChanged;
		//======================================================================
		// Public Methods
		//======================================================================

		public float PickupYOffset { get { return _pickupYOffset; } }
		
		/// <summary>
		/// For each definition, the effect is looked up on the instance root, then on its children.
		/// The position offset is applied only to the pickup effect, not to the looping effect.
		/// </summary>
		protected virtual void Start()
		{
			// Create particle effects - shared between instances of pickups
			for( int ii = 0 ; ii < _pickups.Length ; ++ii )
			{
				if( _pickups[ii].DataReference.m_EffectOnPickedUp != null )
				{
					var tempGo = Instantiate( _pickups[ii].DataReference.m_EffectOnPickedUp );
					Generic.ObjectAttach( tempGo.transform, _attachParticlesTo );
					_pickups[ii].PickupEffect = tempGo.GetComponent<ParticleSystem>();
					if (_pickups[ii].PickupEffect == null)
					{
						_pickups[ii].PickupEffect = tempGo.GetComponentInChildren<ParticleSystem>();
					}
					_pickups[ii].PickupEffect.gameObject.transform.position +=  m_PickupEffectOffset;
				}

				if( _pickups[ii].DataReference.m_EffectLooping != null )
				{
	                var tempGo = Instantiate( _pickups[ii].DataReference.m_EffectLooping );
					Generic.ObjectAttach( tempGo.transform, _attachParticlesTo );
					_pickups[ii].PickupLoopingEffect = tempGo.GetComponent<ParticleSystem>();
					if ( _pickups[ii].PickupLoopingEffect == null)
					{
						_pickups[ii].PickupLoopingEffect = tempGo.GetComponentInChildren<ParticleSystem>();
					}
				}
			}

			_activePickups = new List<FFActivePickup>();
		}
		
		// Grab pickup based on current active pickups and behaviors
		public FFActivePickup GetActivePickup( Type type ) 
		{
			// Matches the exact runtime type, so a subclass of the requested type does not match;
			// the first match wins.
			for( int ii = 0 ; ii < _activePickups.Count ; ++ii)
			{
				if( _activePickups[ii].IsTypeOf(type) )
				{
					return _activePickups[ii];
				}
			}
			return null;
		}
		
		public bool HasActivePickup( Type type )
		{
			for( int ii = 0 ; ii < _activePickups.Count ; ++ii)
			{
				if( _activePickups[ii].IsTypeOf(type) )
				{
					return true;
				}
			}
			return false;
		}
		
		// Get pickup data from game instance
		public FFPickupData GetPickup( Type type )
		{
			for( int ii = 0 ; ii < _pickups.Length ; ++ii )
			{
				if( _pickups[ii].DataReference.GetType() == type )
				{
					return _pickups[ii];
				}
			}
			return null;
		}

		public virtual int GetPickupUpgrade( Type lPickupType ) 
		{ 
			// Built on first use. A type with no configured entry makes the dictionary lookup
			// throw KeyNotFoundException.
			if( m_Upgrades == null || m_Upgrades.Count == 0 )
            {
				PreparePickups();
			}
			return m_Upgrades[lPickupType]; 
		}

		// Find pickup from tag
		public FFPickupData FindPickupFromTag( string lTag )
		{
			for( int ii = 0; ii < _pickups.Length; ++ii )
			{
				if( _pickups[ii].DataReference.Name == lTag )
				{
					return _pickups[ii];
				}
			}
			
			return null;
		}
		
		// Call this once the game starts
		public virtual void PreparePickups()
		{
			// Outside play mode, every index stays 0. Two entries with the same definition type
			// make Dictionary.Add throw.
			m_Upgrades = new Dictionary<Type, int>();
			
			var lIndex = 0;

			for( int ii = 0; ii < _pickups.Length; ++ii )
			{
                if (Application.isPlaying)
                {
					lIndex = GetUpgradeLevelFromStorage(_pickups[ii]);
                }

                // A missing origin is only logged; the entry still gets an upgrade index.
                if ( _pickups[ii].CollectionOrigin == null)
                {
					Debug.LogError("Expected Collection origin to be non-null for pickup at index: " + ii, gameObject );
                }

				m_Upgrades.Add(_pickups[ii].DataReference.GetType(), lIndex);
            }
		}

		protected virtual int GetUpgradeLevelFromStorage( FFPickupData pickup )
        {
			// For example, a definition named "Magnet" reads "Upgrade_Magnet"; a missing key means
			// level 0.
			var dataKey = string.Format( "Upgrade_{0}", pickup.DataReference.Name );

			if ( PlayerPrefs.HasKey(dataKey) )
			{
				return PlayerPrefs.GetInt(dataKey);
			}

			return 0;
        }

		public void PausePickup( Type lPickupType, bool lPaused )
		{
			if(_activePickups.Count > 0)
			{
				// Only the first match, found from the end of the list, is paused.
				for( int ii = _activePickups.Count - 1 ; ii >= 0 ; --ii)
				{
					if(_activePickups[ii].GetPickupType() == lPickupType)
					{
						_activePickups[ii].Pause(lPaused);
						return;
					}
				}
			}
		}
		
		public void PausePickups ( bool lPause )
		{
			if(_activePickups.Count > 0)
			{
				for( int ii = 0 ; ii < _activePickups.Count ; ii++)
				{
					_activePickups[ii].Pause( lPause );
				}
			}
		}
		
		public virtual void ClearPickups()
		{
			if(_activePickups.Count > 0)
			{
				// Iterates backwards because CleanupPickup removes the current element. Each
				// pickup loses its cooldown, finishes if needed, and fires the state-changed and
				// cooldown-complete events.
				for( int ii = _activePickups.Count - 1 ; ii >= 0  ; ii--)
				{
					_activePickups[ii].StopCooldown();
                    _activePickups[ii].Destroy();
					CleanupPickup( _activePickups[ii] );
				}
			}
		}

		public void NotifyPickupComplete( FFActivePickup pickup ) 
		{ 
			if( PickupComplete != null )
            {
				PickupComplete( pickup ); 
			}
        }
		
		protected void CleanupPickup( FFActivePickup lHandler )
		{
			// The order here is: state change (false), then cooldown-complete, then removal from
			// the active list.
			if( OnPickupStateChanged != null )
			{
				OnPickupStateChanged( lHandler, false );
			}

            if (PickupCooldownComplete != null)
            {
                PickupCooldownComplete( lHandler );
            }

			_activePickups.Remove( lHandler );
        }
		
		public bool PickupPaused( Type lPickupType )
		{
			if( _activePickups.Count > 0 )
			{
				for( int ii = _activePickups.Count -1 ; ii >= 0 ; ii-- )
				{
					if(_activePickups[ii].GetPickupType() == lPickupType)
					{
						return _activePickups[ii].IsPaused();
					}
				}
			}
			return false;
		}
		
		// Called by system that interpertates input and picks up the pickup
		public virtual FFActivePickup OnPickup( FFPickupModel lPickupModel, Type pickupType, bool lPlayEffect )
		{
			// Returns null without activating anything when the type has no configured entry.
			var lPickup = GetPickup( pickupType );

			if( lPickup == null )
			{
				return null;
			}
			lPickup.DataReference.OnPickup( lPlayEffect );
			
			var lActivePickup = ActivatePickup( lPickup );
			DebugUtil.Assert( lActivePickup != null );

			// Update the newely activated pickup
			lActivePickup.OnPickup( lPickupModel, lPlayEffect );

			// Allow the pickup model to update it's state
			// ReSharper disable once CompareNonConstrainedGenericWithNull
			if( lPickupModel != null )
			{
				lPickupModel.OnPickup();
			}
			
			return lActivePickup;
		}
		
		/// <summary>
		/// Keeps one entry per definition type. Example with 5 s left and an upgrade duration of
		/// 10: m_AddTime gives 15 s, otherwise Reset gives 10 s. An existing entry's cooldown is
		/// never refilled, so a pickup reset during its cooldown runs its duration again with
		/// whatever cooldown remains.
		/// </summary>
		public FFActivePickup ActivatePickup( FFPickupData lPickup )
		{
			FFActivePickup lActivePickup = null;
			
			// Get existing pickup
			if(_activePickups.Count > 0)
			{
				for( int ii = 0 ; ii < _activePickups.Count ; ++ii)
				{
					if(_activePickups[ii].GetPickupType() == lPickup.DataReference.GetType())
					{
						lActivePickup = _activePickups[ii];
						break;
					}
				}
			}
			
			// Get active level
			FFPickupDefinitionUpgradeBase currLevel = lPickup.DataReference.GetCurrentUpgradeLevel();
		
			// Create new pickup handler
			if(lActivePickup == null)
			{
				lActivePickup = new FFActivePickup( lPickup.DataReference, currLevel.m_Duration, currLevel.m_CoolDown );
				_activePickups.Add(lActivePickup);
			}
			else if( lPickup.DataReference.m_AddTime )
			{
				lActivePickup.AddTime( currLevel.m_Duration );
			}
			else // Relaunching the pickup
			{
				lActivePickup.Reset( currLevel.m_Duration );
			}
			// Notify UI if needed
			if(OnPickupStateChanged != null)
			{
            	OnPickupStateChanged( lActivePickup, true );
			}

			return lActivePickup;
		}
		
		public void CollectionRegisterPickup( FFPickupModel lPickupModel )
		{
			// OnPickup and model callbacks can run during UpdatePickups, so a register at that
			// time is queued.
			if( m_IsUpdatingPickups )
            {
				m_PendingRegister.Add( lPickupModel );
				return;
			}
			// Inserted at the front; UpdateCollection walks from the end, so new models are
			// checked last.
			m_ActiveCollection.Insert( 0, lPickupModel );
		}
		
		public void CollectionReleasePickup( FFPickupModel lPickupModel )
		{
			if( m_IsUpdatingPickups )
			{
				m_PendingRelease.Add( lPickupModel );
				return;
			}
			m_ActiveCollection.Remove( lPickupModel ); 
		}

		protected virtual void Update ()
		{
			UpdatePickups();
		}
		
		public void UpdatePickups()
		{
			// Set before the ticks so that any registration or release they cause is queued.
			m_IsUpdatingPickups = true;
			if(_activePickups.Count > 0)
			{
				// Iterates backwards because CleanupPickup removes the element at ii.
				for(int ii = _activePickups.Count - 1 ; ii >= 0 ; --ii)
				{
					// If we failed to update the handler clean it up
					if(!_activePickups[ii].Update())
					{
						CleanupPickup( _activePickups[ii] );
					}
				}
			}
			UpdateCollection ();
			
			m_IsUpdatingPickups = false;
			
			// Releases are replayed before registrations, so a model released and registered in
			// the same frame stays registered. The flag is already cleared, so these calls change
			// the list directly.
			for( int ii = 0 ; ii < m_PendingRelease.Count ; ++ii )
			{
				CollectionReleasePickup( m_PendingRelease[ii] );
			}
			
			for( int ii = 0 ; ii < m_PendingRegister.Count ; ++ii )
			{
				CollectionRegisterPickup( m_PendingRegister[ii] );
			}
			
			m_PendingRelease.Clear();
			m_PendingRegister.Clear();
		}
		
		private void UpdateCollection()
		{
			// Update Collection
			if(m_ActiveCollection.Count > 0)
			{
				for( int ii = m_ActiveCollection.Count - 1 ; ii >= 0 ; ii-- )
				{
					// Cleanup any destroyed pickups
					if( !m_ActiveCollection[ii] )
					{
						// Unity's bool conversion treats destroyed objects as false, so stale
						// entries are dropped here.
						Debug.Log("[Pickups] Removed destroyed 'static' pickup");
						m_ActiveCollection.RemoveAt( ii );
						continue;
					}


					FFPickupModel lPickupModel = m_ActiveCollection[ii];
					var lPickupData = GetPickup( lPickupModel.ModelType.GetType() );

					// Bounds.extents is a half-size, so the default m_Size of (0.65, 1.5, 1.5)
					// gives a 1.3 × 3 × 3 box centred on the entry's CollectionOrigin.
					m_CollisionBounds.extents = lPickupData.DataReference.m_Size;
					m_CollisionBounds.center = lPickupData.CollectionOrigin.position;
					// A model inside the box that allows pickup is collected with effects; any
					// other model gets OnPickupUpdate through SendMessage, which ignores models
					// without a receiver.
					if( lPickupModel.CanPickup() && m_CollisionBounds.Contains (lPickupModel.m_CachedTransform.position) )
					{
						OnPickup( lPickupModel, lPickupModel.ModelType.GetType(), true );
					}
					else
					{
						lPickupModel.SendMessage( "OnPickupUpdate", SendMessageOptions.DontRequireReceiver );
					}	
				}
			}
		}
	}
}
