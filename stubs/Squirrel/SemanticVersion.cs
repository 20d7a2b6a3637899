// Part of the Squirrel stand-in (see UpdateManager.cs): the version type its releases carry.
using System;

namespace NuGet
{
    public class SemanticVersion : IComparable<SemanticVersion>
    {
        public SemanticVersion(int major, int minor, int build, string specialVersion)
        {
            Version = new Version(major, minor, build);
            SpecialVersion = specialVersion ?? string.Empty;
        }

        public Version Version { get; }

        public string SpecialVersion { get; }

        /// <summary>"1.2.3" or "1.2.3-beta"; a fourth part is dropped.</summary>
        public static SemanticVersion Parse(string text)
        {
            var dash = text.IndexOf('-');
            var v = Version.Parse(dash < 0 ? text : text.Substring(0, dash));
            return new SemanticVersion(v.Major, v.Minor, Math.Max(0, v.Build), dash < 0 ? string.Empty : text.Substring(dash + 1));
        }

        /// <summary>A release without a special part is newer than any pre-release of its version.</summary>
        public int CompareTo(SemanticVersion other)
        {
            if (other is null) return 1;
            var byVersion = Version.CompareTo(other.Version);
            if (byVersion != 0) return byVersion;
            if (SpecialVersion.Length == 0 || other.SpecialVersion.Length == 0) return other.SpecialVersion.Length - SpecialVersion.Length;
            return string.Compare(SpecialVersion, other.SpecialVersion, StringComparison.OrdinalIgnoreCase);
        }

        public static bool operator >(SemanticVersion a, SemanticVersion b) => a is null ? false : a.CompareTo(b) > 0;

        public static bool operator <(SemanticVersion a, SemanticVersion b) => b is null ? false : b.CompareTo(a) > 0;

        public override string ToString() => SpecialVersion.Length == 0 ? Version.ToString() : Version + "-" + SpecialVersion;
    }
}
