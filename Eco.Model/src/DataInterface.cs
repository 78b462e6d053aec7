/*
 * Declares platform-invoke entry points into the native EcoData.dll for reading and updating an
 * experiment data file. zd_OpenFile returns a handle that each other function takes as its first
 * argument, and zd_CloseFile releases it, so the other calls belong between those two. Every
 * function returns an int; the zd_CloseFile comment describes zero as success and negative values
 * as failure codes. List data is read by asking for a size first, then passing an array of that
 * size together with the count.
 */
using System;
using System.Runtime.InteropServices;
using Lorroza;
using Lorroza.Enumerations;
using Lorroza.Structs;
using Lorroza.SessionInformation.Structs;

namespace Eco.Model
{
    /// <summary>
    /// Holds only extern declarations and keeps no managed state between calls. The declarations
    /// that leave CharSet unset pass no strings, and only zd_OpenFile sets SetLastError, so
    /// Marshal.GetLastWin32Error is meaningful only right after that call. Arrays marked [In][Out]
    /// are copied back after the call, so the caller allocates them at the length it passes
    /// alongside, for example the value given in nListSize.
    /// </summary>
    public class DataInterface
    {
        // open a data file, parameter is data file path/name
        // return value is hFile, a file handle to file
        [DllImport("EcoData.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int zd_OpenFile(String fileName);

        // zd_CloseFile , input parameter is a hFile handle, which is returned from above zd_OpenFile 
        // return value is 0: success, negative are failure code
        [DllImport("EcoData.dll")]
        public static extern int zd_CloseFile(long fileHandle);

        // zd_GetSession
        [DllImport("EcoData.dll")]
        public static extern int zd_GetSession(int fileHandle, ref zd_Session pSession);

        // zd_ChangeExperimentType
        /// <summary>
        /// Updates a data file to be of a different ExperimentType.
        /// </summary>
        /// <param name="fileHandle">handle to already opened data file</param>
        /// <param name="pSession">session info containing new ExperimentType</param>
        [DllImport("EcoData.dll")]
        public static extern int zd_ChangeExperimentType(int fileHandle, ref zd_Session pSession);

        // zd_SetSession
        [DllImport("EcoData.dll")]
        public static extern int zd_SetSession(int fileHandle, ref zd_Session pSession);

        // zd_GetAmpliconDefaultAnalysisSettings
        [DllImport("EcoData.dll")]
        public static extern int zd_GetAmpliconDefaultAnalysisSettings(int fileHandle, ref zd_AmpliconAnalysisSettings pToAnSet);

        /// <summary>
        /// Like the other functions taking a ref struct, the caller's struct goes by reference so
        /// the native code writes the run details into it; the managed struct layout must match the
        /// native definition, or fields come back shifted. zd_ExecuteTunnelCommand below marshals
        /// its object[] as a SAFEARRAY of VARIANTs in both directions, so each element must be
        /// convertible to a VARIANT.
        /// </summary>
        [DllImport("EcoData.dll")]
        public static extern int zd_GetRunInfo(int fileHandle, ref zd_RunInfo pRunInfo);

        // tunnel command
        [DllImport("EcoData.dll")]
        public static extern int zd_ExecuteTunnelCommand(int fileHandle, int tunnelCommandId, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] ref object[] ppsaVarTunnelData);

        // zd_GetWell
        [DllImport("EcoData.dll")]
        public static extern int zd_GetWell(int fileHandle, int index, ref zd_Well pWell);

        // zd_SetWell
        [DllImport("EcoData.dll")]
        public static extern int zd_SetWell(int fileHandle, int index, ref zd_Well pWell);

        // zd_GetAmpliconList
        // Get whole amplicon list in file
        [DllImport("EcoData.dll")]
        public static extern int zd_GetAmpliconList(int fileHandle, ref zd_AmpliconList pAmpliconList);

        // zd_ClearAmpliconList
        // remove all ampliconlist in file
        [DllImport("EcoData.dll")]
        public static extern int zd_ClearAmpliconList(int fileHandle);

        // zd_SetAmpliconList
        // Set whole ampliconList to file
        [DllImport("EcoData.dll")]
        public static extern int zd_SetAmpliconList(int fileHandle, ref zd_AmpliconList pAmpliconList, Boolean clearAmplicons);

        // zd_GetAmplicon
        // Get a specified amplicon from file
        [DllImport("EcoData.dll")]
        public static extern int zd_GetAmplicon(int fileHandle, int index, ref zd_Amplicon pAmplicon);

        // zd_SetAmplicon
        // replace a specific amplicon to file
        [DllImport("EcoData.dll")]
        public static extern int zd_SetAmplicon(int fileHandle, int index, ref zd_Amplicon pAmplicon);

        /// <summary>
        /// Takes no index, unlike zd_SetAmplicon, which addresses an existing position.
        /// zd_SetAmpliconList below takes a Boolean that default marshaling sends as a four-byte
        /// Win32 BOOL, and zd_GetGenotypeCallRecordList takes its size by ref so the native side
        /// can update the count.
        /// </summary>
        [DllImport("EcoData.dll")]
        public static extern int zd_AppendAmplicon(int fileHandle, ref zd_Amplicon pAmplicon);

        // zd_GetSampleListSize
        [DllImport("EcoData.dll")]
        public static extern int zd_GetSampleListSize(int fileHandle);

        // zd_GetGenotypeControlListSize
        [DllImport("EcoData.dll")]
        public static extern int zd_GetGenotypeControlListSize(int fileHandle);


        // zd_GetGenotypeControlList
        [DllImport("EcoData.dll")]
        public static extern int zd_GetGenotypeControlList(int fileHandle,
        int controlId, int nListSize,
        [In][Out] zd_GenotypeCall[] pDestGenotypeControlList);

        // zd_GetNumMarkers 
        [DllImport("EcoData.dll")]
        public static extern int zd_GetNumMarkers(int fileHandle);

        // zd_GetMarker
        [DllImport("EcoData.dll")]
        public static extern int zd_GetMarker(int fileHandle, int index, ref zd_Marker pMarker);

        // zd_GetGenotypeCallRecordListSize
        // Note: ampliconMarkerId is index
        [DllImport("EcoData.dll")]
        public static extern int zd_GetGenotypeCallRecordListSize(int fileHandle, int wellId, int ampliconMarkerId);

        // zd_GetGenotypeCallRecordList
        // Note: ampliconMarkerId is index
        [DllImport("EcoData.dll")]
        public static extern int zd_GetGenotypeCallRecordList(int fileHandle,
        int wellId, int ampliconMarkerId, ref int nListSize,
        [In][Out] zd_GenotypeCallRecord[] pDestGenotypeCallRecordList);

        // zd_GetSample
        [DllImport("EcoData.dll")]
        public static extern int zd_GetSample(int fileHandle, int index, ref zd_Sample pSample);

        // zd_GetTCProtocol
        [DllImport("EcoData.dll")]
        public static extern int zd_GetTCProtocol(int fileHandle, ref zd_TCProtocol protocal);

        // zd_GetStageInx
        [DllImport("EcoData.dll")]
        public static extern int zd_GetStageInx(int fileHandle, int index, ref zd_TCStage pTCStage);

        // zd_GetStepInx
        [DllImport("EcoData.dll")]
        public static extern int zd_GetStepInx(int fileHandle, int stageHandle, int stepIndex, ref zd_TCStep pTCStep);

        // zd_GetResultCount
        [DllImport("EcoData.dll")]
        public static extern int zd_GetResultCount(int fileHandle, int wellIndex, enumResultType type);

        // zd_GetResultDetailsEx
        [DllImport("EcoData.dll")]
        public static extern int zd_GetResultDetailsEx(int fileHandle, int wellIndex, enumResultType type, int iResult, ref int lValSize, ref int dValSize, ref int xValLen, ref int yValLen);

        // zd_GetResult_lVals
        [DllImport("EcoData.dll")]
        public static extern int zd_GetResult_lVals(int fileHandle, int resultHandle, int[] plVal, int lValLen);

        // zd_GetResultCurve
        [DllImport("EcoData.dll")]
        public static extern int zd_GetResultCurve(int fileHandle, int resultHandle, double[] pCurve, int curveLen);

        // zd_GetResult_XY_Curve
        [DllImport("EcoData.dll")]
        public static extern int zd_GetResult_XY_Curve(int fileHandle, int resultHandle, double[] pXVals, double[] pYVals, int curveLen);

        // zd_GetWellTableResult
        [DllImport("EcoData.dll")]
        public static extern int zd_GetWellTableResult(int fileHandle, int wellId, int ampliconId, ref int nMaxPeak, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] ref Array retVarColumnDescriptor,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] ref object[,] retVariantTable);

        // zd_DoAnalysis
        [DllImport("EcoData.dll")]
        public static extern int zd_DoAnalysis(int fileHandle);

        // zd_GetDefinedWellCount
        [DllImport("EcoData.dll")]
        public static extern int zd_GetDefinedWellCount(int fileHandle);

        // zd_GetRqAnalysisSettings
        [DllImport("EcoData.dll")]
        public static extern int zd_GetRqAnalysisSettings(int fileHandle, ref zd_RqAnalysisSettings pToZdAnSet);
    }
}
