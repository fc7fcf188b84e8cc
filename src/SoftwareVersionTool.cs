/*
 * Compares dotted version strings part by part. Each string is split on "." into at most four
 * pieces, and each piece is parsed as a short; a piece that fails to parse counts as 0. Only as
 * many parts as the shorter version has are compared, so extra trailing parts never decide the
 * result.
 */
using System.Linq;

namespace Alvotor.Utilities
{
    // Class to handle software versions.
    //
    // Version number semantics: MajorVersion.MinorVersion.Patch.Build
    public static class SoftwareVersionTool
    {
        /// <summary>
        /// Returns true only when testVersion is strictly newer. An empty test is never new, and
        /// any non-empty test is new against an empty current. Because trailing parts are ignored,
        /// IsNew("1.2", "1.2.1") is false: 1 and 2 match and the loop ends.
        /// </summary>
        public static bool IsNew(string currentVersion, string testVersion)
        {
            if (string.IsNullOrEmpty(testVersion))
            {
                return false;
            }

            if (string.IsNullOrEmpty(currentVersion))
            {
                if (!string.IsNullOrEmpty(testVersion))
                {
                    return true;
                }

                return false;
            }

            // The split limit of four leaves any further dots in the last piece: "1.2.3.4.5" gives
            // 1, 2, 3 and "4.5", which fails to parse and becomes 0.
            var current = currentVersion.Split(new[] { "." }, 4, System.StringSplitOptions.None);
            var currentList = new System.Collections.Generic.List<int>();

            foreach (var c in current)
            {
                try
                {
                    // short.Parse also rejects values above 32767 and empty pieces, such as the
                    // middle one in "1..2", and those become 0 too. A signed piece like "-1"
                    // parses as -1.
                    currentList.Add(short.Parse(c));
                }
                catch
                {
                    currentList.Add(0); // handle case where some unexpected character exists in the version
                }
            }

            var test = testVersion.Split(new[] { "." }, 4, System.StringSplitOptions.None);
            var testList = new System.Collections.Generic.List<int>();

            foreach (var c in test)
            {
                try
                {
                    testList.Add(short.Parse(c));
                }
                catch
                {
                    testList.Add(0); // handle case where some unexpected character exists in the version
                }
            }

            for (var i = 0; i < currentList.Count() && i < testList.Count(); i++)
            {
                if (testList[i] > currentList[i])
                {
                    return true;
                }

                if (testList[i] < currentList[i])
                {
                    return false;
                }
            }

            return false;
        }

        public enum VersionComparison
        {
            GreaterThan,
            GreaterThanOrEqual,
            Equal,
            LessThan,
            LessThanOrEqual,
            NotEqual
        }

        /// <summary>
        /// Evaluates versionA against versionB with the chosen operator. If either version is
        /// empty, every operator returns false, NotEqual included.
        /// </summary>
        public static bool Compare(string versionA, VersionComparison comparison, string versionB)
        {
            if (string.IsNullOrEmpty(versionA))
            {
                return false;
            }

            if (string.IsNullOrEmpty(versionB))
            {
                return false;
            }

            // Get versions into list of int
            var a = versionA.Split(new[] { "." }, 4, System.StringSplitOptions.None);
            var versionAList = new System.Collections.Generic.List<int>();

            foreach (var v in a)
            {
                try
                {
                    versionAList.Add(short.Parse(v));
                }
                catch
                {
                    versionAList.Add(0); // handle case where some unexpected character exists in the version
                }
            }

            var b = versionB.Split(new[] { "." }, 4, System.StringSplitOptions.None);
            var versionBList = new System.Collections.Generic.List<int>();

            foreach (var v in b)
            {
                try
                {
                    versionBList.Add(short.Parse(v));
                }
                catch
                {
                    versionBList.Add(0); // handle case where some unexpected character exists in the version
                }
            }

            // This is the result when every compared part matches: true for the operators that
            // include equality and false otherwise. So Compare("1.0", Equal, "1.0.5") is true,
            // because only two parts are compared.
            var equality = false;

            switch (comparison)
            {
                case VersionComparison.GreaterThan:
                    equality = false;
                    break;

                case VersionComparison.GreaterThanOrEqual:
                    equality = true;
                    break;

                case VersionComparison.Equal:
                    equality = true;
                    break;

                case VersionComparison.LessThan:
                    equality = false;
                    break;

                case VersionComparison.LessThanOrEqual:
                    equality = true;
                    break;

                case VersionComparison.NotEqual:
                    equality = false;
                    break;
            }

            // For ordering operators the first differing part decides: Compare("2.1", GreaterThan,
            // "2.0.9") returns true at the second part, 1 against 0.
            for (var i = 0; i < versionAList.Count() && i < versionBList.Count(); i++)
            {
                switch (comparison)
                {
                    case VersionComparison.GreaterThan:
                    case VersionComparison.GreaterThanOrEqual:
                        if (versionAList[i] > versionBList[i])
                        {
                            return true;
                        }

                        if (versionAList[i] < versionBList[i])
                        {
                            return false;
                        }

                        break;

                    // Equal fails at the first difference and NotEqual succeeds at it; matching
                    // parts fall through to the next index.
                    case VersionComparison.Equal:
                        if (versionAList[i] != versionBList[i])
                        {
                            return false;
                        }

                        break;

                    case VersionComparison.NotEqual:
                        if (versionAList[i] != versionBList[i])
                        {
                            return true;
                        }

                        break;

                    case VersionComparison.LessThan:
                    case VersionComparison.LessThanOrEqual:
                        if (versionAList[i] > versionBList[i])
                        {
                            return false;
                        }

                        if (versionAList[i] < versionBList[i])
                        {
                            return true;
                        }

                        break;
                }
            }

            return equality;
        }
    }
}
