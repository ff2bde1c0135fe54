/*
 * Checks that CancelLearnKey on a new USBUIRTHelper raises the shared abort flag to 1, and that
 * several enum members have the numbers the assertions give.
 */
using NativeUtilities;
using Xunit;

namespace Tests {
	public class NativeUtilitiesTests {
		[Fact]
		public void CancelLearnKeyRaisesTheAbortFlag() {
			// The flag is static and keeps its value between tests, so it is cleared first;
			// otherwise it could already be 1 before the call.
			Module1.abortIndicator = 0;
			USBUIRTHelper helper = new USBUIRTHelper();
			helper.CancelLearnKey();
			Assert.Equal(1, Module1.abortIndicator);
			helper.Dispose();
		}

		[Fact]
		public void EnumsHoldTheValuesTheFileGives() {
			Assert.Equal(2, (int)AnalogInputSource.RECORD_SOURCE_COMPOSITE);
			Assert.Equal(4, (int)AudioType.AUDTYPE_AAC_LATM);
			Assert.Equal(7, (int)ConexantRecordSource.RECORD_FORMAT_TUNER_CONSTANT_CHANNEL);
			Assert.Equal(DeviceType.TYPE_DVBS, default(DeviceType));
			Assert.Equal(4, (int)GoRecordFormat.GO_RECORD_FORMAT_MPEG4XVID);
			Assert.Equal(2, (int)GoRecordSource.GO_RECORD_FORMAT_TUNER);
			Assert.Equal(2, (int)VideoType.VIDTYPE_H264);
		}
	}
}
