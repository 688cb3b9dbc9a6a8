using System;
using UnityEngine;

namespace BrivaRo.PickupManager
{
	/// <summary>
	/// Pickup data for this game instance, linking a pickup definition to its scene references and shared effects.
	/// </summary>
	[Serializable]
	public class FFPickupData
	{
		/// <summary>
		/// Pickup Properties - Things that should not change between levels go here, anything else should go in FFPickupModel
		/// </summary>
		public FFPickupDefinition DataReference;

		/// <summary>
		/// Object that will be used as the collision bounds, can be none for unpickupable pickup types (so you can use it in a script)
		/// </summary>
		public Transform CollectionOrigin;

		// ReSharper disable InconsistentNaming
		/// <summary>
		/// Computed
		/// </summary>
		public ParticleSystem PickupEffect { get; set; }

		/// <summary>
		/// Instantiated once in FFPickupManager.Start from DataReference.m_EffectLooping. Every
		/// active pickup of this type shares it.
		/// </summary>
		public ParticleSystem PickupLoopingEffect { get; set; }
		// ReSharper restore InconsistentNaming
	}
}
