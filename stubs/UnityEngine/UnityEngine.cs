// A plain stand-in for the Unity engine, which cannot run outside Unity. It holds only the members that
// FFPickups, its example and its tests call: a static scene of GameObjects, the messages the engine sends
// (Awake, OnEnable, SendMessage), and a clock that the host (the example, a test) sets frame by frame.
// No rendering, physics or real sound.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		private bool m_Destroyed;

		public string name { get; set; }

		/// <summary>
		/// False once destroyed, as the engine's objects are
		/// </summary>
		public static implicit operator bool( Object lObject )
		{
			// Only this check sees destruction. In this stub, == and != against null compare
			// references, whereas Unity's overloaded == also treats a destroyed object as null.
			return lObject != null && !lObject.m_Destroyed;
		}

		/// <summary>
		/// A GameObject is copied with its components and child objects
		/// </summary>
		public static T Instantiate<T>( T lOriginal ) where T : Object
		{
			return ( lOriginal as GameObject ).Clone() as T;
		}

		/// <summary>
		/// Takes effect at once here, whereas Unity delays destruction until after the current
		/// frame's update loop.
		/// </summary>
		public static void Destroy( Object lObject )
		{
			lObject.m_Destroyed = true;
			var lGameObject = lObject as GameObject;
			if( lGameObject != null )
			{
				GameObject.s_Live.Remove( lGameObject );
				foreach( Object lComponent in lGameObject.m_Components )
				{
					lComponent.m_Destroyed = true;
				}
				foreach( var lChild in lGameObject.transform.m_Children )
				{
					Destroy( lChild.gameObject );
				}
			}
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			foreach( var lGameObject in GameObject.s_Live )
			{
				foreach( var lComponent in lGameObject.m_Components )
				{
					if( lComponent is T )
					{
						return lComponent as T;
					}
				}
			}
			return null;
		}

		internal Object Copy()
		{
			return (Object)MemberwiseClone();
		}
	}

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> s_Live = new List<GameObject>();
		internal readonly List<Component> m_Components = new List<Component>();

		public GameObject( string lName )
		{
			name = lName;
			activeSelf = true;
			s_Live.Add( this );
			transform = AddComponent<Transform>();
		}

		public Transform transform { get; private set; }

		public bool activeSelf { get; private set; }

		/// <summary>
		/// Only sets the flag. Unity also sends OnDisable or OnEnable, and hides inactive objects
		/// from FindObjectOfType and SendMessage; this stub does neither.
		/// </summary>
		public void SetActive( bool lActive )
		{
			activeSelf = lActive;
		}

		/// <summary>
		/// Calls the new component's Awake, then OnEnable, as the engine does
		/// </summary>
		public T AddComponent<T>() where T : Component, new()
		{
			var lComponent = new T();
			lComponent.gameObject = this;
			m_Components.Add( lComponent );
			lComponent.Call( "Awake" );
			lComponent.Call( "OnEnable" );
			return lComponent;
		}

		public T GetComponent<T>() where T : Component
		{
			foreach( var lComponent in m_Components )
			{
				if( lComponent is T )
				{
					return lComponent as T;
				}
			}
			return null;
		}

		public T GetComponentInChildren<T>() where T : Component
		{
			var lFound = GetComponent<T>();
			for( int ii = 0; lFound == null && ii < transform.m_Children.Count; ++ii )
			{
				lFound = transform.m_Children[ii].gameObject.GetComponentInChildren<T>();
			}
			return lFound;
		}

		internal GameObject Clone()
		{
			var lCopy = new GameObject( name );
			lCopy.transform.position = transform.position;
			foreach( var lComponent in m_Components )
			{
				if( lComponent != transform )
				{
					var lComponentCopy = (Component)lComponent.Copy();
					lComponentCopy.gameObject = lCopy;
					lCopy.m_Components.Add( lComponentCopy );
				}
			}
			foreach( var lChild in transform.m_Children )
			{
				lChild.gameObject.Clone().transform.parent = lCopy.transform;
			}
			return lCopy;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform { get { return gameObject.transform; } }

		public T GetComponent<T>() where T : Component
		{
			return gameObject.GetComponent<T>();
		}

		/// <summary>
		/// Calls the parameterless method of that name, public or not, on each component of this GameObject
		/// </summary>
		public void SendMessage( string lMethodName, SendMessageOptions lOptions )
		{
			foreach( var lComponent in gameObject.m_Components.ToArray() )
			{
				lComponent.Call( lMethodName );
			}
		}

		internal void Call( string lMethodName )
		{
			var lMethod = GetType().GetMethod( lMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null );
			if( lMethod != null )
			{
				lMethod.Invoke( this, BindingFlags.DoNotWrapExceptions, null, null, null );
			}
		}
	}

	public class Behaviour : Component {}

	public class MonoBehaviour : Behaviour {}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject, new()
		{
			return new T();
		}
	}

	public class Transform : Component
	{
		internal readonly List<Transform> m_Children = new List<Transform>();
		private Transform m_Parent;
		private Vector3 m_LocalPosition;

		/// <summary>
		/// There is no rotation or scale here: the world position is the parent's plus the local
		/// offset. Unity's also applies the parent's rotation and scale.
		/// </summary>
		public Vector3 position
		{
			get { return m_Parent == null ? m_LocalPosition : m_Parent.position + m_LocalPosition; }
			set { m_LocalPosition = m_Parent == null ? value : value - m_Parent.position; }
		}

		/// <summary>
		/// Keeps the world position, as the engine does
		/// </summary>
		public Transform parent
		{
			get { return m_Parent; }
			set
			{
				var lPosition = position;
				if( m_Parent != null )
				{
					m_Parent.m_Children.Remove( this );
				}
				m_Parent = value;
				if( m_Parent != null )
				{
					m_Parent.m_Children.Add( this );
				}
				position = lPosition;
			}
		}
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3( float lX, float lY, float lZ )
		{
			x = lX;
			y = lY;
			z = lZ;
		}

		public static Vector3 zero { get { return new Vector3( 0f, 0f, 0f ); } }

		public static Vector3 operator +( Vector3 lA, Vector3 lB )
		{
			return new Vector3( lA.x + lB.x, lA.y + lB.y, lA.z + lB.z );
		}

		public static Vector3 operator -( Vector3 lA, Vector3 lB )
		{
			return new Vector3( lA.x - lB.x, lA.y - lB.y, lA.z - lB.z );
		}
	}

	public struct Bounds
	{
		public Vector3 center;
		public Vector3 extents;

		public bool Contains( Vector3 lPoint )
		{
			return Math.Abs( lPoint.x - center.x ) <= extents.x && Math.Abs( lPoint.y - center.y ) <= extents.y && Math.Abs( lPoint.z - center.z ) <= extents.z;
		}
	}

	public static class Mathf
	{
		public static float Clamp( float lValue, float lMin, float lMax )
		{
			return Math.Min( Math.Max( lValue, lMin ), lMax );
		}
	}

	/// <summary>
	/// Set by the host frame by frame
	/// </summary>
	public static class Time
	{
		/// <summary>
		/// Not scaled by timeScale here, whereas Unity's deltaTime is.
		/// </summary>
		public static float deltaTime { get; set; }
		public static float realtimeSinceStartup { get; set; }
		public static float timeScale = 1f;
	}

	public static class Application
	{
		public static bool isPlaying { get; set; }
	}

	public static class Debug
	{
		public static void Log( object lMessage )
		{
			Console.WriteLine( lMessage );
		}

		public static void LogError( object lMessage )
		{
			Console.WriteLine( "[Error] " + lMessage );
		}

		public static void LogError( object lMessage, Object lContext )
		{
			LogError( lMessage );
		}
	}

	/// <summary>
	/// Kept in memory
	/// </summary>
	public static class PlayerPrefs
	{
		private static readonly Dictionary<string, int> s_Ints = new Dictionary<string, int>();

		public static bool HasKey( string lKey )
		{
			return s_Ints.ContainsKey( lKey );
		}

		/// <summary>
		/// A missing key throws KeyNotFoundException here, whereas Unity returns 0.
		/// </summary>
		public static int GetInt( string lKey )
		{
			return s_Ints[lKey];
		}

		public static void SetInt( string lKey, int lValue )
		{
			s_Ints[lKey] = lValue;
		}
	}

	public class AudioClip : Object
	{
		public float length;
	}

	/// <summary>
	/// Plays no sound: a clip that doesn't loop stops playing once its length has passed on Time.realtimeSinceStartup
	/// </summary>
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;

		private bool m_Playing;
		private float m_StartTime;

		public bool isPlaying
		{
			// Pitch does not change how long a clip plays here; in Unity a higher pitch ends it
			// sooner.
			get { return m_Playing && clip != null && ( loop || Time.realtimeSinceStartup - m_StartTime < clip.length ); }
		}

		public void Play()
		{
			m_Playing = true;
			m_StartTime = Time.realtimeSinceStartup;
		}

		public void Stop()
		{
			m_Playing = false;
		}

		public void Pause()
		{
			m_Playing = false;
		}
	}

	/// <summary>
	/// Simulates no particles
	/// </summary>
	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = true;
		}

		public void Stop()
		{
			isPlaying = false;
		}

		public void Clear() {}
	}

	public enum SendMessageOptions
	{
		DontRequireReceiver
	}

	public class SerializeField : Attribute {}

	public class HideInInspector : Attribute {}

	public class HeaderAttribute : Attribute
	{
		public HeaderAttribute( string lHeader ) {}
	}

	public class TooltipAttribute : Attribute
	{
		public TooltipAttribute( string lTooltip ) {}
	}
}
