/*
 * A major.minor version number that converts to and from text such as "1.0". Parse builds
 * instances from strings. Serialise, Deserialise, Populate and Verify all go through the
 * "major.minor" form. The operators compare a version either with another instance or with a
 * string, parsing or formatting the string first.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;


namespace SolbeTec.Resources
{
	#region VERSIONING

	[DataContract]
	public class SerialiseVersion : ISerialise
	{
		#region SERIALISED PROPERTIES
		#region VERSION
		/// <summary>
		/// Both numbers are changed only by the constructor and by Populate.
		/// </summary>
		public int major { get; private set; }

		public int minor { get; private set; }
		#endregion VERSION
		#endregion SERIALISED PROPERTIES


		#region CONSTRUCTION
		public SerialiseVersion(int _major, int _minor)
		{
			major = _major;
			minor = _minor;
		}
		public static SerialiseVersion Parse(string _version)
		{
			// Empty or dotless text yields null instead of throwing, so callers must check for
			// null.
			if (string.IsNullOrWhiteSpace(_version))
				return null;

			if (!_version.Contains("."))
				return null;

			var split = _version.Split('.');
			if (2 > split.Length)
				return null;

			// Parts after the second are ignored, so "1.5.9" gives 1.5. A non-numeric part, as in
			// "1.x" or "1.", makes int.Parse throw FormatException.
			int major = int.Parse(split[0]);
			int minor = int.Parse(split[1]);
			return new SerialiseVersion(major, minor);
		}
		#endregion CONSTRUCTION


		#region INHERITED INTERFACE

		#region SERIALISATION

		#region CONVERSION
		public string Serialise()
		{
			return ToString();
		}
		public object Deserialise(string _object)
		{
			return Parse(_object);
		}
		#endregion CONVERSION

		#region UPGRADE
		public bool Populate(string _object)
		{
			var version = Parse(_object);
			// When parsing gives null, the current numbers stay unchanged.
			if (null != version)
			{
				major = version.major;
				minor = version.minor;
				return true;
			}
			return false;
		}
		public string Upgrade(string _object)
		{
			return _object;
		}
		public bool Verify(string _object)
		{
			return _object == Serialise();
		}
		#endregion UPGRADE

		#endregion SERIALISATION
		
		#region OPERATOR OVERLOAD
		#region EQUALITY
		public override bool Equals(object _rhs)
		{
			if (!(_rhs is SerialiseVersion))
				return false;

			return this == (_rhs as SerialiseVersion);
		}
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public static bool operator == (SerialiseVersion _a, SerialiseVersion _b)
		{
			if (_a is null)
				return _b is null;
			if (_b is null)
				return false;
			return _a.major == _b.major && _a.minor == _b.minor; 
		}
		public static bool operator == (SerialiseVersion _a, string _b)
		{
			if (_a is null)
				return _b is null;
			if (_b is null)
				return false;
			// This compares formatted text, so "1.05" does not equal version 1.5.
			return _a.ToString().Equals(_b, StringComparison.InvariantCulture);
		}
		public static bool operator != (SerialiseVersion _a, string _b)
		{
			return !(_a == _b);
		}
		public static bool operator != (SerialiseVersion _a, SerialiseVersion _b)
		{
			return !(_a == _b);
		}
		#endregion EQUALITY
		#region GT / LT
		public static bool operator > (SerialiseVersion _a, string _b)
		{
			// A string that Parse turns into null makes the comparison false.
			SerialiseVersion _cmp = Parse(_b);
			return _a > _cmp;
		}
		public static bool operator < (SerialiseVersion _a, string _b)
		{
			SerialiseVersion _cmp = Parse(_b);
			return _a < _cmp;
		}

		public static bool operator > (SerialiseVersion _a, SerialiseVersion _b)
		{
			// Both > and < return false when either side is null or when the versions are equal.
			// For example, 2.0 > 1.9 is true from the major number alone, and 1.3 > 1.3 is false.
			if (_a is null) return false;
			if (_b is null) return false;
			
			if (_a.major > _b.major) return true;
			if (_a.major < _b.major) return false;

			if (_a.minor > _b.minor) return true;
			return false;
		}
		public static bool operator < (SerialiseVersion _a, SerialiseVersion _b)
		{
			if (_a is null) return false;
			if (_b is null) return false;

			if (_a.major < _b.major) return true;
			if (_a.major > _b.major) return false;

			if (_a.minor < _b.minor) return true;
			return false;
		}
		#endregion GT / LT
		#region TO STRING
		public override string ToString()
		{
			return string.Format("{0}.{1}", major, minor);
		}
		#endregion TO STRING
		#endregion OPERATOR OVERLOAD
		#endregion INHERITED INTERFACE
	}

	#endregion VERSIONING
}
