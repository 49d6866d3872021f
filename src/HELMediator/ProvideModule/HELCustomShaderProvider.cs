/*
 * Binds a native compiler in HCSLCompiler.dll that turns HCSL shader source into ShaderLab text,
 * and wraps a call to it. Compile reads the main source and every library file and copies paths
 * and sources into unmanaged arrays of ANSI string pointers. It then calls the native function
 * with a 1024-byte log buffer, writes the result file on success and forwards the log to the Unity
 * console. Provide records only the material's instance ID.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using System.IO;
using System.Runtime.InteropServices;
using UnityEditor;
using UnityEngine;
using HEOExporter.HEOComponent;
using HEOExporter.HEO;


namespace HELMediator.ProvideModule

{
    public class HELCustomShaderProvider
    {
        const string dllName = "HCSLCompiler.dll";

        /// <summary>
        /// The two list pointers are arrays of ANSI string pointers, HCSLLibFilePathCount long.
        /// SrcBufferSize gives the size of LogBuffer. The compile outcome comes back through
        /// result, and the return value points to the ANSI output text.
        /// </summary>
        [DllImport(dllName)]
        public static extern IntPtr CompileHCSL2Lab([MarshalAs(UnmanagedType.LPStr)]
        string HCSLSource, [MarshalAs(UnmanagedType.LPStr)] string HCSLFilePath, IntPtr pHCSLLibSourceList, IntPtr pHCSLLibFilePathList, int HCSLLibFilePathCount,
        IntPtr LogBuffer, int SrcBufferSize, out int DstBufferSize, out int LogResult, ref bool result);

        public static bool Provide(IHEOCustomShaderComponent heoCustomShader, Material material)
        {
            heoCustomShader.InternalDataStorage.Add("InstanceID", material.GetInstanceID());
            return true;
        }

        /// <summary>
        /// Returns false when the main path or any library path is empty. A file read or native
        /// failure is rethrown as an Exception whose message carries the original text after a
        /// prefix.
        /// </summary>
        public static bool Compile(string HCSLFilePath, string ShaderLabFilePath, List<string> HCSLLibPathList)
        {
            bool result = false;

            var HCSLLibPathArray = HCSLLibPathList.ToArray();
            // The pointer array takes IntPtr.Size bytes per library, and each slot holds an ANSI
            // copy of one path.
            IntPtr pHCSLLibFilePathList = Marshal.AllocHGlobal(IntPtr.Size * HCSLLibPathArray.Length);

            for (int i = 0; i < HCSLLibPathArray.Length; i++)
            {

                IntPtr item = Marshal.StringToHGlobalAnsi(HCSLLibPathArray[i]);
                Marshal.WriteIntPtr(pHCSLLibFilePathList, IntPtr.Size * i, item);
            }

            // The log buffer is 1024 bytes, the same size passed to the native call. The finally
            // block frees it on every exit from the try, including the early returns.
            var Logs = Marshal.AllocHGlobal(1024);
            try
            {
                // default for bool is false, so each early return reports failure.
                if (HCSLFilePath == string.Empty)
                    return default;
               
                var HCSLSourceText = File.ReadAllText(HCSLFilePath);
                var HCSLLibSourceList = new List<string>();
                foreach (var HCSLLibPath in HCSLLibPathArray)
                {
                    if (HCSLLibPath == string.Empty)
                        return default;
                   


                    HCSLLibSourceList.Add(File.ReadAllText(HCSLLibPath));
                }
                string[] HCSLSourceArray = HCSLLibSourceList.ToArray();

                IntPtr pHCSLLibSourceList = Marshal.AllocHGlobal(IntPtr.Size * HCSLSourceArray.Length);

                for (int i = 0; i < HCSLSourceArray.Length; i++)
                {
                    IntPtr item = Marshal.StringToHGlobalAnsi(HCSLSourceArray[i]);
                    Marshal.WriteIntPtr(pHCSLLibSourceList, IntPtr.Size * i, item);
                }

                if (HCSLLibPathArray.Length != HCSLSourceArray.Length)
                    return default;
               
             


                int dstDataLength;
                int LogResult;
                var dst = CompileHCSL2Lab(
                    HCSLSourceText, HCSLFilePath, pHCSLLibSourceList, pHCSLLibFilePathList, HCSLLibPathArray.Length,
                    Logs, 1024, out dstDataLength,out LogResult, ref result
                            );

                if (result)  //ShaderLab 변환 성공
                {
                    // The native output pointer is read as a null-terminated ANSI string.
                    File.WriteAllText(ShaderLabFilePath, Marshal.PtrToStringAnsi(dst));
                }

                // The log buffer is read only when the native call sets LogResult to 1. It goes to
                // the console as info when compilation succeeded and as an error when it failed.
                if(LogResult == 1)
                {
                    string LogString = Marshal.PtrToStringAnsi(Logs);
                    if (result)
                    {
                        UnityEngine.Debug.LogFormat("HCSL CompileLog ------------\n{0}", LogString);
                    }
                    else
                    {
                        UnityEngine.Debug.LogErrorFormat("HCSL CompileLog ------------\n{0}", LogString);

                    }
                }

            }
            catch (Exception e)
            {
                throw new Exception("[HELCustomShaderProvider.Compile Error]" + e.Message);
            }
            finally
            {
                Marshal.FreeHGlobal(Logs);
            }
            // Refreshing the asset database lets Unity import the newly written ShaderLab file.
            // This is skipped by every early return.
            AssetDatabase.Refresh();
            return result; 
        }
    }
}
