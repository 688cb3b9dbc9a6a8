using System;
using System.Diagnostics.CodeAnalysis;
using BrivaRo.DesignPatterns.ServiceLocators;
using UnityEngine;

namespace BrivaRo.PickupManager
{
	/// <summary>
	/// Scene-side pickup that the manager tests against collision bounds through m_CachedTransform.
	/// Awake must therefore run before the manager updates it.
	/// </summary>
	[SuppressMessage( "Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Required to build an editor interface" )]
	public class FFPickupModel : MonoBehaviour 
	{
		#region Models
		/// <summary>
		/// A reference to the model type, this is used for registering this instance with the correct model above. Made public so
		/// it can be assigned.
		/// </summary>
		public FFPickupDefinition ModelType;
		#endregion

		#region Cached
		/// <summary>
		/// Cached refernce to this, Unity has no built in way of making a object reference relative to itself. In order to avoid making a relative calc of the same
		/// object every frame we cache it here. Use this and destroy self to ensure cached properties are the types you would expect from the object being removed
		/// </summary>
		[HideInInspector] 
		public Transform m_CachedTransform;

		/// <summary>
		/// ** SHOULD NOT SET DIRECTLY! ** instead override FFPickupModel.Awake and cache property from there.
		/// </summary>
		[NonSerialized]
		public bool m_Static = true;
		// ReSharper disable InconsistentNaming
		/// <summary>
		/// ** Should only be set within FFPickupModel. ** Value is derived from FFPickupModel.m_Static and should not be changed within
		/// static pickup model lifecycle (this value is expected to be 'stable' through the lifetime of this object). 
		/// </summary>
		public bool PickedUp { get; private set;}
		
		/// <summary>
		/// ** Should only be set within FFPickupModel. ** Value is derived from FFPickupModel.m_Static and should not be changed within
		/// static pickup model lifecycle (this value is expected to be 'stable' through the lifetime of this object). 
		/// </summary>
		public bool InternalStatic { get; private set;}
		// ReSharper restore InconsistentNaming
		#endregion

		#region Can Pickup?

		public virtual bool CanPickup() { return true; }
		#endregion

		#region Unity
		/// <summary>
		/// ** All sub classes should call the base method if overriding, Awake is called before OnEnable - this should be used for caching variables and pickup type. ***
		/// </summary>
		public virtual void Awake()
		{
			// Cache this
			m_CachedTransform = GetComponent<Transform>();
		}

		/// <summary>
		/// *** All sub classes should call the base method if overriding ***
		/// </summary>
		public virtual void OnDestroy()
		{
		}
		
		/// <summary>
		/// *** All sub classes should call the base method if overriding *** - OnEnable is called AFTER Awake, so just override this in sub classes that need to initalize on enable.
		/// This method should be used to 'initialize' the pickups every time they are activated (no repeated instances) so that the pickup state is wiped with each level
		/// </summary>
		public virtual void OnEnable()
		{
			// Reset on every enable, so a reused object can be picked up again. OnEnable runs
			// after Awake on each activation. InternalStatic captures m_Static once here, and
			// later edits to m_Static have no effect until the next enable.
			PickedUp = false;

			// Each pickup can overwrite the static public field m_Static __it should only be chsaged at initialization__
			// full stop.
			InternalStatic = m_Static;
		}
		
		/// <summary>
		/// *** All sub classes should call base method if overriding *** - Gets called when this FFPickupModel is succesfully picked up.
		/// </summary>
		public virtual void OnPickup() { PickedUp = true; }
		
		/// <summary>
		/// *** All sub classes should call base method if overriding *** - Gets called when this FFPickupModel is updated.
		/// </summary>
		public virtual void OnPickupUpdate() { return; }

		#endregion
	}
}
