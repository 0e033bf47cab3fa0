/*
 * One scanner chosen on the scan screen: ScanImage scans a page from its first item, the flatbed
 * or feeder, and hands the image back in the WIA format asked for.
 */
using WIA;

namespace dralaNor.commonFunctions
{
    public class Scanner_services
    {
        private readonly DeviceInfo deviceInfo;

        public Scanner_services(DeviceInfo deviceInfo)
        {
            this.deviceInfo = deviceInfo;
        }

        public ImageFile ScanImage(string formatId)
        {
            Device device = deviceInfo.Connect();
            Item scanItem = device.Items[1];
            return (ImageFile)scanItem.Transfer(formatId);
        }
    }
}
