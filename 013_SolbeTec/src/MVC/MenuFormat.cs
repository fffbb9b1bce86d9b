/*
 * Declares two assembly-internal attributes, one tagging properties with a property name and one
 * tagging methods with a name token, each kept in a field.
 */
using System;

namespace SolbeTec.MVC
{
	[AttributeUsage( AttributeTargets.Property )]
	internal class Configurable : Attribute
	{
		internal string PropertyName;
		internal Configurable( string _propName )
		{
			PropertyName = _propName;
		}
	}

	[AttributeUsage( AttributeTargets.Method )]
	internal class ConfigFunction : Attribute
	{
		internal string NameToken;
		internal ConfigFunction( string _nameToken )
		{
			NameToken = _nameToken;
		}
	}
}
