/*
 * Holds one log message with its level, a text timestamp and, when prefixed, the source host and
 * logger. The DataMember properties are serialized through DataContract, and IsInDesignMode is
 * not. GetTimeStamp also formats the timestamps the registry code stores.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;

namespace LogNut
  {
  [DataContract]
  public class LogRecord
    {
    string _messageText;
    string _timeStamp;
    string _sourceHost;
    string _sourceLogger;
    
    bool _hasPrefix;
    /// <summary>
    /// Not serialized, because IsInDesignMode has no DataMember attribute.
    /// </summary>
    bool _isInDesignMode;


    // constructor
    public LogRecord()
      {
      // We're telling it to be Info, since no specified level also implies info.
      Level = LogRecordLevel.Info;

      // A default record is Info with a whole-second timestamp.
      var now = DateTime.Now;
      _timeStamp = GetTimeStamp (now, false);
      }

    // constructor
    public LogRecord(string message, bool hasPrefix, LogRecordLevel level, string sourceHost, string sourceLogger, Boolean showFractionsOfASecond)
      {
      var now = DateTime.Now;
      HasPrefix = hasPrefix;
      _timeStamp = GetTimeStamp(now, showFractionsOfASecond);
      Level = level;
      Message = message;

      // Source host and logger stay null when hasPrefix is false.
      if (hasPrefix)
        {
        SourceHost = sourceHost;
        SourceLogger = sourceLogger;
        }
      }


    [DataMember]
    public string When
      {
      get
        {
        return _timeStamp;
        }
      set
        {
        _timeStamp = value;
        }
      }


    [DataMember]
    public Boolean HasPrefix
      {
      get
        {
        return _hasPrefix;
        }
      set
        {
        _hasPrefix = value;
        }
      }


    [DataMember]
    public string Message
      {
      get
        {
        return _messageText;
        }
      set
        {
        _messageText = value;
        }
      }


    [DataMember]
    public LogRecordLevel Level { get; set; }


    [DataMember]
    public string SourceHost
      {
      get
        {
        return _sourceHost;
        }

      set
        {
        _sourceHost = value;
        }
      }

    
    [DataMember]
    public string SourceLogger
      {
      get
        {
        return _sourceLogger;
        }

      set
        {
        _sourceLogger = value;
        }
      }

    /// <summary>
    /// Whether the instance that generated this log record is a design mode instance in the IDE, or not.
    /// </summary>
    public bool IsInDesignMode
      {
      get
        {
        return _isInDesignMode;
        }
      set
        {
        _isInDesignMode = value;
        }
      }



    /// <summary>
    /// Compact form: "V," marks design mode, the level is left out for Debug, and the message is
    /// cut to 80 characters.
    /// </summary>
    public override string ToString()
      {
      StringBuilder storm = new StringBuilder("LogRecord(");

      if (IsInDesignMode)
        {
        storm.Append("V,");
        }

      if (Level != LogRecordLevel.Debug)
        {
        storm.Append(Level.ToString());
        storm.Append(",");
        }
      
      storm.Append(Shortened(Message, 80));
      storm.Append(")");
      return storm.ToString();
      }


    /// <summary>
    /// Year, month without a leading zero, two-digit day, and hour 0–23 without a leading zero,
    /// followed by minutes and seconds. Milliseconds are added only when requested and nonzero,
    /// padded to three digits, so 7 ms gives .007 and an exact second gets no fraction.
    /// </summary>
    static public string GetTimeStamp(DateTime forWhen, bool includeFramesOfASecond)
      {
      StringBuilder ts = new StringBuilder();
      ts.AppendFormat("{0:yyyy-M-dd H:mm:ss}", forWhen);
      if (includeFramesOfASecond && forWhen.Millisecond != 0)
        {
        ts.Append(".");
        ts.Append(string.Format("{0:D3}" , forWhen.Millisecond));
        }

      return ts.ToString();
      }


    /// <summary>
    /// Trims the text and turns line breaks into spaces. Longer text is cut to iTargetLength minus
    /// 2 characters plus "..", so 100 characters at target 80 become 78 plus two dots, 80 in all.
    /// Null or empty input gives an empty string.
    /// </summary>
    public string Shortened(string sText, int iTargetLength)
      {
      string sRes = "";

      if (!string.IsNullOrEmpty(sText))
        {
        var s = sText.Trim().Replace('\n', ' ').Replace('\r', ' ');
        var iLen = s.Length;
        if (iLen <= iTargetLength)
          {
          sRes = s;
          }
        else
          {
          if (iTargetLength > 2)
            {
            string sShort = s.Substring(0, iTargetLength - 2);
            sRes = sShort + "..";
            }
          else
            {
            sRes = s.Substring(0, iTargetLength);
            }
          }
        }

      return sRes;
      }
    }
  }
