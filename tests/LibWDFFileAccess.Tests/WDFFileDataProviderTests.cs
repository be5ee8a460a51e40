/*
 * Tests the file data provider against files built byte by byte in a temporary directory. Each
 * test writes files with known traces, opens them through the provider and checks metadata, scaled
 * values, partial reads, per-model loading, failure logging, direct API calls and reuse after
 * closing. Expected values follow from raw x resolution + offset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MelviRix.Data.Provider;
using MelviRix.Data.WDFFile;
using Xunit;

namespace LibWDFFileAccess.Tests
{
    public class WDFFileDataProviderTests : IDisposable
    {
        #region helper
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own temporary
        /// directory, which Dispose removes with all its files.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory("wdf").FullName;

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        // Writes a file in the layout of stubs/wdfaccess.c, one block per trace: trace t is named
        // "CH<t+1>" with v unit "V<t>", v resolution 0.5 x (t + 1) and v offset 10 x t - 1.
        private string WriteFile(string model, params short[][] traces)
        {
            // A random name lets one test write several files into the same directory.
            string path = Path.Combine(dir, Path.GetRandomFileName());
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                // The header is 48 bytes: 32 zero bytes, the model padded to 8 bytes, the trace
                // count, then a second 32-bit value.
                w.Write(new byte[32]);
                w.Write(Encoding.ASCII.GetBytes(model.PadRight(8, '\0')));
                w.Write((uint)traces.Length);
                w.Write(1u);
                for (int t = 0; t < traces.Length; t++)
                {
                    foreach (string text in new[] { "CH" + (t + 1), "V" + t, "s" })
                        w.Write(Encoding.ASCII.GetBytes(text.PadRight(17, '\0')));
                    w.Write(Encoding.ASCII.GetBytes("2026/12/10".PadRight(33, '\0')));
                    w.Write(Encoding.ASCII.GetBytes("09:30:15".PadRight(33, '\0')));
                    w.Write(0.001);
                    w.Write(2.5);
                    w.Write(0.5 * (t + 1));
                    w.Write(10.0 * t - 1);
                    w.Write((int)WDFVDataType.wdfDataTypeSINT16);
                    w.Write(1);
                    // -99.0 is the illegal-data value that the API test reads back.
                    w.Write(-99.0);
                    w.Write((long)traces[t].Length);
                    foreach (short sample in traces[t]) w.Write(sample);
                }
            }
            return path;
        }

        private WDFFileDataProvider OpenAndReadInfo(string path)
        {
            WDFFileDataProvider provider = new WDFFileDataProvider();
            Assert.True(provider.OpenReader(path));
            Assert.True(provider.ReadInfo());
            return provider;
        }
        #endregion

        #region tests
        [Fact]
        public void OpenAndReadInfo_GivesTracesChannelsAndStartTime()
        {
            WDFFileDataProvider provider = OpenAndReadInfo(WriteFile("DL850E", new short[] { 1, 2, 3, 4, 5 }, new short[] { 10, 20, 30, 40 }));

            Assert.Equal(2, provider.TagNum);
            // Traces of 5 and 4 samples give a file data count of 4, the shorter length.
            Assert.Equal(4, provider.FileDataNum);
            Assert.Equal(new[] { "CH1", "CH2" }, provider.tags.ConvertAll(tag => tag.tagNo));
            Assert.Equal(new[] { "V0", "V1" }, provider.tags.ConvertAll(tag => tag.channelInfo.unit));
            FastChannelData second = (FastChannelData)provider.GetChannel(1);
            // For the second trace, t = 1: resolution 0.5 x 2 = 1.0 and offset 10 x 1 - 1 = 9.0.
            Assert.Equal(1.0, second.Scale);
            Assert.Equal(9.0, second.Offset);
            Assert.Equal(new DateTime(2026, 12, 10, 9, 30, 2, 500), provider.startTime);
            Assert.Equal(0.001, provider.interval);
            provider.CloseReader();
        }

        [Fact]
        public void ReadData_ScalesRawValues_JoinsPartsAndCutsAtTheEnd()
        {
            string path = WriteFile("DL850E", new short[] { 2, -4, 6, 8 }, new short[] { 1, 2, 3, 4 });
            WDFFileDataProvider inParts = OpenAndReadInfo(path);
            long nextNo;
            // The first call stops at sample 2; the second asks for 100 but ends at the 4
            // available, so nextNo becomes 4.
            Assert.True(inParts.ReadData(0, 2, out nextNo));
            Assert.Equal(2, nextNo);
            Assert.True(inParts.ReadData(nextNo, 100, out nextNo));
            Assert.Equal(4, nextNo);
            WDFFileDataProvider atOnce = OpenAndReadInfo(path);
            Assert.True(atOnce.ReadData(0));

            // Trace 0 uses 0.5 and -1, so raw 2, -4, 6, 8 become 0, -3, 2, 3; trace 1 uses 1.0 and
            // 9.
            Assert.Equal(new List<double> { 0, -3, 2, 3 }, inParts.GetDataList(0));
            Assert.Equal(new List<double> { 10, 11, 12, 13 }, inParts.GetDataList(1));
            Assert.Equal(inParts.GetDataList(1), atOnce.GetDataList(1));
            // Index 2 is past the two traces, so no list is returned.
            Assert.Null(inParts.GetDataList(2));
            inParts.CloseReader();
            atOnce.CloseReader();
        }

        [Theory]
        [InlineData("DL950")]
        [InlineData("DL350")]
        public void OpenReader_LoadsTheModelsOwnLibrary(string model)
        {
            WDFFileDataProvider provider = OpenAndReadInfo(WriteFile(model, new short[] { 7 }));

            Assert.True(provider.ReadData(0));
            // 7 x 0.5 - 1 = 2.5 for either model string, showing that the file opened and scaled
            // under both.
            Assert.Equal(new List<double> { 2.5 }, provider.GetDataList(0));
            provider.CloseReader();
        }

        [Fact]
        public void OpenReader_FailsAndLogs_ForUnknownModelMissingOrTruncatedFile()
        {
            string truncated = WriteFile("DL850E", new short[] { 1, 2, 3 });
            // Keeping 100 bytes cuts the first trace inside its date field: 48 header bytes plus 3
            // x 17 text bytes reach 99.
            File.WriteAllBytes(truncated, File.ReadAllBytes(truncated)[..100]);
            TextWriter stderr = Console.Error;
            StringWriter log = new StringWriter();
            // The log writer writes to Console.Error, so redirecting it here captures the
            // messages; the finally block restores the original writer.
            Console.SetError(log);
            try
            {
                // An unrecognized model string, a missing path and the truncated file each fail
                // with their own logged message.
                Assert.False(new WDFFileDataProvider().OpenReader(WriteFile("DL750", new short[] { 1 })));
                Assert.Contains("Error Failed to initialize File Access API", log.ToString());
                Assert.False(new WDFFileDataProvider().OpenReader(Path.Combine(dir, "missing.wdf")));
                Assert.Contains("Error ReadWdfType error", log.ToString());
                Assert.False(new WDFFileDataProvider().OpenReader(truncated));
                Assert.Contains("Error Error happened when opening wdf reader", log.ToString());
            }
            finally
            {
                Console.SetError(stderr);
            }
        }

        [Fact]
        public void API_AfterOpen_GivesBlockNumberAndIllegalData()
        {
            string path = WriteFile("DL850E", new short[] { 1 }, new short[] { 2 });
            WDFFileAccess access = new WDFFileAccess();
            Assert.True(access.Open(path));
            IntPtr handle = IntPtr.Zero;
            // Opens the file again through the raw API after the access object has loaded it; each
            // call is expected to return 0.
            Assert.Equal(0, access.API.WdfOpenFileEx(ref handle, path, (uint)WDFOpenModeKind.wdfOpenModeNormal));
            uint blockNumber = 0;
            double illegalData = 0;
            int enabled = 0;

            Assert.Equal(0, access.API.WdfGetTraceBlockNumber(handle, 1, ref blockNumber));
            Assert.Equal(0, access.API.WdfGetVIllegalData(handle, 1, 0, ref illegalData));
            Assert.Equal(0, access.API.WdfIsEnabledVIllegalData(handle, 1, ref enabled));
            Assert.Equal((1u, -99.0, 1), (blockNumber, illegalData, enabled));
            access.API.WdfCloseFile(ref handle);
            // Closing through the API resets the handle passed by reference to zero.
            Assert.Equal(IntPtr.Zero, handle);
            access.Close();
        }

        [Fact]
        public void CloseReader_ThenTheSameProviderReadsAnotherFile()
        {
            WDFFileDataProvider provider = OpenAndReadInfo(WriteFile("DL850E", new short[] { 1, 2 }, new short[] { 3, 4 }));
            Assert.True(provider.ReadData(0));
            provider.CloseReader();

            Assert.True(provider.OpenReader(WriteFile("DL950", new short[] { 4, 6, 8 })));
            Assert.True(provider.ReadInfo());
            Assert.True(provider.ReadData(0));
            // One tag and a null list for index 1 show that the second file's metadata replaced
            // the first's; 4, 6, 8 scale to 1, 2, 3 with 0.5 and -1.
            Assert.Equal(1, provider.TagNum);
            Assert.Equal(new List<double> { 1, 2, 3 }, provider.GetDataList(0));
            Assert.Null(provider.GetDataList(1));
            provider.CloseReader();
        }
        #endregion
    }
}
