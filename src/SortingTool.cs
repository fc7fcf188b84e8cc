/*
 * Compares files for sorting, numerically when both names without extension parse as integers and
 * by full name otherwise; the signature fits Comparison<FileInfo>, as used by List.Sort.
 */
using System;
using System.Web;
using System.IO;
using Alvotor.Utilities.Extensions;
#pragma warning disable 1591

namespace Alvotor.Utilities
{
    public static class SortingTool
    {
        public static int Compare_FileName_Naturally(FileInfo file1, FileInfo file2)
        {
            if (file1 == null)
            {
                throw new ArgumentNullException("file1");
            }
            if (file2 == null)
            {
                throw new ArgumentNullException("file2");
            }

            try
            {
                // When both values from NameWithoutExtension parse as int, 2.jpg comes before
                // 10.jpg; any parse failure falls back to comparing full names.
                var number1 = int.Parse(file1.NameWithoutExtension());
                var number2 = int.Parse(file2.NameWithoutExtension());
                return number1.CompareTo(number2);
            }
            catch
            {
                return file1.Name.CompareTo(file2.Name);
            }
        }
    }
}
