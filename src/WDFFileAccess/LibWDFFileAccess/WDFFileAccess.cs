/*
 * Reads waveform files through a native library picked by the model name stored in the file
 * header. WDFFileAccess reads that name, loads the matching library through DllInvoke and binds
 * its exports into the delegate fields of a WDFFileAPI. WDFFileDataProvider drives the calls in
 * order: OpenReader loads the library and opens a native file handle, ReadInfo reads per-trace
 * names, units, scale, offset and sizes to build channels, ReadData pulls raw samples for each
 * trace through WdfGetScaleWave64Data and appends them to those channels, and CloseReader releases
 * the handle and then the library. The handle, the channel list and maxDataNum are the state these
 * steps share.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using MelviRix.Log;

#region entension
namespace MelviRix.Data.WDFFile
{
    public enum WDFStringLength
    {
        MAX_WDF_TRACE_NAME        = 17,
        MAX_WDF_BIT_NAME          = 17,
        MAX_WDF_V_UNIT            = 17,
        MAX_WDF_H_UNIT            = 17,
        MAX_WDF_DATE              = 33,
        MAX_WDF_TIME              = 33
    }
    /// <summary>
    /// Status codes returned by the native calls; the callers here treat only WDF_OK (0) as success
    /// and stop their chain of queries at the first other value.
    /// </summary>
    public enum WDFResultKind
    {
        WDF_OK                     =  0,
        WDF_ERR                    = 1000,
        WDF_ERR_Error              = -1,
        WDF_ERR_InvalidHandle      =  1,
        WDF_ERR_InvalidParameter   =  2,
        WDF_ERR_Open               =  100,
        WDF_ERR_Alloc              =  101,
        WDF_ERR_FileAccess         =  102,
        WDF_ERR_NotDualCap         =  105,
        WDF_ERR_UnknownVersion     =  200,
        WDF_ERR_UnknownFormat      =  201,
        WDF_ERR_ParamBoundary      =  300,
        WDF_ERR_DataValue          =  901,
        WDF_ERR_CantReadDataType   =  902
    }
    /// <summary>
    /// Sample formats a trace can report; ReadData decodes only wdfDataTypeSINT16 and appends
    /// nothing for the others.
    /// </summary>
    public enum WDFVDataType
    {
        wdfDataTypeUINT16    =0x10,
        wdfDataTypeSINT16    =0x11,
        wdfDataTypeLOGIC16   =0x14,
        wdfDataTypeUINT32    =0x20,
        wdfDataTypeSINT32    =0x21
    }
    /// <summary>
    /// Values WdfGetScaleWave64Data puts into each WDFAccessParam64 request, so a change here
    /// changes every sample fetch.
    /// </summary>
    public enum WDFAccessParam64DefaultValue
    {
        WDF_DEFAULT_ACSPRM64_VERSION    = 1,
        WDF_DEFAULT_ACSPRM64_PPRATE     = 0x20000,
        WDF_DEFAULT_ACSPRM64_WAVETYPE   = 0,
        WDF_DEFAULT_ACSPRM64_DATATYPE   = 0,
        WDF_DEFAULT_ACSPRM64_COMPMODE   = 0
    }
    /// <summary>
    /// ReadWdfType produces None for an unreadable or unmatched header and sets only three of the
    /// other members; GetDllFileName maps each member to a library file name.
    /// </summary>
    public enum WDFFileTypes
    {
        None,
        DL850,
        DL850E,
        DL350,
        DL950
    }
    public enum WDFOpenModeKind
    {
        wdfOpenModeNormal       = 0,/**< The normal open mode. */
        wdfOpenModeDualCapture      = 1 /**< The open mode for the dual capture data file. */
    }

    /// <summary>
    /// Request block for WdfGetScaleWave64, passed to it as a byte array and read back afterwards.
    /// With no layout attribute the fields are laid out sequentially in declared order, so
    /// reordering or retyping one changes the bytes the native side reads.
    /// </summary>
    public struct WDFAccessParam64
    {
        public uint version;
        public uint trace;
        public uint block;
        public long start;
        public long count;
        public long ppRate;
        public int waveType;
        public int dataType;
        /// <summary>
        /// Read back after the call; ReadData uses it as the number of samples in the buffer.
        /// </summary>
        public long cntOut;
        public System.IntPtr dst;
        public int box;
        public int compMode;
        public int rsv1;
        public int rsv2;
        public int rsv3;
        public int rsv4;
    };
    /// <summary>
    /// Managed signatures for the library's exports; each returns a WDFResultKind code, and
    /// StringBuilder arguments receive text written by the native side into the caller-sized
    /// buffer.
    /// </summary>
    public delegate int DGWdfOpenFileEx(ref IntPtr handle, string fileName, uint mode);
    public delegate int DGWdfCloseFile(ref IntPtr handle);
    public delegate int DGWdfGetTraceNumber(IntPtr handle, ref uint traceNumber);
    public delegate int DGWdfGetTraceName(IntPtr handle, uint trace, StringBuilder traceName);
    public delegate int DGWdfGetTraceBlockNumber(IntPtr handle, uint trace, ref uint blockNumber);
    public delegate int DGWdfGetHUnit(IntPtr handle, uint trace, uint block, StringBuilder hUnit);
    public delegate int DGWdfGetHResolution(IntPtr handle, uint trace, uint block, ref double hResolution);
    public delegate int DGWdfGetHOffset(IntPtr handle, uint trace, uint block, ref double hOffset);
    public delegate int DGWdfGetVUnit(IntPtr handle, uint trace, uint block, StringBuilder vUnit);
    public delegate int DGWdfGetVOffset(IntPtr handle, uint trace, uint block, ref double vOffset);
    public delegate int DGWdfGetVResolution(IntPtr handle, uint trace, uint block, ref double vResolution);
    public delegate int DGWdfGetVDataType(IntPtr handle, uint trace, uint block, ref WDFVDataType vDataType);
    public delegate int DGWdfGetDate(IntPtr handle, uint trace, uint block, StringBuilder date);
    public delegate int DGWdfGetTime(IntPtr handle, uint trace, uint block, StringBuilder time);
    public delegate int DGWdfGetBlockSize64(IntPtr handle, uint trace, uint block, ref long blockSize);
    /// <summary>
    /// Takes the serialized WDFAccessParam64; WdfGetScaleWave64Data reads cntOut back out of the
    /// same array after the call.
    /// </summary>
    public delegate int DGWdfGetScaleWave64(IntPtr handle, byte[] param);
    public delegate int DGWdfGetVIllegalData(IntPtr handle, uint trace, uint block, ref double vIllegalData);
    public delegate int DGWdfIsEnabledVIllegalData(IntPtr handle, uint trace, ref int enable);
}
#endregion

#region WDF access API class
namespace MelviRix.Data.WDFFile
{
    /// <summary>
    /// Chooses and loads the native library matching a file's model and exposes its exports through
    /// API; the loaded library is held in dll until Close.
    /// </summary>
    public class WDFFileAccess
    {
        #region definition
        private DllInvoke dll = new DllInvoke();
        #endregion

        #region public method
        public WDFFileAPI API = new WDFFileAPI();
        public WDFFileAccess()
        { 
        
        }
        /// <summary>
        /// Returns false without loading anything when the header can't be read or names an unknown
        /// model, and logs when the library itself fails to load. On success every delegate in API
        /// is rebound to the newly loaded library.
        /// </summary>
        public bool Open(string filePath)
        {
            WDFFileTypes type = WDFFileTypes.None;
            bool result = ReadWdfType(filePath, out type);
            if (result)
            {
                string dllFileName = GetDllFileName(type);
                result = dll.Open(dllFileName);
                if (result)
                {
                    // Each string must match an export name exactly; its address is converted to
                    // the delegate type passed alongside.
                    API.WdfOpenFileEx = (DGWdfOpenFileEx)dll.Invoke("WdfOpenFileEx", typeof(DGWdfOpenFileEx));
                    API.WdfCloseFile = (DGWdfCloseFile)dll.Invoke("WdfCloseFile", typeof(DGWdfCloseFile));
                    API.WdfGetTraceNumber = (DGWdfGetTraceNumber)dll.Invoke("WdfGetTraceNumber", typeof(DGWdfGetTraceNumber));
                    API.WdfGetTraceName = (DGWdfGetTraceName)dll.Invoke("WdfGetTraceName", typeof(DGWdfGetTraceName));
                    API.WdfGetTraceBlockNumber = (DGWdfGetTraceBlockNumber)dll.Invoke("WdfGetTraceBlockNumber", typeof(DGWdfGetTraceBlockNumber));
                    API.WdfGetHUnit = (DGWdfGetHUnit)dll.Invoke("WdfGetHUnit", typeof(DGWdfGetHUnit));
                    API.WdfGetHResolution = (DGWdfGetHResolution)dll.Invoke("WdfGetHResolution", typeof(DGWdfGetHResolution));
                    API.WdfGetHOffset = (DGWdfGetHOffset)dll.Invoke("WdfGetHOffset", typeof(DGWdfGetHOffset));
                    API.WdfGetVUnit = (DGWdfGetVUnit)dll.Invoke("WdfGetVUnit", typeof(DGWdfGetVUnit));
                    API.WdfGetVOffset = (DGWdfGetVOffset)dll.Invoke("WdfGetVOffset", typeof(DGWdfGetVOffset));
                    API.WdfGetVResolution = (DGWdfGetVResolution)dll.Invoke("WdfGetVResolution", typeof(DGWdfGetVResolution));
                    API.WdfGetVDataType = (DGWdfGetVDataType)dll.Invoke("WdfGetVDataType", typeof(DGWdfGetVDataType));
                    API.WdfGetDate = (DGWdfGetDate)dll.Invoke("WdfGetDate", typeof(DGWdfGetDate));
                    API.WdfGetTime = (DGWdfGetTime)dll.Invoke("WdfGetTime", typeof(DGWdfGetTime));
                    API.WdfGetBlockSize64 = (DGWdfGetBlockSize64)dll.Invoke("WdfGetBlockSize64", typeof(DGWdfGetBlockSize64));
                    API.WdfGetScaleWave64 = (DGWdfGetScaleWave64)dll.Invoke("WdfGetScaleWave64", typeof(DGWdfGetScaleWave64));
                    API.WdfGetVIllegalData = (DGWdfGetVIllegalData)dll.Invoke("WdfGetVIllegalData", typeof(DGWdfGetVIllegalData));
                    API.WdfIsEnabledVIllegalData = (DGWdfIsEnabledVIllegalData)dll.Invoke("WdfIsEnabledVIllegalData", typeof(DGWdfIsEnabledVIllegalData));
                }
                else
                {
                    LogWriter.Instance.WriteToLog(EventLogEntryType.Error, string.Format("Load WDF file access dll failed. FilePath:{0}", filePath));
                }
            }
            return result;
        }
        
        /// <summary>
        /// The API delegates point into the freed library, so none may be called after this until
        /// Open runs again.
        /// </summary>
        public void Close()
        {
            dll.Close();
        }
        #endregion

        #region private method
        /// <summary>
        /// Reads the first 40 bytes, decodes the 7 bytes at offset 32 as UTF-8, strips NUL
        /// characters and compares the rest with enum member names. Example: a five-letter name
        /// followed by two NULs becomes those five letters and matches the member of that name. A
        /// file under 40 bytes, an I/O exception or a name matching none of the three checked
        /// members gives false with type None.
        /// </summary>
        private static bool ReadWdfType(string filePath, out WDFFileTypes type)
        {
            const int modelLength = 7;
            const int modelPosition = 32;
            bool result = false;
            type = WDFFileTypes.None;
            string model = "";

            try
            {
                FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                // 2 * 20 = 40 bytes covers offsets 0 to 39, enough for the 7-byte field that ends
                // at offset 38.
                byte[] bytes = new byte[2 * 20];
                int count = fs.Read(bytes, 0, bytes.Length);
                if (count == bytes.Length)
                {
                    model = Encoding.UTF8.GetString(bytes, modelPosition, modelLength);
                    result = true;
                }
                fs.Close();

            }
            catch (Exception e)
            {
                result = false;
                LogWriter.Instance.WriteToLog(EventLogEntryType.Error, string.Format("ReadWdfType error. Exception:{0}", e.Message));
            }

            if (result)
            {
                if (model.Replace("\0", "") == WDFFileTypes.DL850E.ToString()) type = WDFFileTypes.DL850E;
                else if (model.Replace("\0", "") == WDFFileTypes.DL950.ToString()) type = WDFFileTypes.DL950;
                else if (model.Replace("\0", "") == WDFFileTypes.DL350.ToString()) type = WDFFileTypes.DL350;
				else
				{
					type = WDFFileTypes.None;
					result = false;
				}
            }
            return result;
        }

        /// <summary>
        /// Every branch overwrites the initial value, so the returned name depends only on type;
        /// Open calls this only after ReadWdfType succeeded, so None, which falls to the default,
        /// is not passed from there.
        /// </summary>
        private string GetDllFileName(WDFFileTypes type)
        {
            string dll = "DL850E.dll";
            switch (type)
            {
                case WDFFileTypes.DL850E: dll = "DL850E.dll"; break;
                case WDFFileTypes.DL850: dll = "DL850.dll"; break;
                case WDFFileTypes.DL350: dll = "DL350.dll"; break;
                case WDFFileTypes.DL950: dll = "DL950.dll"; break;
                default: dll = "DL350.dll"; break;
            }
            return dll;
        }
        #endregion
    }
}
#endregion

#region WDF access API class
namespace MelviRix.Data.WDFFile
{
    /// <summary>
    /// Holds one delegate per native export; the fields stay null until WDFFileAccess.Open binds
    /// them after the library loads.
    /// </summary>
    public class WDFFileAPI
    {
        #region definition
        public DGWdfOpenFileEx WdfOpenFileEx;
        public DGWdfCloseFile WdfCloseFile;
        public DGWdfGetTraceNumber WdfGetTraceNumber;
        public DGWdfGetTraceName WdfGetTraceName;
        public DGWdfGetTraceBlockNumber WdfGetTraceBlockNumber;
        public DGWdfGetHUnit WdfGetHUnit;
        public DGWdfGetHResolution WdfGetHResolution;
        public DGWdfGetHOffset WdfGetHOffset;
        public DGWdfGetVUnit WdfGetVUnit;
        public DGWdfGetVOffset WdfGetVOffset;
        public DGWdfGetVResolution WdfGetVResolution;
        public DGWdfGetVDataType WdfGetVDataType;
        public DGWdfGetDate WdfGetDate;
        public DGWdfGetTime WdfGetTime;
        public DGWdfGetBlockSize64 WdfGetBlockSize64;
        public DGWdfGetScaleWave64 WdfGetScaleWave64;
        public DGWdfGetVIllegalData WdfGetVIllegalData;
        public DGWdfIsEnabledVIllegalData WdfIsEnabledVIllegalData;

        #endregion

        #region static method
        /// <summary>
        /// Allocates count * 4 bytes, pins them so the native side can write through dst, builds a
        /// request from the defaults, serializes it and calls the export, then on WDF_OK takes
        /// cntOut from the returned bytes; any other code sets cntOut to 0. Example: count 1000
        /// gives a 4000-byte buffer, and 1000 SINT16 samples fill only its first 2000 bytes. The
        /// data array is returned even when the call fails.
        /// </summary>
        public static int WdfGetScaleWave64Data(DGWdfGetScaleWave64 WdfGetScaleWave64, IntPtr handle, uint trace, uint block, long start, long count, ref long cntOut, out byte[] data)
        {
            int result = 0;
            // Four bytes per requested sample fits the widest sample type listed in WDFVDataType.
            int length = (int)count * 4;
            data = new byte[length];

            // Pinning stops the garbage collector from moving data while the native code writes
            // through the raw address stored in dst.
            var pinned = System.Runtime.InteropServices.GCHandle.Alloc(data, System.Runtime.InteropServices.GCHandleType.Pinned);
            IntPtr pinnedPtr = pinned.AddrOfPinnedObject();

            WDFAccessParam64 param = new WDFAccessParam64
            {
                version = (uint)WDFAccessParam64DefaultValue.WDF_DEFAULT_ACSPRM64_VERSION,
                trace = trace,
                block = block,
                start = start,
                count = count,
                ppRate = (uint)WDFAccessParam64DefaultValue.WDF_DEFAULT_ACSPRM64_PPRATE,
                waveType = (int)WDFAccessParam64DefaultValue.WDF_DEFAULT_ACSPRM64_WAVETYPE,
                dataType = (int)WDFAccessParam64DefaultValue.WDF_DEFAULT_ACSPRM64_DATATYPE,
                cntOut = cntOut,
                dst = pinnedPtr,
                box = 0,
                compMode = (int)WDFAccessParam64DefaultValue.WDF_DEFAULT_ACSPRM64_COMPMODE,
                rsv1 = 0,
                rsv2 = 0,
                rsv3 = 0,
                rsv4 = 0
            };
            // The export receives bytes, not the struct, so values it writes back are only seen by
            // deserializing rparam afterwards.
            byte[] rparam = MelviRix.Data.BinaryFile.StructBytesConvertor.StructToBytes(param);
            result = WdfGetScaleWave64(handle, rparam);
            if (result == (int)WDFResultKind.WDF_OK)
            {
                param = MelviRix.Data.BinaryFile.StructBytesConvertor.BytesToStruct<WDFAccessParam64>(rparam, 0);
                cntOut = param.cntOut;
            }
            else cntOut = 0;
            if (pinned.IsAllocated) pinned.Free();
            return result;
        }

        #endregion

    }
}
#endregion

#region WDF data provider class
namespace MelviRix.Data.WDFFile
{
    using MelviRix.Data.Core;
    using MelviRix.Data.Provider;

    /// <summary>
    /// Fills the in-memory channels of MemDataProvider from a file of this format; the writer, mark
    /// and byte-range read methods return false or do nothing.
    /// </summary>
    public class WDFFileDataProvider : MemDataProvider
    {
        #region const
        /// <summary>
        /// Only block 0 of each trace is read; ReadInfo also passes this value as the trace
        /// argument for date, time and horizontal resolution and offset, so those come from trace
        /// 0.
        /// </summary>
        const int blockNo = 0;
        #endregion

        #region definition
        private string path = "";
        private IntPtr handle = IntPtr.Zero;
        /// <summary>
        /// Decimal places given to every tag and its channel.
        /// </summary>
        private short deciPos = 4;
        private WDFFileAccess FA = new WDFFileAccess();
        #endregion

        #region basic method
        /// <summary>
        /// fastMode is passed to CreateChannels in ReadInfo, and ReadInfo and ReadData treat every
        /// channel as FastChannelData.
        /// </summary>
        public WDFFileDataProvider()
        {
            fastMode = true;
            dataStatusExist = false;
            marks = new List<DataMark>();
        }

        public void CompressData()
        {
            foreach (IChannel ch in channels)
            {
                ch.CompressData();
            }
        }

        /// <summary>
        /// Returns null when no channel exists at chIndex or its data list is not a
        /// List&lt;double&gt;.
        /// </summary>
        public List<double> GetDataList(int chIndex)
        {
            List<double> list = null;
            IChannel ichannel = GetChannel(chIndex);
            if (ichannel != null)
                list = (ichannel.GetDataList() as List<double>);
            return list;
        }

        #endregion

        #region data reader method

        /// <summary>
        /// Samples per trace as set by ReadInfo, the smallest block size found across traces.
        /// </summary>
        public long FileDataNum
        {
            get
            {
                return maxDataNum;
            }
        }

        public bool OpenWriter(string path)
        {
            return false;
        }

        /// <summary>
        /// Loads the library for the file's model, then opens a native handle on the same path;
        /// success needs both WDF_OK and a non-zero handle. ReadInfo and ReadData return false
        /// while no handle is open.
        /// </summary>
        public bool OpenReader(string path)
        {
            bool result = FA.Open(path);
            if (result)
            {
                this.path = path;
                WDFResultKind ret = (WDFResultKind)FA.API.WdfOpenFileEx(ref handle, path, (uint)WDFOpenModeKind.wdfOpenModeNormal);
                result = (ret == WDFResultKind.WDF_OK) && (handle != IntPtr.Zero);
                if (!result) LogWriter.Instance.WriteToLog(EventLogEntryType.Error, "Error happened when opening wdf reader");
            }
            else
                LogWriter.Instance.WriteToLog(EventLogEntryType.Error, "Failed to initialize File Access API when opening wdf reader.");
            return result;
        }

        public void CloseWriter()
        { 
        }

        /// <summary>
        /// Closes the file handle before freeing the library, since WdfCloseFile is one of that
        /// library's exports.
        /// </summary>
        public void CloseReader()
        {
            if (handle != IntPtr.Zero) FA.API.WdfCloseFile(ref handle);
            FA.Close();
        }

        public void MergeMarkFile()
        { 
        }

        /// <summary>
        /// Reads the trace count, then date, time and horizontal resolution and offset, then for
        /// each trace its name, units, vertical resolution and offset and block size, stopping at
        /// the first non-OK code. Only when all calls succeed does it set maxDataNum and create one
        /// channel per trace with that trace's scale and offset. Returns false when no handle is
        /// open or any call fails.
        /// </summary>
        public bool ReadInfo()
        {
            bool result = false;
            if (handle != IntPtr.Zero)
            {
                uint traceNumber = 0;
                WDFResultKind ret = (WDFResultKind)FA.API.WdfGetTraceNumber(handle, ref traceNumber);
                StringBuilder date = new StringBuilder(256);
                StringBuilder time = new StringBuilder(256);
                double hResolution = 1;
                if (ret == WDFResultKind.WDF_OK) ret = (WDFResultKind)FA.API.WdfGetDate(handle, blockNo, blockNo, date);
                if (ret == WDFResultKind.WDF_OK) ret = (WDFResultKind)FA.API.WdfGetTime(handle, blockNo, blockNo, time);
                if (ret == WDFResultKind.WDF_OK) ret = (WDFResultKind)FA.API.WdfGetHResolution(handle, blockNo, blockNo, ref hResolution);
                double hOffset = 0;
                if (ret == WDFResultKind.WDF_OK) ret = (WDFResultKind)FA.API.WdfGetHOffset(handle, blockNo, blockNo, ref hOffset);
                DateTime startDate = DateTime.Now;
                // If the text doesn't parse, TryParse sets startDate to DateTime.MinValue,
                // replacing the DateTime.Now assigned above.
                DateTime.TryParse(date.ToString() + " " + time.ToString(), out startDate);
                // Seconds are dropped and replaced by hOffset: 10:15:42 with hOffset -0.5 gives
                // 10:14:59.5.
                DateTime start = (new DateTime(startDate.Year, startDate.Month, startDate.Day, startDate.Hour, startDate.Minute, 0)).AddSeconds(hOffset);
                tags = new List<TagInfo>();
                List<double> scale = new List<double>();
                List<double> offset = new List<double>();
                StringBuilder[] traceName = new StringBuilder[traceNumber];
                StringBuilder[] vUnit = new StringBuilder[traceNumber];
                StringBuilder[] hUnit = new StringBuilder[traceNumber];
                // Starting at long.MaxValue lets the first trace's size win; sizes 5000, 4800 and
                // 5000 leave 4800, so every channel is sized to the shortest trace.
                long blockSize = long.MaxValue;
                for (uint t = 0; (t < traceNumber) && (ret == WDFResultKind.WDF_OK); t++)
                {
                    traceName[t] = new StringBuilder(256);
                    vUnit[t] = new StringBuilder(256);
                    hUnit[t] = new StringBuilder(256);
                    double vResolution = 0;
                    double vOffset = 0;
                    ret = (WDFResultKind)FA.API.WdfGetTraceName(handle, t, traceName[t]);
                    if (ret == WDFResultKind.WDF_OK) ret = (WDFResultKind)FA.API.WdfGetVUnit(handle, t, blockNo, vUnit[t]);
                    if (ret == WDFResultKind.WDF_OK) ret = (WDFResultKind)FA.API.WdfGetHUnit(handle, t, blockNo, hUnit[t]);
                    // On full success scale and offset hold one entry per trace, in trace order,
                    // which is what the loop after CreateChannels indexes.
                    if (ret == WDFResultKind.WDF_OK)
                    {
                        ret = (WDFResultKind)FA.API.WdfGetVResolution(handle, t, blockNo, ref vResolution);
                        scale.Add(vResolution);
                    }
                    if (ret == WDFResultKind.WDF_OK)
                    {
                        ret = (WDFResultKind)FA.API.WdfGetVOffset(handle, t, blockNo, ref vOffset);
                        offset.Add(vOffset);
                    }
                    if (ret == WDFResultKind.WDF_OK)
                    {
                        long size = 0;
                        ret = (WDFResultKind)FA.API.WdfGetBlockSize64(handle, t, blockNo, ref size);
                        if (size < blockSize) blockSize = size;
                    }
                    // A tag is added for each trace visited, even one whose calls failed; the
                    // fixed values here are the same for every trace, with index 0-based and
                    // devChNo and no 1-based.
                    tags.Add(new TagInfo
                    {
                        index = (short)t,
                        tagNo = traceName[t].ToString(),
                        tagComment = traceName[t].ToString(),
                        decimalPoint = deciPos,
                        devIndex = 0,
                        devChNo = (int)t + 1,
                        dataType = 1028,
                        channelInfo = new ChannelInfo
                        {
                            no = (int)t + 1,
                            type = 260,
                            unit = vUnit[t].ToString(),
                            decimalPoint = deciPos,
                            tagNo = traceName[t].ToString(),
                            tagComment = traceName[t].ToString(),
                            min = -100, max = 100, rangeMin = -100, rangeMax = 100, origMin = -100, origMax = 100,
                            alarmTypes = new short[4],
                            alarmValues = new double[4]
                        }
                    });
                    
                }
                if (ret == WDFResultKind.WDF_OK)
                {
                    // maxDataNum caps every later ReadData request.
                    maxDataNum = (int)blockSize;
                    CreateChannels(tags, 0, start, hResolution, maxDataNum, dataStatusExist, fastMode);
                    // Channel i takes scale[i] and offset[i], the values read for trace i.
                    for (int i = 0; i < channels.Count; i++)
                    {
                        FastChannelData fcd = channels[i] as FastChannelData;
                        fcd.Scale = scale[i];
                        fcd.Offset = offset[i];
                    }
                    result = true;

                }
                else
                {
                    result = false;
                    LogWriter.Instance.WriteToLog(EventLogEntryType.Error, "Error happened when reading file info");
                }
            }
            return result;
        }

        /// <summary>
        /// Passing -1 reads from startNo to the end of the shortest trace; nextNo is discarded.
        /// </summary>
        public bool ReadData(long startNo, int requestDataNum = -1)
        {
            long nextNo;
            return ReadData(startNo, requestDataNum, out nextNo);
        }
        
        /// <summary>
        /// Clamps the request to the samples left before maxDataNum, then for each trace fetches
        /// from block 0, decodes the samples and appends them to that channel at startNo. Example:
        /// maxDataNum 10000, startNo 9000 and a request of 5000 become 1000. nextNo is startNo plus
        /// the count returned for the last trace, and the result reflects only the last status code
        /// set in the loop; it is false with no open handle.
        /// </summary>
        public bool ReadData(long startNo, int requestDataNum, out long nextNo)
        {
            bool result = false;
            nextNo = -1;
            if (handle != IntPtr.Zero)
            {
                WDFResultKind ret = WDFResultKind.WDF_OK;
                if (requestDataNum == -1)
                    requestDataNum = (int)(maxDataNum - startNo);
                if (requestDataNum > (int)(maxDataNum - startNo))
                    requestDataNum = (int)(maxDataNum - startNo);

                for (int i = 0; i < this.TagNum; i++)
                {
                    FastChannelData fcd = channels[i] as FastChannelData;
                    List<short> dataList = new List<short>();
                    byte[] data;
                    long cntOut = 0;
                    // Samples are appended as raw integers; the Scale and Offset set in ReadInfo
                    // stay on the channel and are not applied here.
                    ret = (WDFResultKind)WDFFileAPI.WdfGetScaleWave64Data(FA.API.WdfGetScaleWave64, handle, (uint)i,
                                            blockNo, startNo, requestDataNum, ref cntOut, out data);
                    nextNo = startNo + cntOut;
                    if (ret == WDFResultKind.WDF_OK && data != null)
                    {
                        WDFVDataType vDataType = WDFVDataType.wdfDataTypeSINT16;
                        // The type is queried after the fetch and decides how the buffer is read;
                        // SINT16 samples take two bytes each in machine byte order, so cntOut 3
                        // reads offsets 0, 2 and 4.
                        if (ret == WDFResultKind.WDF_OK) ret = (WDFResultKind)FA.API.WdfGetVDataType(handle, (uint)i, blockNo, ref vDataType);
                        switch (vDataType)
                        {
                            case WDFVDataType.wdfDataTypeSINT16:
                                {
                                    for (int n = 0; n < cntOut; n++)
                                    {
                                        short v = BitConverter.ToInt16(data, n * 2);
                                        dataList.Add(v);
                                    }
                                    break;
                                }
                        }

                        // An empty list, from another data type or zero samples, leaves the
                        // channel unchanged; otherwise each appended chunk is compressed straight
                        // away.
                        if (dataList.Count > 0)
                        {
                            fcd.AppendData(startNo, dataList);
                            fcd.CompressData();
                        }
                    }
                }
                result = (ret == WDFResultKind.WDF_OK);
            }
            return result;
        }

        public bool ReadData(ref long startNo, ref long endNo, out byte[] data)
        {
            data = null;
            return false;
        }

        public bool ReadMark(int startNo, int dataNum = -1)
        {
            return false;
        }

        public bool ReadMark(out List<DataMark> marks)
        {
            marks = new List<DataMark>();
            return false;
        }

        public bool WriteInfo()
        {
            return false;
        }

        public bool WriteData()
        {
            return false;
        }

        public bool WriteMark()
        {
            return false;
        }
        
        public double GetScale()
        {
            return this.TagNum;
        }
        #endregion
    }
}
#endregion
