using System;
using System.Collections.Generic;
using System.Linq;

namespace UFE_DramedorFrontEnd
{
    /// <summary>
    /// Simmple semantic version number class
    /// </summary>
    public class UFE_VersionNumber : IComparable<UFE_VersionNumber>, IEquatable<UFE_VersionNumber>
    {
        /// <summary>
        /// Lets a version be used where an IComparer is required, such as sorting; throws
        /// NullReferenceException if x is null.
        /// </summary>
        public class ConfigVersionComparer : IComparer<UFE_VersionNumber>
        {
            public int Compare(UFE_VersionNumber x, UFE_VersionNumber y)
            {
                return x.CompareTo(y);
            }
        }

        public ushort MajorVersion { get; private set; }
        public ushort MinorVersion { get; private set; }

        /// <summary>
        /// Version number constructor
        /// </summary>
        /// <param name="x_major">Major number</param>
        /// <param name="x_minor">Minor number</param>
        public UFE_VersionNumber (ushort x_major, ushort x_minor)
        {
            MajorVersion = x_major;
            MinorVersion = x_minor;
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="x_version">Version string</param>
        public UFE_VersionNumber (string x_version)
        {
            // Throws on empty, non-numeric or negative input; a missing minor part defaults to 0,
            // so "3" parses as 3.0.
            Tuple<ushort, ushort> versions = ExtractMajorMinorVersions(x_version);
            MajorVersion = versions.Item1;
            MinorVersion = versions.Item2;
        }

        /// <summary>
        /// Compare the version of this instance to the version from x_otherVersion
        /// </summary>
        /// <param name="x_otherVersion">the other version to compare</param>
        /// <returns>return a negative, zero or positive value if this instance version is lower than, equal to or greater than x_otherVersion</returns>
        public int CompareTo(UFE_VersionNumber x_otherVersion)
        {
            // Ordering is major first, then minor: 2.0 is greater than 1.9.
            if ((MajorVersion == x_otherVersion.MajorVersion) && (MinorVersion == x_otherVersion.MinorVersion))
                return 0;
            if (MajorVersion > x_otherVersion.MajorVersion || (MajorVersion == x_otherVersion.MajorVersion && MinorVersion > x_otherVersion.MinorVersion))
                return 1;
            return -1;
        }

        /// <summary>
        /// Tell wheter or not another version is equal to this instance.
        /// </summary>
        /// <param name="x_otherVersion">The version to compare with</param>
        /// <returns>true if both versions are equal, false otherwise</returns>
        public bool Equals(UFE_VersionNumber x_otherVersion)
        {
            // Equality is defined through CompareTo so it stays consistent with ordering.
            return x_otherVersion != null && CompareTo(x_otherVersion) == 0;
        }

        public override string ToString()
        {
            return string.Format("{0}.{1}", MajorVersion, MinorVersion);
        }

        public override bool Equals(object x_other)
        {
            UFE_VersionNumber other = x_other as UFE_VersionNumber;
            return other != null && CompareTo(other) == 0;
        }

        public override int GetHashCode()
        {
            // Major goes in the upper 16 bits and minor in the lower 16, so each (major, minor)
            // pair gives a distinct hash: 1.2 hashes to 65538.
            return (MajorVersion << 16) + MinorVersion;
        }


        /// <summary>
        /// Return a Comparer instance to compare to UFE_VersionNumber instances
        /// </summary>
        public static ConfigVersionComparer Comparer { get; } = new ConfigVersionComparer();

        /// <summary>
        /// Parse a string to retrieve major and minor version
        /// </summary>
        /// <param name="x_version">version string</param>
        /// <returns>a tuple containing major and minor version</returns>
        private static Tuple<ushort, ushort> ExtractMajorMinorVersions (string x_version)
        {
            if (string.IsNullOrWhiteSpace(x_version))
            {
                throw new Exception("VersionUpdate version number can't be empty");
            }
            int dotIndex = x_version.IndexOf('.');
            // A leading dot (index 0) makes the whole string the major part, so ".5" fails parsing
            // instead of reading as 0.5.
            string major = dotIndex <= 0 ? x_version : x_version.Substring(0, dotIndex);
            string minor = dotIndex <= 0 ? null : x_version.Substring(dotIndex + 1);
            int majorVersion;
            int minorVersion = 0;
            // An empty minor after a trailing dot is accepted and stays 0, so "4." parses as 4.0.
            if (!int.TryParse(major, out majorVersion) || (!string.IsNullOrEmpty(minor) && !int.TryParse(minor, out minorVersion)))
            {
                throw new Exception("VersionUpdate version number must have {major}.{minor} format");
            }
            // Only negatives are rejected here; values above 65535 pass and are truncated by the
            // ushort cast, so "65536" becomes 0.
            if (majorVersion < 0 || minorVersion < 0)
            {
                throw new Exception("VersionUpdate version number must have positive numbers");
            }
            return new Tuple<ushort, ushort>((ushort)majorVersion, (ushort)minorVersion);
        }

        public static bool operator == (UFE_VersionNumber x_left, UFE_VersionNumber x_right)
        {
            // Object casts avoid recursing into this operator; two null references compare equal.
            if ((object)x_left == (object)x_right)
                return true;
            if ((object)x_left == null || (object)x_right == null)
                return false;
            return x_left.CompareTo(x_right) == 0;
        }

        public static bool operator != (UFE_VersionNumber x_left, UFE_VersionNumber x_right)
        {
            return !(x_left == x_right);
        }

        public static bool operator < (UFE_VersionNumber x_left, UFE_VersionNumber x_right)
        {
            // Ordering operators reject null explicitly instead of treating it as lowest.
            if (x_left == null)
                throw new ArgumentNullException("x_left");
            if (x_right == null)
                throw new ArgumentNullException("x_right");
            return x_left.CompareTo(x_right) < 0;
        }

        public static bool operator > (UFE_VersionNumber x_left, UFE_VersionNumber x_right)
        {
            if (x_left == null)
                throw new ArgumentNullException("x_left");
            if (x_right == null)
                throw new ArgumentNullException("x_right");
            return x_left.CompareTo(x_right) > 0;
        }

        public static bool operator <= (UFE_VersionNumber x_left, UFE_VersionNumber x_right)
        {
            if (x_left == null)
                throw new ArgumentNullException("x_left");
            if (x_right == null)
                throw new ArgumentNullException("x_right");
            return x_left.CompareTo(x_right) <= 0;
        }

        public static bool operator >= (UFE_VersionNumber x_left, UFE_VersionNumber x_right)
        {
            if (x_left == null)
                throw new ArgumentNullException("x_left");
            if (x_right == null)
                throw new ArgumentNullException("x_right");
            return x_left.CompareTo(x_right) >= 0;
        }
    }
}
