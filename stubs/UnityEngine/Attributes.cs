// Stand-in for the Unity engine: the serialization and inspector attributes scripts carry.
using System;

namespace UnityEngine
{
	/// <summary>Marks a non-public field as serialized (copied by Instantiate, filled in prefabs).</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	/// <summary>Components that AddComponent adds first, when the object lacks them.</summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public readonly Type m_Type0;

		public RequireComponent(Type requiredComponent)
		{
			m_Type0 = requiredComponent;
		}
	}
}
