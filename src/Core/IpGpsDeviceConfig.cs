/*
 * Describes networked GPS devices. Each has a name plus an NMEA port and an RTCM port, and each
 * port carries an enabled flag, a protocol, a host and a port number. Copy constructors create new
 * port objects, and IsEqual compares field by field. The list type copies, compares in order,
 * looks configs up by exact name, sorts by name, and converts to and from XML. Static helpers map
 * protocols to UI labels and to XML tokens.
 */
using System;
using System.Linq;
using System.Text;

namespace WelvaZo.Core
{
  public class IpGpsDeviceConfig
  {
    public enum Protocol
    {
      TCP,
      UDP,
      MulticastUDP
    }

    public class IpGpsPort
    {
      public bool mEnabled;
      public Protocol mProtocol;
      public string mHost;
      public UInt16 mPort;

      public IpGpsPort()
      {
        mEnabled = false;
        mProtocol = Protocol.TCP;
        mHost = "";
        mPort = 0;
      }

      public IpGpsPort(IpGpsPort aOther)
      {
        mEnabled = aOther.mEnabled;
        mProtocol = aOther.mProtocol;
        mHost = aOther.mHost;
        mPort = aOther.mPort;
      }

      /// <summary>
      /// Every field must match exactly. Hosts are compared with string ==, so the comparison is
      /// ordinal and case-sensitive.
      /// </summary>
      public bool IsEqual(IpGpsPort aOther)
      {
        if (mEnabled != aOther.mEnabled)
          return false;
        if (mProtocol != aOther.mProtocol)
          return false;
        if (mHost != aOther.mHost)
          return false;
        if (mPort != aOther.mPort)
          return false;
        return true;
      }
    }

    public string mName;
    public IpGpsPort mNmeaPort;
    public IpGpsPort mRtcmPort;

    public IpGpsDeviceConfig()
    {
      mName = "";
      mNmeaPort = new IpGpsPort();
      mRtcmPort = new IpGpsPort();
    }

    /// <summary>
    /// The ports are rebuilt as new instances, so editing the copy's ports leaves aOther untouched.
    /// </summary>
    public IpGpsDeviceConfig(IpGpsDeviceConfig aOther)
    {
      mName = aOther.mName;
      mNmeaPort = new IpGpsPort(aOther.mNmeaPort);
      mRtcmPort = new IpGpsPort(aOther.mRtcmPort);
    }

    public bool IsEqual(IpGpsDeviceConfig aOther)
    {
      if (mName != aOther.mName)
        return false;
      if (!mNmeaPort.IsEqual(aOther.mNmeaPort))
        return false;
      if (!mRtcmPort.IsEqual(aOther.mRtcmPort))
        return false;
      return true;
    }

  }

  public class IpGpsDeviceConfigList : ListEx<IpGpsDeviceConfig>
  {
    public IpGpsDeviceConfigList() { }

    public IpGpsDeviceConfigList(int aCapacity)
        : base(aCapacity) { }

    /// <summary>
    /// Each config is copied through its copy constructor, so the lists share no config objects.
    /// </summary>
    public IpGpsDeviceConfigList(IpGpsDeviceConfigList aOther)
    { 
      foreach (IpGpsDeviceConfig aConfig in aOther)
       Add(new IpGpsDeviceConfig(aConfig));
    }

    /// <summary>
    /// Order-sensitive: two lists holding the same configs in a different order are not equal.
    /// </summary>
    public bool IsEqual(IpGpsDeviceConfigList aOther)
    {
      if (Count != aOther.Count)
        return false;
      for (int i = 0; i < Count; i++)
      { 
        if (!this[i].IsEqual(aOther[i]))
          return false;
      }
      return true;
    }

    /// <summary>
    /// Replaces the contents with copies of aOther's configs.
    /// </summary>
    public void Set(IpGpsDeviceConfigList aOther)
    { 
      Clear();
      foreach (IpGpsDeviceConfig aConfig in aOther)
        Add(new IpGpsDeviceConfig(aConfig));
    }

    /// <summary>
    /// Matches names exactly and case-sensitively. Duplicate names are not prevented here.
    /// </summary>
    public bool HasDeviceName(string aName)
    {
      foreach (IpGpsDeviceConfig aConfig in this)
      {
        if (aConfig.mName == aName)
          return true;
      }
      return false;
    }

    /// <summary>
    /// Returns a copy of the first config with a matching name, so changes to the result do not
    /// affect the list. Returns null when no config matches.
    /// </summary>
    public IpGpsDeviceConfig GetDevice(string aName)
    {
      foreach (IpGpsDeviceConfig aConfig in this)
      {
        if (aConfig.mName == aName)
          return new IpGpsDeviceConfig(aConfig);
      }
      return null;
    }

    /// <summary>
    /// String.CompareTo orders names using culture-sensitive rules. A config whose mName is null
    /// makes the comparison throw.
    /// </summary>
    public void SortByName()
    {
      Sort(delegate (IpGpsDeviceConfig x, IpGpsDeviceConfig y)
      {
        return x.mName.CompareTo(y.mName);
      });
    }

    /// <summary>
    /// The list is cleared before parsing, and the parser fills this list directly. The return
    /// value is the parser's success flag.
    /// </summary>
    public bool LoadFromXmlString(string aXmlString)
    {
      Clear();
      IpGpsDeviceListXmlParser aParser = new IpGpsDeviceListXmlParser(this);
      return aParser.ParseFromString(aXmlString);
    }

    /// <summary>
    /// Builds the XML by hand. The name and hosts are escaped through ExportUtils.FixupXmlString,
    /// flags are written as "true" or "false", protocols as lowercase tokens and ports as numbers.
    /// For each device, nmeaport is written before rtcmport.
    /// </summary>
    public string SaveToXmlString()
    {
      StringBuilder b = new StringBuilder();
      b.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
      b.Append("<ipgpsdevicelist>");
      foreach (IpGpsDeviceConfig aDevice in this)
      {
        b.Append("<ipgpsdevice>");

        b.Append(String.Format("<name>{0}</name>", ExportUtils.FixupXmlString(aDevice.mName, true, false)));

        b.Append("<nmeaport>");
        b.Append(String.Format("<enabled>{0}</enabled>", aDevice.mNmeaPort.mEnabled ? "true" : "false" ));
        b.Append(String.Format("<protocol>{0}</protocol>", ProtocolToXmlString(aDevice.mNmeaPort.mProtocol)));
        b.Append(String.Format("<host>{0}</host>", ExportUtils.FixupXmlString(aDevice.mNmeaPort.mHost, true, false)));
        b.Append(String.Format("<port>{0}</port>", aDevice.mNmeaPort.mPort));
        b.Append("</nmeaport>");

        b.Append("<rtcmport>");
        b.Append(String.Format("<enabled>{0}</enabled>", aDevice.mRtcmPort.mEnabled ? "true" : "false"));
        b.Append(String.Format("<protocol>{0}</protocol>", ProtocolToXmlString(aDevice.mRtcmPort.mProtocol)));
        b.Append(String.Format("<host>{0}</host>", ExportUtils.FixupXmlString(aDevice.mRtcmPort.mHost, true, false)));
        b.Append(String.Format("<port>{0}</port>", aDevice.mRtcmPort.mPort));
        b.Append("</rtcmport>");

        b.Append("</ipgpsdevice>");
      }
      
      b.Append("</ipgpsdevicelist>");
      return b.ToString();
    }

    /// <summary>
    /// These labels are for display only. XML uses ProtocolToXmlString instead.
    /// </summary>
    public static string ProtocolToUiString(IpGpsDeviceConfig.Protocol aProtocol)
    {
      switch(aProtocol)
      {
        case IpGpsDeviceConfig.Protocol.TCP:
          return "TCP";
        case IpGpsDeviceConfig.Protocol.UDP:
          return "UDP";
        case IpGpsDeviceConfig.Protocol.MulticastUDP:
          return "UDP (multicast)";
        default:
          exc.Assert(false); //unrecognized protocol type
          return "???";
      }
    }

    /// <summary>
    /// The tokens produced here are exactly those that XmlStringToProtocol accepts, so saving and
    /// reloading keeps each protocol.
    /// </summary>
    public static string ProtocolToXmlString(IpGpsDeviceConfig.Protocol aProtocol)
    {
      switch (aProtocol)
      {
        case IpGpsDeviceConfig.Protocol.TCP:
          return "tcp";
        case IpGpsDeviceConfig.Protocol.UDP:
          return "udp";
        case IpGpsDeviceConfig.Protocol.MulticastUDP:
          return "multicastudp";
        default:
          exc.Assert(false); //unrecognized protocol type
          return "tcp";
      }
    }

    /// <summary>
    /// Matching ignores case, so "TCP" and "tcp" both give TCP. An unknown token asserts and then
    /// falls back to TCP.
    /// </summary>
    public static IpGpsDeviceConfig.Protocol XmlStringToProtocol(string aStr)
    { 
      if (String.Compare(aStr, "tcp", true) == 0)
        return IpGpsDeviceConfig.Protocol.TCP;
      else if (String.Compare(aStr, "udp", true) == 0)
        return IpGpsDeviceConfig.Protocol.UDP;
      else if (String.Compare(aStr, "multicastudp", true) == 0)
        return IpGpsDeviceConfig.Protocol.MulticastUDP;
      exc.Assert(false); //unrecognized protocol type
      return IpGpsDeviceConfig.Protocol.TCP;
    }
  }

}
