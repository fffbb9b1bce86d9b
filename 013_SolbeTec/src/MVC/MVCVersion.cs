/*
 * Holds a two-part major.minor version that a data contract serializer can write out, parses it
 * from text, and compares it with other versions or with strings. The ordering operators that take
 * a string parse their right side through Parse. String equality instead compares against the
 * ToString output, so "1.02" is not equal to version 1.2, yet it is neither greater nor smaller.
 */
using System;
using System.Runtime.Serialization;

namespace SolbeTec.MVC
{
    [DataContract]
    public class MVCVersion
    {
        public MVCVersion( int _major, int _minor )
        {
            major = _major;
            minor = _minor;
        }

        [DataMember]
        public readonly int major;
        [DataMember]
        public readonly int minor;

        /// <summary>
        /// Reads the first two dot-separated fields as integers and ignores any after them, so
        /// "3.7.1" gives 3.7. int.Parse throws on a non-numeric field such as "3.x".
        /// </summary>
        public static MVCVersion Parse( string _version )
        {
            if ( string.IsNullOrWhiteSpace( _version ) )
                throw new ArgumentNullException( "_version" );

            if ( !_version.Contains( '.' ) )
                throw new ArgumentException( "_version has no version information" );

            string[] parts = _version.Split( '.' );

            if ( parts.Length < 2 )
                throw new ArgumentException( "_version must have major and minor version specified" );

            int major = int.Parse( parts[0] );
            int minor = int.Parse( parts[1] );

            return new MVCVersion( major, minor );
        }

        public static bool operator ==( MVCVersion _a, MVCVersion _b )
        {
            if ( ( object )_a == null )
                return ( object )_b == null;

            if ( ( object )_b == null )
                return false;

            return ( _a.major == _b.major ) && ( _a.minor == _b.minor );
        }

        /// <summary>
        /// Equal only when both sides are null, or when the text exactly matches the major.minor
        /// form from ToString. For example, version 2.0 matches "2.0" but not "2".
        /// </summary>
        public static bool operator ==( MVCVersion _a, string _b )
        {
            if ( ( object )_a == null )
                return _b == null;

            if ( _b == null )
                return false;

            return _a.ToString().Equals( _b, StringComparison.InvariantCulture );
        }

        public static bool operator !=( MVCVersion _a, string _b )
        {
            return !( _a == _b );
        }

        public static bool operator !=( MVCVersion _a, MVCVersion _b )
        {
            return !( _a == _b );
        }

        /// <summary>
        /// Parse throws on null, blank or dotless text rather than returning false; the same holds
        /// for the string form of &lt;.
        /// </summary>
        public static bool operator >( MVCVersion _a, string _b )
        {
            MVCVersion b = Parse( _b );
            return _a > b;
        }

        public static bool operator <( MVCVersion _a, string _b )
        {
            MVCVersion b = Parse( _b );
            return _a < b;
        }

        /// <summary>
        /// Majors are compared first, and minor is looked at only on a major tie, so 2.0 &gt; 1.9
        /// is true. Equal versions and any null side give false, both here and in &lt;.
        /// </summary>
        public static bool operator >( MVCVersion _a, MVCVersion _b )
        {
            if ( ( object )_a == null )
                return false;

            if ( ( object )_b == null )
                return false;

            if ( _a.major > _b.major )
                return true;

            if ( _a.major < _b.major )
                return false;

            if ( _a.minor > _b.minor )
                return true;

            return false;
        }

        public static bool operator <( MVCVersion _a, MVCVersion _b )
        {
            if ( ( object )_a == null )
                return false;

            if ( ( object )_b == null )
                return false;

            if ( _a.major < _b.major )
                return true;

            if ( _a.major > _b.major )
                return false;

            if ( _a.minor < _b.minor )
                return true;

            return false;
        }

        public override string ToString()
        {
            return string.Format( "{0}.{1}", major, minor );
        }
    }
}
