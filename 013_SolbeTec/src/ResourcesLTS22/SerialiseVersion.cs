/*
 * Holds a major.minor version and reads and writes it as text of the form "major.minor", such as
 * "2.5". The ISerialise methods map onto Parse and ToString. The operators compare versions with
 * each other or with version strings, and a null side never counts as greater or smaller.
 */
namespace SolbeTec.ResourcesLTS22
{
    [System.Runtime.Serialization.DataContract]
    public class SerialiseVersion : ISerialise
    {
        public int major { get; private set; }

        public int minor { get; private set; }

        public SerialiseVersion(int _major, int _minor)
        {
            major = _major;
            minor = _minor;
        }

        /// <summary>
        /// Returns null for blank input or input without a dot. Only the first two dot-separated
        /// parts are read, so "1.2.3" gives 1.2. int.Parse throws on a non-numeric or empty part,
        /// as in "1.".
        /// </summary>
        public static SerialiseVersion Parse(string _version)
        {
            if (string.IsNullOrWhiteSpace(_version))
                return null;

            if (!_version.Contains("."))
                return null;

            string[] tokens = _version.Split('.');

            if (2 > tokens.Length)
                return null;

            int maj = int.Parse(tokens[0]);
            int min = int.Parse(tokens[1]);

            return new SerialiseVersion(maj, min);
        }

        public string Serialise()
        {
            return ToString();
        }

        public object Deserialise(string _object)
        {
            return Parse(_object);
        }

        /// <summary>
        /// On unparsable input this returns false and leaves major and minor unchanged.
        /// </summary>
        public bool Populate(string _object)
        {
            SerialiseVersion pop = Parse(_object);

            if (null != pop)
            {
                major = pop.major;
                minor = pop.minor;
                return true;
            }

            return false;
        }

        public string Upgrade(string _object)
        {
            return _object;
        }

        /// <summary>
        /// Passes only when the text matches the canonical form exactly, so "1.02" fails even
        /// though it parses to 1.2.
        /// </summary>
        public bool Verify(string _object)
        {
            return _object == Serialise();
        }

        public override bool Equals(object _rhs)
        {
            if (!(_rhs is SerialiseVersion))
                return false;

            return this == _rhs as SerialiseVersion;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static bool operator ==(SerialiseVersion _a, SerialiseVersion _b)
        {
            // Casting to object keeps these null checks from calling this operator again; two
            // nulls compare equal.
            if (null == (object)_a)
                return (null == (object)_b);

            if (null == (object)_b)
                return false;

            return (_a.major == _b.major) && (_a.minor == _b.minor);
        }

        public static bool operator ==(SerialiseVersion _a, string _b)
        {
            if (null == (object)_a)
                return (null == _b);

            if (null == _b)
                return false;

            // Compares by text, so version 1.2 equals "1.2" but not "1.2.0".
            return _a.ToString().Equals(_b, System.StringComparison.InvariantCulture);
        }

        public static bool operator !=(SerialiseVersion _a, string _b)
        {
            return (!(_a == _b));
        }

        public static bool operator !=(SerialiseVersion _a, SerialiseVersion _b)
        {
            return (!(_a == _b));
        }

        public static bool operator >(SerialiseVersion _a, string _b)
        {
            // A string that Parse turns into null makes the comparison false.
            SerialiseVersion b = SerialiseVersion.Parse(_b);
            return (_a > b);
        }

        public static bool operator <(SerialiseVersion _a, string _b)
        {
            SerialiseVersion b = SerialiseVersion.Parse(_b);
            return (_a < b);
        }

        /// <summary>
        /// Major decides first and minor only on a tie, so 2.0 &gt; 1.9 and 1.3 &gt; 1.2. Equal
        /// versions give false here, as in the &lt; operator below.
        /// </summary>
        public static bool operator >(SerialiseVersion _a, SerialiseVersion _b)
        {
            if (null == (object)_a)
                return false;

            if (null == (object)_b)
                return false;

            if (_a.major > _b.major)
                return true;

            if (_a.major < _b.major)
                return false;

            if (_a.minor > _b.minor)
                return true;

            return false;
        }

        public static bool operator <(SerialiseVersion _a, SerialiseVersion _b)
        {
            if (null == (object)_a)
                return false;

            if (null == (object)_b)
                return false;

            if (_a.major < _b.major)
                return true;

            if (_a.major > _b.major)
                return false;

            if (_a.minor < _b.minor)
                return true;

            return false;
        }

        public override string ToString()
        {
            return string.Format("{0}.{1}", major, minor);
        }
    }
}
