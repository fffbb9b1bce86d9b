using System;
using System.Linq;
using System.Runtime.Serialization;

namespace SolbeTec.Core.Utils
{
    /// <summary>A platform's build version (major.minor.build.revision), equal by value.</summary>
    [DataContract]
    public class BuildVersion
    {
        [DataMember] public int major;
        [DataMember] public int minor;
        [DataMember] public int build;
        [DataMember] public int revision;

        public BuildVersion() { major = 1; }

        public BuildVersion(int _major, int _minor, int _build, int _revision)
        {
            major = _major; minor = _minor; build = _build; revision = _revision;
        }

        /// <summary>How many parts the version is written with (3: "1.2.3", 4: "1.2.3.4").</summary>
        public int Parts { get; } = 4;

        /// <summary>The version "0" written with _parts parts ("0.0.0" for 3).</summary>
        public BuildVersion(int _parts)
            : this("0", _parts)
        {
        }

        /// <summary>Reads the version from the text ("1.2", missing parts are 0), written with _parts parts.</summary>
        public BuildVersion(string _text, int _parts = 4)
        {
            BuildVersion parsed = Parse(_text);
            major = parsed.major; minor = parsed.minor; build = parsed.build; revision = parsed.revision;
            Parts = Math.Clamp(_parts, 1, 4);
        }

        /// <summary>Reads "1.2.3.4"; missing parts are 0.</summary>
        public static BuildVersion Parse(string _text)
        {
            var parts = (_text ?? "").Split('.');
            int Part(int i) => i < parts.Length && int.TryParse(parts[i], out int v) ? v : 0;
            return new BuildVersion(Part(0), Part(1), Part(2), Part(3));
        }

        public override string ToString() => string.Join(".", new[] { major, minor, build, revision }.Take(Parts));
        public override bool Equals(object _other) => _other is BuildVersion v && v.ToString() == ToString();
        public override int GetHashCode() => ToString().GetHashCode();
        public static bool operator ==(BuildVersion _a, BuildVersion _b) => ReferenceEquals(_a, _b) || (!(_a is null) && _a.Equals(_b));
        public static bool operator !=(BuildVersion _a, BuildVersion _b) => !(_a == _b);

        /// <summary>The parts as System.Version names them (the IDE's and the runtime's versions are read so).</summary>
        public int Major => major;
        public int Minor => minor;
        public int Build => build;
        public int Revision => revision;

        /// <summary>The version as text ("1.2.3.4"), as a runtime's version is handed to System.Version.</summary>
        public static implicit operator string(BuildVersion _version) => _version?.ToString();

        /// <summary>Orders by major, minor, build, then revision.</summary>
        public int CompareTo(BuildVersion _other)
        {
            if (_other is null)
                return 1;
            int c = major.CompareTo(_other.major);
            if (c == 0) c = minor.CompareTo(_other.minor);
            if (c == 0) c = build.CompareTo(_other.build);
            if (c == 0) c = revision.CompareTo(_other.revision);
            return c;
        }

        public static bool operator <(BuildVersion _a, BuildVersion _b) => _a is null ? !(_b is null) : _a.CompareTo(_b) < 0;
        public static bool operator >(BuildVersion _a, BuildVersion _b) => _b < _a;
        public static bool operator <=(BuildVersion _a, BuildVersion _b) => !(_a > _b);
        public static bool operator >=(BuildVersion _a, BuildVersion _b) => !(_a < _b);
    }
}
