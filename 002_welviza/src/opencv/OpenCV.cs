/*
 * Binds a native OpenCV wrapper whose functions act on one implicitly opened camera, with no
 * handle passed between calls. Because all calls share that camera, GetCamSize must open it, read
 * the width and height properties and close it, in that order.
 */
using System.Drawing;
using System.Runtime.InteropServices;


namespace welviza.opencv
{
    public class OpenCV
    {
        /// <summary>
        /// Declared Cdecl. When called from CameraDevice.FrameSize, the index is the device's
        /// position in the DirectShow enumeration.
        /// </summary>
        [DllImport("wt_opencv_dll.dll", EntryPoint = "OpenCamera", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool OpenCamera(long cameraIndex);

        [DllImport("wt_opencv_dll.dll", EntryPoint = "CloseCamera", CallingConvention = CallingConvention.Cdecl)]
        public static extern void CloseCamera();

        /// <summary>
        /// Takes a raw pointer, so a caller must pin a buffer of at least bufferSize bytes for the
        /// call.
        /// </summary>
        [DllImport("wt_opencv_dll.dll", EntryPoint = "GetCamFrame", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe bool GetCamFrame(byte* pixels, int bufferSize);

        /// <summary>
        /// Takes an integer property id and returns a double; GetCamSize casts
        /// VideoCaptureProperties members to int for this.
        /// </summary>
        [DllImport("wt_opencv_dll.dll", EntryPoint = "GetCamProperty", CallingConvention = CallingConvention.Cdecl)]
        public static extern double GetCamProperty(int property);

        /// <summary>
        /// Property ids passed to GetCamProperty as plain ints. Only frame width (3) and frame
        /// height (4) are read in this class.
        /// </summary>
        private enum VideoCaptureProperties
        {
            CAP_PROP_POS_MSEC = 0,
            CAP_PROP_POS_FRAMES = 1,
            CAP_PROP_POS_AVI_RATIO = 2,
            CAP_PROP_FRAME_WIDTH = 3,
            CAP_PROP_FRAME_HEIGHT = 4,
            CAP_PROP_FPS = 5,
            CAP_PROP_FOURCC = 6,
            CAP_PROP_FRAME_COUNT = 7,
            CAP_PROP_FORMAT = 8,
            CAP_PROP_MODE = 9,
            CAP_PROP_BRIGHTNESS = 10,
            CAP_PROP_CONTRAST = 11,
            CAP_PROP_SATURATION = 12,
            CAP_PROP_HUE = 13,
            CAP_PROP_GAIN = 14,
            CAP_PROP_EXPOSURE = 15,
            CAP_PROP_CONVERT_RGB = 16,
            CAP_PROP_WHITE_BALANCE_BLUE_U = 17,
            CAP_PROP_RECTIFICATION = 18,
            CAP_PROP_MONOCHROME = 19,
            CAP_PROP_SHARPNESS = 20,
            CAP_PROP_AUTO_EXPOSURE = 21,
            CAP_PROP_GAMMA = 22,
            CAP_PROP_TEMPERATURE = 23,
            CAP_PROP_TRIGGER = 24,
            CAP_PROP_TRIGGER_DELAY = 25,
            CAP_PROP_WHITE_BALANCE_RED_V = 26,
            CAP_PROP_ZOOM = 27,
            CAP_PROP_FOCUS = 28,
            CAP_PROP_GUID = 29,
            CAP_PROP_ISO_SPEED = 30,
            CAP_PROP_BACKLIGHT = 32,
            CAP_PROP_PAN = 33,
            CAP_PROP_TILT = 34,
            CAP_PROP_ROLL = 35,
            CAP_PROP_IRIS = 36,
            CAP_PROP_SETTINGS = 37,
            CAP_PROP_BUFFERSIZE = 38,
            CAP_PROP_AUTOFOCUS = 39,
            CAP_PROP_SAR_NUM = 40,
            CAP_PROP_SAR_DEN = 41,
            CAP_PROP_BACKEND = 42,
            CAP_PROP_CHANNEL = 43,
            CAP_PROP_AUTO_WB = 44,
            CAP_PROP_WB_TEMPERATURE = 45,
            CAP_PROP_CODEC_PIXEL_FORMAT = 46,
            CAP_PROP_BITRATE = 47,
            CAP_PROP_ORIENTATION_META = 48,
            CAP_PROP_ORIENTATION_AUTO = 49,
            CAP_PROP_HW_ACCELERATION = 50,
            CAP_PROP_HW_DEVICE = 51,
            CAP_PROP_HW_ACCELERATION_USE_OPENCL = 52,
            CAP_PROP_OPEN_TIMEOUT_MSEC = 53,
            CAP_PROP_READ_TIMEOUT_MSEC = 54,
            CAP_PROP_STREAM_OPEN_TIME_USEC = 55,
            CAP_PROP_VIDEO_TOTAL_CHANNELS = 56,
            CAP_PROP_VIDEO_STREAM = 57,
            CAP_PROP_AUDIO_STREAM = 58,
            CAP_PROP_AUDIO_POS = 59,
            CAP_PROP_AUDIO_SHIFT_NSEC = 60,
            CAP_PROP_AUDIO_DATA_DEPTH = 61,
            CAP_PROP_AUDIO_SAMPLES_PER_SECOND = 62,
            CAP_PROP_AUDIO_BASE_INDEX = 63,
            CAP_PROP_AUDIO_TOTAL_CHANNELS = 64,
            CAP_PROP_AUDIO_TOTAL_STREAMS = 65,
            CAP_PROP_AUDIO_SYNCHRONIZE = 66,
            CAP_PROP_LRF_HAS_KEY_FRAME = 67,
            CAP_PROP_CODEC_EXTRADATA_INDEX = 68,
            CAP_PROP_FRAME_TYPE = 69,
            CAP_PROP_N_THREADS = 70,
        }

        const string DLL_PATH = "wt_opencv_dll.dll";

        /// <summary>
        /// Example: a camera reporting 1280.0 and 720.0 gives Size(1280, 720); any fraction is
        /// truncated by the int cast.
        /// </summary>
        public static Size GetCamSize(int index)
        {
            // A camera that fails to open gives an empty size.
            if (!OpenCamera(index))
            {
                return Size.Empty;
            }
            // Both reads happen between OpenCamera and CloseCamera.
            int w = (int)GetCamProperty((int)VideoCaptureProperties.CAP_PROP_FRAME_WIDTH);
            int h = (int)GetCamProperty((int)VideoCaptureProperties.CAP_PROP_FRAME_HEIGHT);
            // Releases the camera for the next OpenCamera. The Size.Empty path returns without
            // calling CloseCamera.
            CloseCamera();
            return new Size(w, h);
        }
    }
}
