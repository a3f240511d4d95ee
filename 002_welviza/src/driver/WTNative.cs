/*
 * Chooses the camera driver set at startup and routes calls to one of two native DLLs, a 720p and
 * a 1080p copy with the same entry points. Initialize detects the camera size and derives a
 * DriverType from it. It then brings Settings.Use1080P in line, replaces the static DriverManager,
 * and re-registers the default set when detection failed. Finally it checks that both native DLLs
 * load, both decoders initialise and all driver files exist. Afterwards each wrapper asks the
 * shared driverManager on every call which DLL to use, so SwitchDriver and SetDriverType redirect
 * later calls.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Drawing;

namespace welviza.driver
{
    /// <summary>
    /// Entry points of the 720p native DLL, found through the relative path in DLL_PATH. Its
    /// declarations mirror WT1080pNative one for one because WTNative calls either with identical
    /// arguments.
    /// </summary>
    class WT720pNative
    {
        const string DLL_PATH = "720p\\pririrex_native.dll";

        [DllImport(DLL_PATH, EntryPoint = "native_dll_loaded")]
        internal static extern bool native_dll_loaded();

        [DllImport(DLL_PATH, EntryPoint = "native_init_h264_decoder")]
        internal static extern bool native_init_h264_decoder();

        /// <summary>
        /// Takes raw pointers to the input bytes, output pixels and the width and height outputs;
        /// DecodeFrame pins all four before calling.
        /// </summary>
        [DllImport(DLL_PATH, EntryPoint = "native_decode_frame")]
        internal static extern unsafe int native_decode_frame(byte* data, int length, byte* pixels, int* width, int* height, int update_sps_pps);

        [DllImport(DLL_PATH, EntryPoint = "native_use_default_image")]
        internal static extern void native_use_default_image(bool enable);

        [DllImport(DLL_PATH, EntryPoint = "native_set_generate_preview_enable")]
        internal static extern void native_set_generate_preview_enable(bool enable);

        [DllImport(DLL_PATH, EntryPoint = "native_set_flip_enable")]
        internal static extern void native_set_flip_enable(bool enable);
    }

    class WT1080pNative
    {
        const string DLL_PATH = "1080p\\pririrex_native.dll";

        [DllImport(DLL_PATH, EntryPoint = "native_dll_loaded")]
        internal static extern bool native_dll_loaded();

        [DllImport(DLL_PATH, EntryPoint = "native_init_h264_decoder")]
        internal static extern bool native_init_h264_decoder();

        [DllImport(DLL_PATH, EntryPoint = "native_decode_frame")]
        internal static extern unsafe int native_decode_frame(byte* data, int length, byte* pixels, int* width, int* height, int update_sps_pps);

        [DllImport(DLL_PATH, EntryPoint = "native_use_default_image")]
        internal static extern void native_use_default_image(bool enable);

        [DllImport(DLL_PATH, EntryPoint = "native_set_generate_preview_enable")]
        internal static extern void native_set_generate_preview_enable(bool enable);

        [DllImport(DLL_PATH, EntryPoint = "native_set_flip_enable")]
        internal static extern void native_set_flip_enable(bool enable);
    }

    public class WTNative
    {
        /// <summary>
        /// Shared by every static wrapper below. Initialize and SetDriverType replace the whole
        /// instance, so the current type held by an earlier manager is dropped.
        /// </summary>
        private static DriverManager driverManager = new DriverManager(DriverType.T_720p);

        public static void SetDriverType(DriverType type)
        {
            driverManager = new DriverManager(type);
            WTLog.FileLine("set driver type: " + type);
        }

        public static bool AnyDriverIsUsing()
        {
            return driverManager.AnyDriverIsUsing();
        }

        public static void Initialize()
        {
            long startMs = WTUtils.CurTimeMs();
            WTLog.FileLine("init pririrex native dll and check driver!");
            Size? size = CameraDevice.GetPririrexCamSize();
            bool success = true;
            DriverType driverType = DriverType.T_720p;

            // pick the driver type from the camera size
            if (size != null)
            {
                WTLog.FileLine("get pririrex cam size: " + size);
                // A side equal to 1080 is checked before 720. The registry sizes 1920x1080 and
                // 1280x720 match 1080p and 720p by their heights. Size.Empty from a camera that
                // did not open matches neither and counts as failure.
                if (size?.Width == 1080 || size?.Height == 1080)
                {
                    driverType = DriverType.T_1080p;
                }
                else if (size?.Width == 720 || size?.Height == 720)
                {
                    driverType = DriverType.T_720p;
                }
                else
                {
                    success = false;
                    WTLog.FileLine("error! pririrex cam size is invalid! ");
                }
            }
            else
            {
                success = false;
                WTLog.FileLine("error! not find pririrex camera!");
            }
            // On failure the type is taken from Settings.Use1080P, so the reconciliation below
            // leaves the setting alone; only a detected camera can rewrite it.
            if (!success)
            {
                // load default
                driverType = DriverType.T_720p;
                if (Settings.Use1080P)
                    driverType = DriverType.T_1080p;
                WTLog.FileLine("cur camera driver invalid! register default driver: " + driverType);
            }
            // verify user settings
            if (Settings.Use1080P && driverType != DriverType.T_1080p)
            {
                WTLog.FileLine("warning! user setting is 1080p, but camera is 720p, change settings");
                Settings.Use1080P = false;
            }
            else if (!Settings.Use1080P && driverType == DriverType.T_1080p)
            {
                WTLog.FileLine("warning! user setting is 720p, but camera is 1080p, change settings");
                Settings.Use1080P = true;
            }

            // create DriverManager
            driverManager = new DriverManager(driverType);

            // if error, try register default driver
            if (!success)
            {
                // Unregisters then re-registers the default set. A failure shows a message but
                // does not stop the checks that follow.
                var result = driverManager.ResignCurDriver();
                WTLog.FileLine("register default driver result: " + result);
                if (!result)
                    welviza.utils.FormUtils.ShowErrMsgBox(utils.WTLocale.CheckDllFilesLostHintMsg());
            }

            // all done
            WTLog.FileLine("init pririrex native dll and check driver end! final driver type: " + driverType + ", cost: " + (WTUtils.CurTimeMs() - startMs) + "ms");

            // if error, show msgbox
            if (!IsLoaded())
            {
                // First of three checks, each followed by WTUtils.Kill: both native DLLs loaded,
                // then both decoders initialised, then all eight driver files present.
                WTLog.FileLine("load pririrex native dll failed!");
                welviza.utils.FormUtils.ShowErrMsgBox(utils.WTLocale.LoadPririrexNativeDllFailed());
                WTUtils.Kill();
            }

            if (!InitH264Decoder())
            {
                WTLog.FileLine("init h264 decoder failed!");
                welviza.utils.FormUtils.ShowErrMsgBox(utils.WTLocale.InitH264DecoderFailed());
                WTUtils.Kill();
            }

            if (!DriverFileIsOk())
            {
                WTLog.FileLine($"camera driver module file lost!");
                welviza.utils.FormUtils.ShowErrMsgBox(utils.WTLocale.CheckDllFilesLostHintMsg());
                WTUtils.Kill();
            }
        }

        public static bool SwitchDriver(DriverType type)
        {
            return driverManager.SwitchTo(type);
        }

        public static bool Is1080p()
        {
            return driverManager.Is1080p();
        }

        public static DriverType CurDriverType()
        {
            return driverManager.CurDriverType();
        }

        public static bool DriverFileIsOk()
        {
            return driverManager.DriverFilesIsOk();
        }

        public static bool ResignCurDriver()
        {
            return driverManager.ResignCurDriver();
        }

        public static string[] Files(DriverType type, bool? vertical = null)
        {
            if (vertical == null)
                return driverManager.Files(type);
            else
                return driverManager.Files(type, vertical.Value);
        }

        /// <summary>
        /// Calls into both DLLs, 1080p first, whatever the current type is. A missing DLL or entry
        /// point throws on first use, is logged here and gives false.
        /// </summary>
        public static bool IsLoaded()
        {
            try
            {
                return WT1080pNative.native_dll_loaded() && WT720pNative.native_dll_loaded();
            }
            catch (Exception ex)
            {
                WTLog.FileLine(ex);
            }
            return false;
        }

        public static bool InitH264Decoder()
        {
            // This call has no try block, so a load failure would propagate; Initialize runs
            // IsLoaded before it.
            return WT1080pNative.native_init_h264_decoder() && WT720pNative.native_init_h264_decoder();
        }

        /// <summary>
        /// On .NET Framework this attribute lets the catch receive corrupted-state exceptions such
        /// as access violations raised inside the native decoder, so they are logged and returned
        /// as 0.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static unsafe int DecodeFrame(byte[] data, int length, byte[] output, ref int width, ref int height, int update_sps_pps)
        {
            try
            {
                // Taking &data[0] or &output[0] throws for an empty array; that is caught and
                // gives 0. The arrays stay pinned only for the native call.
                fixed (byte* p_data = &data[0], p_output = &output[0])
                fixed (int* p_width = &width, p_height = &height)
                {
                    // The current type is read on every call, so each frame goes to the DLL
                    // matching the manager at that moment.
                    if (driverManager.Is1080p())
                    {
                        return WT1080pNative.native_decode_frame(p_data, length, p_output, p_width, p_height, update_sps_pps);
                    }
                    else
                    {
                        return WT720pNative.native_decode_frame(p_data, length, p_output, p_width, p_height, update_sps_pps);
                    }
                }
            }
            catch (Exception ex)
            {
                WTLog.FileLine(ex);
                return 0;
            }
        }

        public static void UseDefaultImage(bool enable)
        {
            if (driverManager.Is1080p())
            {
                WT1080pNative.native_use_default_image(enable);
            }
            else
            {
                WT720pNative.native_use_default_image(enable);
            }
        }

        public static void SetGenPreviewEnable(bool enable)
        {
            if (driverManager.Is1080p())
            {
                WT1080pNative.native_set_generate_preview_enable(enable);
            }
            else
            {
                WT720pNative.native_set_generate_preview_enable(enable);
            }
        }

        public static void SetFlipEnable(bool enable)
        {
            if (driverManager.Is1080p())
            {
                WT1080pNative.native_set_flip_enable(enable);
            }
            else
            {
                WT720pNative.native_set_flip_enable(enable);
            }
        }
    }
}
