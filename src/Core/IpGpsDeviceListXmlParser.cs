/*
 * Builds IP GPS device configurations from XML element events and appends them to a list the
 * caller supplies. StartElement opens a new device on ipgpsdevice and raises a flag when an
 * nmeaport or rtcmport element begins. EndElement copies each finished child element's text into
 * the port that flag selects, and either lowers the flag or hands the finished device to the list.
 * Element names match in any letter case. The list is only appended to and never cleared.
 */
namespace WelvaZo.Core
{
    public class IpGpsDeviceListXmlParser : XmlDecoder
    {
        private readonly IpGpsDeviceConfigList mDeviceList;
        private IpGpsDeviceConfig mCurDevice;
        /// <summary>
        /// True between the start and end of an nmeaport element; while it is set, enabled,
        /// protocol, host and port values go to the NMEA port. It is tested before the RTCM flag,
        /// so it takes precedence if both are set.
        /// </summary>
        private bool mIsLoadingNemaPort;
        private bool mIsLoadingRtcmPort;

        public IpGpsDeviceListXmlParser(IpGpsDeviceConfigList aDeviceList)
        {
            mDeviceList = aDeviceList;
        }

        protected override void StartElement(Element aElement)
        {
            if (string.Compare(aElement.mName, "ipgpsdevice", true) == 0)
            {
                mCurDevice = new IpGpsDeviceConfig();
                // Both port flags restart false for every device, so a port left open by an
                // earlier device cannot capture this device's values.
                mIsLoadingNemaPort = false;
                mIsLoadingRtcmPort = false;
            }
            else if (string.Compare(aElement.mName, "nmeaport", true) == 0)
            {
                mIsLoadingNemaPort = true;
            }
            else if (string.Compare(aElement.mName, "rtcmport", true) == 0)
            {
                mIsLoadingRtcmPort = true;
            }
        }

        /// <summary>
        /// Values are taken at the end tag, once the element's full text is available.
        /// </summary>
        protected override void EndElement(Element aElement)
        {
            if (string.Compare(aElement.mName, "ipgpsdevice", true) == 0)
            {
                mDeviceList.Add(mCurDevice);
                mCurDevice = null;
            }
            else if (string.Compare(aElement.mName, "nmeaport", true) == 0)
            {
                mIsLoadingNemaPort = false;
            }
            else if (string.Compare(aElement.mName, "rtcmport", true) == 0)
            {
                mIsLoadingRtcmPort = false;
            }
            else if (string.Compare(aElement.mName, "name", true) == 0)
            {
                // A name that appears outside any ipgpsdevice is ignored.
                if (mCurDevice != null)
                {
                    mCurDevice.mName = aElement.mText;
                }
            }
            else if (string.Compare(aElement.mName, "enabled", true) == 0)
            {
                // Only the text "true", in any letter case, enables the port; "1", "yes" or an
                // empty text all give false.
                bool enabled = (0 == string.Compare(aElement.mText, "true", true));
                if (mIsLoadingNemaPort)
                {
                    mCurDevice.mNmeaPort.mEnabled = enabled;
                }
                else if (mIsLoadingRtcmPort)
                {
                    mCurDevice.mRtcmPort.mEnabled = enabled;
                }
            }
            else if (string.Compare(aElement.mName, "protocol", true) == 0)
            {
                IpGpsDeviceConfig.Protocol protocol = IpGpsDeviceConfigList.XmlStringToProtocol(aElement.mText);
                if (mIsLoadingNemaPort)
                {
                    mCurDevice.mNmeaPort.mProtocol = protocol;
                }
                else if (mIsLoadingRtcmPort)
                {
                    mCurDevice.mRtcmPort.mProtocol = protocol;
                }
            }
            else if (string.Compare(aElement.mName, "host", true) == 0)
            {
                if (mIsLoadingNemaPort)
                {
                    mCurDevice.mNmeaPort.mHost = aElement.mText;
                }
                else if (mIsLoadingRtcmPort)
                {
                    mCurDevice.mRtcmPort.mHost = aElement.mText;
                }
            }
            else if (string.Compare(aElement.mName, "port", true) == 0)
            {
                ushort port = StringUtils.GetUInt16(aElement.mText);
                if (mIsLoadingNemaPort)
                {
                    mCurDevice.mNmeaPort.mPort = port;
                }
                else if (mIsLoadingRtcmPort)
                {
                    mCurDevice.mRtcmPort.mPort = port;
                }
            }
        }
    }
}
