/*
 * Increases the third number of the version on the first line of an assembly-info file that
 * contains AssemblyFileVersion, writes the file back and returns the new version text.
 * IncreaseAssemblyVersion finds that line and has UpdateLineVersion rewrite it, and
 * GetIncreasedVersion works out the same increased value again for the return.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Pos_dk.Helper
{
    public static class AssemblyVersionHelper
    {
        public static string IncreaseAssemblyVersion(string assemblyInfoFilePath)
        {
            if (!File.Exists(assemblyInfoFilePath))
                throw new FileNotFoundException($"The file '{assemblyInfoFilePath}' does not exist.");

            string[] fileText = File.ReadAllLines(assemblyInfoFilePath);

            string line = "";
            bool found = false;
            for (int i = 0; i < fileText.Length; i++)
            {
                line = fileText[i];
                if (IsVersionAttribute(line))
                {
                    string updatedLine = UpdateLineVersion(line);
                    fileText[i] = updatedLine;
                    found = true;
                    break;
                }
            }

            if (!found)
                throw new InvalidOperationException($"The file '{assemblyInfoFilePath}' contains no AssemblyFileVersion attribute.");

            File.WriteAllLines(assemblyInfoFilePath, fileText);
            // line still holds the text read from disk, not the rewritten one, so the increase is
            // applied once: 1.2.3 in the file is returned as 1.2.4.
            return GetIncreasedVersion(line);
        }

        private static bool IsVersionAttribute(string line)
        {
            return line.Contains("AssemblyFileVersion");
        }

        private static string UpdateLineVersion(string line)
        {
            string pattern = @"(\d+)\.(\d+)\.(\d+)";
            string updatedLine = Regex.Replace(line, pattern, match =>
            {
                int patch = int.Parse(match.Groups[3].ToString()) + 1;
                return $"{match.Groups[1].Value}.{match.Groups[2].Value}.{patch}";
            });

            return updatedLine;
        }

        private static string GetIncreasedVersion(string line)
        {
            string pattern = @"(\d+)\.(\d+)\.(\d+)";
            string IncreasedVersion = "";
            // The Replace result is thrown away; the callback only captures the increased text, so
            // with several matches the last one wins.
            Regex.Replace(line, pattern, match =>
            {
                int patch = int.Parse(match.Groups[3].ToString()) + 1;
                string updatedLine = $"{match.Groups[1].Value}.{match.Groups[2].Value}.{patch}";

                IncreasedVersion = updatedLine;

                return updatedLine;
            });

            return IncreasedVersion;
        }
    }
}
