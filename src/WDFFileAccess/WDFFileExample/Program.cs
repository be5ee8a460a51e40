/*
 * Command-line example: opens the one file named as the argument, reads its metadata and its data
 * from sample 0, then prints for each tag its name, unit, start time, interval, sample count and
 * at most the first ten values. Exits with 2 on a wrong argument count, 1 if opening or the info
 * read fails, otherwise 0.
 */
using System;
using System.Collections.Generic;

namespace MelviRix.Data.WDFFile.Example
{
    public class Program
    {
        #region entry point
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: WDFFileExample <file.wdf>");
                return 2;
            }
            WDFFileDataProvider provider = new WDFFileDataProvider();
            if (!provider.OpenReader(args[0]) || !provider.ReadInfo())
            {
                Console.Error.WriteLine("Cannot read WDF file {0}", args[0]);
                // Also runs when OpenReader succeeded but ReadInfo failed, so a reader that was
                // opened is closed too.
                provider.CloseReader();
                return 1;
            }
            provider.ReadData(0);
            for (int i = 0; i < provider.TagNum; i++)
            {
                List<double> values = provider.GetDataList(i);
                Console.WriteLine("{0} [{1}] start {2:yyyy-MM-dd HH:mm:ss.fff}, interval {3} s, {4} samples",
                    provider.tags[i].tagNo, provider.tags[i].channelInfo.unit, provider.startTime, provider.interval, values.Count);
                // Math.Min keeps GetRange in bounds when a tag has fewer than ten samples.
                Console.WriteLine("  " + string.Join(" ", values.GetRange(0, Math.Min(10, values.Count)).ConvertAll(v => v.ToString("G6"))));
            }
            provider.CloseReader();
            return 0;
        }
        #endregion
    }
}
