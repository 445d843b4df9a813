/*
 * Represents a dotted version of major, minor and patch numbers with an optional trailing label.
 * Instances are built through the validating constructor, TryParse and Parse, or From for a
 * System.Version. They are compared by field equality and by GreaterThan, and printed by ToString
 * or the implicit string conversion.
 */
using System;

namespace Yummy.Types
{
    public class SemVersion
    {
        private readonly int major;
        private readonly int minor;
        private readonly int patch;
        private readonly string label;

        /// <summary>
        /// Each number must pass IsValid, so it must be zero or more. The label is stored as given
        /// and is not checked.
        /// </summary>
        public SemVersion(int major, int minor, int patch, string label = null)
        {
            if (!IsValid(major))
            {
                throw new ArgumentException(message: "Invalid value.", paramName: nameof(major));
            }
            if (!IsValid(minor))
            {
                throw new ArgumentException(message: "Invalid value.", paramName: nameof(minor));
            }
            if (!IsValid(patch))
            {
                throw new ArgumentException(message: "Invalid value.", paramName: nameof(patch));
            }
            this.major = major;
            this.minor = minor;
            this.patch = patch;
            this.label = label;
        }

        public int Major => major;

        public int Minor => minor;

        public int Patch => patch;

        public string Label => label;

        public static bool IsValid(int candidate)
        {
            if (candidate < 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Needs at least major and minor, and patch defaults to 0, so "1.2" gives 1.2.0 and "1"
        /// fails. Any failing step leaves v null and returns false.
        /// </summary>
        public static bool TryParse(string candidate, out SemVersion v)
        {
            v = null;
            // Null or empty input counts as success with v left null, so callers must check v as
            // well as the return value.
            if (string.IsNullOrEmpty(candidate))
            {
                return true;
            }

            // RemoveEmptyEntries drops empty pieces, so a trailing dot, as in "1.2.", adds no
            // piece.
            var split = candidate.Split('.', StringSplitOptions.RemoveEmptyEntries);

            if (split.Length < 2)
            {
                return false;
            }

            if (!int.TryParse(split[0], out var major))
            {
                return false;
            }

            if (!IsValid(major))
            {
                return false;
            }

            if (!int.TryParse(split[1], out var minor))
            {
                return false;
            }

            if (!IsValid(minor))
            {
                return false;
            }

            var patch = 0;
            if (split.Length >= 3)
            {
                if (!int.TryParse(split[2], out patch))
                {
                    return false;
                }
            }

            if (!IsValid(patch))
            {
                return false;
            }

            string label = null;

            if (split.Length == 4)
            {
                label = split[3];
            }

            // With more than four pieces the label is everything after the third dot, read from
            // the original string so its inner dots are kept. For "1.2.3.beta.4" the offset is
            // 1+1+1+1+1+1 = 6, which gives the label "beta.4".
            if (split.Length > 4)
            {
                label = candidate.Substring(split[0].Length + 1 + split[1].Length + 1 + split[2].Length + 1);
            }

            v = new SemVersion(major, minor, patch, label);
            return true;
        }

        /// <summary>
        /// Because TryParse succeeds on null or empty input, Parse returns null for those rather
        /// than throwing.
        /// </summary>
        public static SemVersion Parse(string candidate)
        {
            if (TryParse(candidate, out SemVersion version))
            {
                return version;
            }

            throw new ArgumentOutOfRangeException();
        }

        public static SemVersion From(Version version)
        {
            // Build becomes the patch number. A Version created with only major and minor has
            // Build -1, which the constructor rejects with ArgumentException.
            return new SemVersion(version.Major, version.Minor, version.Build, null);
        }

        public static implicit operator string(SemVersion v)
        {
            return v.ToString();
        }

        public override string ToString()
        {
            if (!string.IsNullOrWhiteSpace(label))
            {
                return string.Format("{0}.{1}.{2}.{3}", major, minor, patch, label);
            }

            return string.Format("{0}.{1}.{2}", major, minor, patch);
        }

        /// <summary>
        /// Non-SemVersion arguments fall back to reference equality. The label is compared exactly,
        /// so a null label and an empty label are not equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is not SemVersion other)
            {
                return base.Equals(obj);
            }
            return Equals(major, other.major)
                && Equals(minor, other.minor)
                && Equals(patch, other.patch)
                && Equals(label, other.label);
        }

        /// <summary>
        /// The hash comes from the printed form, so values that are Equal always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        /// <summary>
        /// Compares major, then minor, then patch, and ignores the label, so 1.2.3.beta is not
        /// greater than 1.2.3 and 1.2.3 is not greater than 1.2.3.beta.
        /// </summary>
        public bool GreaterThan(SemVersion b)
        {
            if (major > b.major)
            {
                return true;
            }
            else if (major == b.major && minor > b.minor)
            {
                return true;
            }
            else if (major == b.major && minor == b.minor && patch > b.Patch)
            {
                return true;
            }
            return false;
        }
    }
}
