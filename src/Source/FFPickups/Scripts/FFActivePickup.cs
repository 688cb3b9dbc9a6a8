/*
 * Tracks one running pickup through two phases: a countdown of its duration, then a countdown of
 * its cooldown. FFPickupManager calls Update once per frame and removes the pickup from its list
 * when Update returns false. OnPickup starts the pickup sound and the shared particle systems held
 * in the manager's FFPickupData. Finish stops them and reports completion to the manager. Events
 * fire on each live frame (OnUpdate), when the duration runs out (OnTimeEnd), when the effects
 * stop (OnFinish), and just before Destroy drops every listener (OnDestroy).
 */
using BrivaRo.DesignPatterns.ServiceLocators;
using UnityEngine;

namespace BrivaRo.PickupManager
{
	public class FFActivePickup
	{
		public event System.Action<FFActivePickup> OnUpdate;
		public event System.Action<FFActivePickup> OnTimeEnd;
		public event System.Action<FFActivePickup> OnDestroy;
		public event System.Action<FFActivePickup> OnFinish;

		/// <summary>
		///  Cached reference to the pickup definition that this pickup model is based off of.
		/// </summary>
		private FFPickupDefinition _pickupDef;

		private AudioSource m_SoundEffect;
		private AudioPoolClip m_LoopingSound;
		private ParticleSystem m_EffectLooping;
		private float m_TimeLeft;
		private float m_MaxTime;
		private float m_Volume = 1f;
		private bool m_Paused;
		private bool m_Finished;
		private float m_Cooldown;

		public float Duration { get { return m_MaxTime; } }

		public float TimeLeft { get { return m_TimeLeft; } }

		public FFPickupModel ParentObject { get; private set; }

		/// <summary>
		/// Duration and time left start out equal; only AddTime can later raise the duration.
		/// </summary>
		public FFActivePickup( FFPickupDefinition lPickupDef, float lTime, float lCooldown )
		{
			m_Cooldown = lCooldown;
			m_MaxTime = m_TimeLeft = lTime;
			_pickupDef = lPickupDef;
		}

		/// <summary>
		/// Determines if pickupType is of a certain pickup type
		/// </summary>
		public bool IsTypeOf( System.Type pickupType ) { return _pickupDef.GetType() == pickupType; }

		/// <summary>
		/// Gets the pickup definition
		/// </summary>
		public FFPickupDefinition GetPickupDefinition() { return _pickupDef; }

		/// <summary>
		///  Gets the type of the pickup definition
		/// </summary>
		public System.Type GetPickupType() { return _pickupDef.GetType(); }



		public void OnPickup( FFPickupModel lPickupModel, bool lPlayEffect )
		{
			FFPickupData data = ServiceLocator.Instance.GetService<FFPickupManager>().GetPickup( GetPickupType() );

			ParentObject = lPickupModel;

			AudioSource audioSrc = null;

			if(lPlayEffect && _pickupDef.m_AudioOnPickedUp != null)
			{
				if(_pickupDef.m_PitchChange)
				{
					// Pitch and LastPickupTime live on the definition asset, so every pickup of
					// that definition shares the ramp. Each pickup within one real second of the
					// last one adds 0.01 to the pitch, up to 1.2; for example, twenty quick
					// pickups go from 1.0 to 1.2. A longer gap resets the pitch to 1.
					if(Time.realtimeSinceStartup - _pickupDef.LastPickupTime < 1f)
					{
						_pickupDef.Pitch += 0.01f;
						_pickupDef.Pitch = Mathf.Clamp( _pickupDef.Pitch, 1f, 1.2f ); 
					} 
					else 
					{
						_pickupDef.Pitch = 1f;
					}

					audioSrc = _pickupDef.m_AudioOnPickedUp.PlayClip(); 
					_pickupDef.m_AudioOnPickedUp.Pitch = _pickupDef.Pitch;
					_pickupDef.LastPickupTime = Time.realtimeSinceStartup;
				}
				else
				{
					audioSrc = _pickupDef.m_AudioOnPickedUp.PlayClip(); 
				}
			}

			ParticleSystem pickupEffect = data.PickupEffect;
			if(lPlayEffect && pickupEffect != null)
			{
				// The particle system is one instance shared per definition, so a second pickup
				// while it plays stops it and plays it again from the start.
				if(!pickupEffect.isPlaying)
				{
					pickupEffect.gameObject.SetActive(true);
					pickupEffect.Play();
				}
				else
				{
					pickupEffect.Stop();
					pickupEffect.Play();
				}
			}

			FFPickupDefinitionUpgradeBase lUpgrade = _pickupDef.GetCurrentUpgradeLevel();
			// Only timed pickups (not collect-type, with an upgrade duration above zero) get a
			// looping sound and a looping effect.
			if(!_pickupDef.m_Collect && lUpgrade.m_Duration > 0) 
			{
				// The loop reuses the AudioSource that played the pickup sound, so it needs that
				// sound to have played. Once the one-shot clip ends, Update switches the source to
				// the loop clip.
				if(_pickupDef.m_AudioLoop != null && audioSrc != null)
				{
					m_LoopingSound = _pickupDef.m_AudioLoop;
					// A source still held from an earlier trigger is stopped so only one is kept.
					// If Finish already ran, it stopped that source.
					if(m_SoundEffect != null && !m_Finished)
						m_SoundEffect.Stop();
					m_SoundEffect = audioSrc;
				}

				ParticleSystem loopingEffect = data.PickupLoopingEffect;
				if(loopingEffect != null)
				{
					m_EffectLooping = loopingEffect;
					m_EffectLooping.Play();
				}
			}
			// Cleared so a pickup triggered again can be finished again later.
			m_Finished = false;
		}

		/// <summary>
		/// Returns true while the pickup is in its duration or cooldown phase. Returning false
		/// tells the manager to clean it up; by then the pickup has either been destroyed or both
		/// timers were already zero.
		/// </summary>
		public bool Update()
		{
			if(m_TimeLeft > 0.0f)
			{
				//audio loop start playing
				if(!m_Paused && _pickupDef.m_AudioLoop != null && m_SoundEffect != null && !m_SoundEffect.isPlaying)
				{ 
					// Turns the finished one-shot source into a loop at pitch 1 and resets
					// m_Volume to the loop's volume, which also restarts the fade.
					m_SoundEffect.pitch = 1f;
					m_SoundEffect.loop = true;
					m_SoundEffect.volume = m_Volume = _pickupDef.m_AudioLoop.m_Volume;
					m_SoundEffect.clip = _pickupDef.m_AudioLoop.m_Clip;
					m_SoundEffect.Play();
				}


				if(!m_Paused)
					m_TimeLeft -= Time.deltaTime;

				if(m_SoundEffect != null)
				{    //fade out sound at end
					// In the last second, volume drops by one per second. With a loop volume of 1,
					// it reaches about 0 as the time runs out. Multiplying by timeScale mutes the
					// sound while the game's time scale is 0.
					if(m_TimeLeft <= 1f)
						m_Volume -= Time.deltaTime;
					m_SoundEffect.volume = m_Volume * Time.timeScale;	//adjust for time scale
				}

				if(m_TimeLeft <= 0)
				{
					return TimeEnd();
				}
				else
				{
					if(OnUpdate != null)
					{
						OnUpdate(this);
					}
					return true;
				}
			}
			else if(m_Cooldown > 0.0f)
			{
				// The cooldown ignores pause and counts down with scaled frame time.
				m_Cooldown -= Time.deltaTime;

				if(m_Cooldown <= 0f)
				{
					Destroy();
					return false;
				}
				else
				{
					if(OnUpdate != null)
					{
						OnUpdate(this);
					}
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Runs either when the time ends with a cooldown still to go, or from Destroy. m_Finished
		/// stops Destroy from running it a second time.
		/// </summary>
		public void Finish()
		{
			m_Finished = true;
			if(OnFinish != null)
			{
				OnFinish(this);
			}
			ServiceLocator.Instance.GetService<FFPickupManager>().NotifyPickupComplete( this );
			
			if(m_SoundEffect != null)
			{
				m_SoundEffect.Stop();
			}

			if(m_EffectLooping != null)
			{
				m_EffectLooping.Stop();
				m_EffectLooping.Clear();
			}


		}

		/// <summary>
		/// Does not remove the pickup from the manager's list; the caller does that, through a
		/// false return from Update or through ClearPickups.
		/// </summary>
		public void Destroy()
		{
			if(!m_Finished)
				Finish();
			if(OnDestroy != null)
			{
				OnDestroy(this);
			}
			ClearEventListeners();
		}

		private void ClearEventListeners()
		{
			OnDestroy 	= null;
			OnUpdate	= null;
			OnTimeEnd 	= null;
			OnFinish 	= null;
		}

		/// <summary>
		/// With a cooldown left, the pickup finishes but stays alive (returns true), so later
		/// Updates run the cooldown branch. Without one, OnTimeEnd fires before Destroy clears the
		/// listeners.
		/// </summary>
		private bool TimeEnd()
		{
			if( m_Cooldown > 0 )
			{
				// Setting the time to exactly 0 makes the next Update skip the duration branch.
				m_TimeLeft = 0;
				Finish();
				if( OnTimeEnd != null )
				{
					OnTimeEnd( this );
				}
			}
			else
			{
				if( OnTimeEnd != null )
				{
					OnTimeEnd( this );
				}
				Destroy();
				return false;
			}
			return true;
		}

		public void End()
		{
			// Half a frame left means the next unpaused Update takes it to zero or below, so the
			// pickup ends through the usual TimeEnd path.
			m_TimeLeft = Time.deltaTime/2;
		}

		/// <summary>
		/// Leaves Duration and the remaining cooldown unchanged.
		/// </summary>
		public void Reset( float lTime )
		{
			m_TimeLeft = lTime;
		}

		/// <summary>
		/// Example: 3 s left plus 10 s added, with a Duration of 10, gives a TimeLeft and Duration
		/// of 13.
		/// </summary>
		public void AddTime( float lAddedTime )
		{
			m_TimeLeft += lAddedTime;
			if( m_TimeLeft > m_MaxTime )
			{
				m_MaxTime = m_TimeLeft;
			}
		}

		/// <summary>
		/// Pausing freezes only the duration countdown; the cooldown keeps running. Resuming
		/// restarts the sound and looping effect only while time remains.
		/// </summary>
		public void Pause( bool lPause )
		{
			m_Paused = lPause;
			if(lPause)
			{
				if( m_SoundEffect != null && m_SoundEffect.isPlaying )
				{
					m_SoundEffect.Pause();
				}

				if(m_EffectLooping != null)
				{
					m_EffectLooping.Stop();
					m_EffectLooping.Clear();
				}
			}
			else if(m_TimeLeft > 0.0f)
			{
				if(m_SoundEffect != null)
				{
					m_SoundEffect.Play();
				}

				if(m_EffectLooping != null)
				{
					m_EffectLooping.Play();
				}
			}
		}
		public bool IsPaused(){return m_Paused;}

		/// <summary>
		/// lPercent is a fraction of Duration, capped at Duration. Example: 0.25 with a Duration of
		/// 8 adds 2 s.
		/// </summary>
		public void ExtraTime( float lPercent )
		{
			m_TimeLeft += lPercent * m_MaxTime;
			if(m_TimeLeft > m_MaxTime)
			{
				m_TimeLeft = m_MaxTime;
			}
		}

		public void StopCooldown()
		{
			m_Cooldown = 0;
		}
		/// <summary>
		/// Scales only the cooldown still remaining; for example, 0.5 halves it.
		/// </summary>
		public void ScaleCooldown( float cooldownScale )
		{
			m_Cooldown *= cooldownScale;
		}
	}
}
