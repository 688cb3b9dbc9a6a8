using System.Collections.Generic;
using UnityEngine;

namespace BrivaRo.DesignPatterns.ServiceLocators
{
	/// <summary>
	/// Hands out the live service of a type in the loaded scene, found once and kept until it is destroyed.
	/// </summary>
	public class ServiceLocator
	{
		private static readonly ServiceLocator s_Instance = new ServiceLocator();

		private Dictionary<System.Type, Object> m_Services = new Dictionary<System.Type, Object>();

		public static ServiceLocator Instance { get { return s_Instance; } }

		/// <summary>
		/// Same services, for code that also runs in the editor
		/// </summary>
		public static ServiceLocator EditorInstance { get { return s_Instance; } }

		public T GetService<T>() where T : Object
		{
			Object lService;
			// A cached service that was destroyed tests false, so it is looked up again; a null
			// result is cached too and retried on the next call.
			if( !m_Services.TryGetValue( typeof(T), out lService ) || !lService )
			{
				lService = Object.FindObjectOfType<T>();
				m_Services[typeof(T)] = lService;
			}
			return lService as T;
		}
	}
}
