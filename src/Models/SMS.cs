/*
 * XML-serializable shapes for an SMS settings section and node lists, with each property bound to
 * a short attribute or element name. Attributes are read as int or string; an element absent from
 * the XML leaves its property null. Several classes have no members, so their elements deserialize
 * to empty objects.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MultiSensorSetupWizard.Models;

public class SMS
{
    /// <summary>
    /// Attribute values must parse as integers; text that does not makes deserialization fail.
    /// </summary>
    [XmlAttribute("alarm_hold")]
    public int AlarmHold { get; set; }
    [XmlAttribute("queue_time")]
    public int QueueTime { get; set; }
    [XmlAttribute("locn_rprt")]
    public int LocationReport { get; set; }
    [XmlAttribute("alarm_filter")]
    public int AlarmFilter { get; set; }
    [XmlAttribute("pre_alarm")]
    public int PreAlarm { get; set; }

    [XmlElement("CLIENT")]
    public CLIENT Client { get; set; }
    [XmlElement("GTEXT")]
    public GTEXT GText { get; set; }
    [XmlElement("STARCOM")]
    public STARCOM Starcom { get; set; }
    [XmlElement("TLS_LOC")]
    public TLSLOC TLSLoc { get; set; }
}

public class GTEXT
{
    [XmlAttribute("comm_type")]
    public int CommType { get; set; }
    [XmlAttribute("encoding")]
    public int Encoding { get; set; }
    [XmlAttribute("msg_size")]
    public int MsgSize { get; set; }
    /// <summary>
    /// String attributes keep their raw text, so fill and delimiter characters are not converted.
    /// </summary>
    [XmlAttribute("msg_fill")]
    public string MsgFill { get; set; }
    [XmlAttribute("delim1")]
    public string Delim1 { get; set; }

    [XmlElement("HTTP")]
    public HTTP HTTP { get; set; }

    [XmlElement("KEEP_ALIVE")]
    public KEEPALIVE KeepAlive { get; set; }
}

public class HTTP
{
    [XmlAttribute("snd_timeout")]
    public int SendTimeout { get; set; }
    [XmlAttribute("rcv_timoeut")]
    public int ReceiveTimeout { get; set; }
    [XmlAttribute("retries")]
    public int Retries { get; set; }
}

public class KEEPALIVE
{
    /// <summary>
    /// Enable is an int attribute rather than a bool and is read as a number.
    /// </summary>
    [XmlAttribute("enable")]
    public int Enable { get; set; }
    [XmlAttribute("period")]
    public int Period { get; set; }
}

public class STARCOM
{
    [XmlAttribute("comm_type")]
    public int CommType { get; set; }
}

public class TLSLOC
{
    [XmlAttribute("location")]
    public string Location { get; set; }
}

public class UCM
{

}
public class XBAR
{

}
public class LOGGING
{

}
public class NIU
{
    [XmlAttribute("comm_type")]
    public int CommType { get; set; }

    [XmlAttribute("timeout")]
    public int Timeout { get; set; }

    [XmlAttribute("startup")]
    public int Startup { get; set; }

    [XmlAttribute("ack")]
    public int Ack { get; set; }

}

public class NODES
{
    [XmlAttribute("net_length")]
    public int NetLength { get; set; }

    [XmlAttribute("time_sync")]
    public int TimeSync { get; set; }

    [XmlAttribute("db_ver")]
    public string DbVer { get; set; }

    /// <summary>
    /// Repeated NODE elements sit directly under this element with no wrapper, one list entry each.
    /// </summary>
    [XmlElement("NODE")]
    public List<NODE> NodeList { get; set; }
}

public class CLIENT
{

}

public class NODE
{
    [XmlAttribute("id")]
    public int Id { get; set; }
    [XmlAttribute("logging")]
    public int Logging { get; set; }
    /// <summary>
    /// IP is the only string here marked nullable; like the others, it is null when the attribute
    /// is absent.
    /// </summary>
    [XmlAttribute("ip")]
    public string? IP { get; set; }
    [XmlAttribute("type")]
    public int Type { get; set; }
    [XmlAttribute("desc")]
    public string Description { get; set; }
}
