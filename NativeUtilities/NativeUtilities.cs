/*
 * Declares a helper class whose members set an abort value and suppress finalization, plus enums
 * that pin fixed integer codes for record sources, formats, audio, video and device types.
 */
using System;
using System.Windows.Forms;
using System.CodeDom.Compiler;
using GBPVR.Public;



namespace NativeUtilities
{
    public class USBUIRTHelper
    {
        /// <summary>
        /// Static, so every instance shares this one pointer; it starts as null.
        /// </summary>
        private static unsafe void* handle = null;

        /// <summary>
        /// Sets Module1.abortIndicator to 1 and returns at once without waiting for anything.
        /// </summary>
        public void CancelLearnKey()
        {
            Module1.abortIndicator = 1;
        }

        /// <summary>
        /// Only suppresses finalization for this instance; the static handle is left as it is.
        /// </summary>
        public void Dispose()
        {
            System.GC.SuppressFinalize(this);
        }
    }

    public enum AnalogInputSource
    {
        RECORD_SOURCE_COMPOSITE = 2,
        RECORD_SOURCE_SVIDEO = 1,
        RECORD_SOURCE_COMPONENT = 0
    }

    public enum AudioType
    {
        AUDTYPE_AAC_LATM = 4,
        AUDTYPE_AAC = 3,
        AUDTYPE_AC3 = 2,
        AUDTYPE_MPEG1_LAYER2 = 1,
        AUDTYPE_NONE = 0
    }

    /// <summary>
    /// Has no member for 0, so a default ConexantRecordSource value matches no named source.
    /// </summary>
    public enum ConexantRecordSource
    {
        RECORD_FORMAT_TUNER_CONSTANT_CHANNEL = 7,
        RECORD_FORMAT_TUNER = 6,
        RECORD_SOURCE_SVIDEO2 = 5,
        RECORD_SOURCE_SVIDEO = 4,
        RECORD_SOURCE_COMPOSITE3 = 3,
        RECORD_SOURCE_COMPOSITE2 = 2,
        RECORD_SOURCE_COMPOSITE1 = 1
    }

    public enum DeviceType
    {
        TYPE_FILE_ATSC = 5,
        TYPE_FILE_DVB = 4,
        TYPE_ATSC = 3,
        TYPE_DVBC = 2,
        TYPE_DVBT = 1,
        TYPE_DVBS = 0
    }

    public enum GoRecordFormat
    {
        GO_RECORD_FORMAT_MPEG4XVID = 4,
        GO_RECORD_FORMAT_MPEG4DIVX = 3,
        GO_RECORD_FORMAT_MPEG4MS = 2,
        GO_RECORD_FORMAT_MPEG2 = 1,
        GO_RECORD_FORMAT_MPEG1 = 0
    }

    public enum GoRecordSource
    {
        GO_RECORD_FORMAT_TUNER_CONSTANT_CHANNEL = 3,
        GO_RECORD_FORMAT_TUNER = 2,
        GO_RECORD_SOURCE_SVIDEO = 1,
        GO_RECORD_SOURCE_COMPOSITE = 0
    }

    public enum VideoType
    {
        VIDTYPE_H264 = 2,
        VIDTYPE_MPEG2 = 1,
        VIDTYPE_NONE = 0
    }
}
