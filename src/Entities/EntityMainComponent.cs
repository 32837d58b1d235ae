/*
 * A MonoBehaviour base that owns a serialized array of sub components and finds them by type. In
 * Awake it maps each sub component under its own type and under every base type that still
 * implements TSubComponent. It then lets the subclass set its references and initializes each sub
 * component, so lookups already work at that point.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ELLEDEX.Entities
{
	public abstract class EntityMainComponent<TSubComponent> : MonoBehaviour where TSubComponent : IEntitySubComponent
	{
		[SerializeField]
		protected EntitySubComponent[] m_arSubComponents = new EntitySubComponent[0];

		protected Dictionary<Type, TSubComponent> m_dictSubComponents = new Dictionary<Type, TSubComponent>();

		protected abstract void SetMainComponentReferences();

		protected virtual void Awake()
		{
			InitSubComponents();
		}

		protected virtual void Start() { }

		protected virtual void InitSubComponents()
		{
			InitDictionary();
			SetMainComponentReferences();

			for (int i = 0; i < m_arSubComponents.Length; i++) {
				m_arSubComponents[i].InitializeSubComponent();
			}
		}

		protected void InitDictionary()
		{
			m_dictSubComponents.Clear();

			for (int i = 0; i < m_arSubComponents.Length; i++) {
				// The object cast converts the serialized element to the generic parameter; an
				// element that does not implement TSubComponent throws here.
				TSubComponent subComponent = (TSubComponent)(object)m_arSubComponents[i];
				if (subComponent != null) {
					Type subComponentType = subComponent.GetType();
					// When two entries share a type, the earlier one in the array keeps the key.
					if (!m_dictSubComponents.ContainsKey(subComponentType))
						m_dictSubComponents.Add(subComponentType, subComponent);

					int i2 = 0;
					// Example: for C deriving from B, with both implementing TSubComponent, keys C
					// and B map to the same instance. The walk stops at the first base type that
					// does not implement it, or after 11 steps.
					while (typeof(TSubComponent).IsAssignableFrom(subComponentType.BaseType)) {
						subComponentType = subComponentType.BaseType;
						if (!m_dictSubComponents.ContainsKey(subComponentType))
							m_dictSubComponents.Add(subComponentType, subComponent);

						i2++;
						if (i2 > 10) {
							Debug.Log(subComponentType);
							break;
						}
					}
				}
			}
		}

		public bool bTryGetSubComponent<T>(out T o_subComponent) where T : TSubComponent
		{
			TSubComponent subComponent;
			// Lookup uses the exact type T. This finds base types registered above but not
			// interfaces, which are never added as keys.
			if (m_dictSubComponents.TryGetValue(typeof(T), out subComponent)) {
				o_subComponent = (T)subComponent;
				return true;
			}

			o_subComponent = default(T);
			return false;
		}

		public T SubComponent<T>() where T : TSubComponent
		{
			T subComponent;
			if (bTryGetSubComponent(out subComponent))
				return subComponent;

			return default(T);
		}

		public bool bHasSubComponent<T>() where T : TSubComponent => m_dictSubComponents.ContainsKey(typeof(T));
	}
}
