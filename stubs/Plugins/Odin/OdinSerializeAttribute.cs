// Stand-in for the Odin Serializer plug-in: the mark on members Odin serializes (the engine stand-in copies such fields).
using System;

namespace Sirenix.Serialization
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class OdinSerializeAttribute : Attribute
	{
	}
}
