using System.Collections.Generic;
using UnityEngine;

namespace BrivaRo.PickupManager
{
	/// <summary>
	/// A sound asset, played on a free AudioSource of one pool shared by every clip.
	/// </summary>
	public class AudioPoolClip : ScriptableObject
	{
		public AudioClip m_Clip;
		public float m_Volume = 1f;

		private static GameObject s_Pool;
		private static List<AudioSource> s_Sources = new List<AudioSource>();

		private AudioSource m_LastSource;
		private float m_Pitch = 1f;

		/// <summary>
		/// Applies to the source played last and to the sources played next
		/// </summary>
		public float Pitch
		{
			get { return m_Pitch; }
			set
			{
				m_Pitch = value;
				if( m_LastSource != null )
				{
					m_LastSource.pitch = m_Pitch;
				}
			}
		}

		public AudioSource PlayClip()
		{
			// Destroying the pool destroys its sources, so the list is emptied and refilled on the
			// new pool.
			if( !s_Pool )
			{
				s_Pool = new GameObject( "AudioPool" );
				s_Sources.Clear();
			}

			// Any source that has stopped playing is reused; one is added only when all are busy.
			m_LastSource = s_Sources.Find( lSource => !lSource.isPlaying );
			if( m_LastSource == null )
			{
				m_LastSource = s_Pool.AddComponent<AudioSource>();
				s_Sources.Add( m_LastSource );
			}

			m_LastSource.clip = m_Clip;
			m_LastSource.volume = m_Volume;
			m_LastSource.pitch = m_Pitch;
			m_LastSource.loop = false;
			m_LastSource.Play();
			return m_LastSource;
		}
	}
}
