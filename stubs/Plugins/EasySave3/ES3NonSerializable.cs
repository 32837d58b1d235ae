// Stand-in for the Easy Save 3 plug-in: the mark on fields that Easy Save leaves out of a save.
using System;

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public sealed class ES3NonSerializable : Attribute
{
}
