using System;
using System.Globalization;
using System.Xml;

namespace Nokia.NokiaPhotos.ClassLibrary
{
  /// <summary>
  /// An error reported by an MPlatform server. Its message is the server's error XML
  /// (&lt;error&gt;&lt;errorentry&gt;...), whose values are read by XPath.
  /// </summary>
  public class MPlatformException : Exception
  {
    private XmlDocument _errorXml;

    public MPlatformException(string errorXml)
      : base(errorXml)
    {
      _errorXml = Parse(errorXml);
    }

    public MPlatformException(Exception inner)
      : base(inner != null ? inner.Message : null, inner)
    {
      _errorXml = Parse(Message);
    }

    private static XmlDocument Parse(string xml)
    {
      if (string.IsNullOrEmpty(xml))
      {
        return null;
      }
      try
      {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(xml);
        return doc;
      }
      catch (XmlException)
      {
        return null;
      }
    }

    /// <summary>
    /// The text of the node at xpath; null when the message holds no XML or no such node.
    /// </summary>
    public string GetStringValue(string xpath)
    {
      if (_errorXml == null)
      {
        return null;
      }
      XmlNode node = _errorXml.SelectSingleNode(xpath);
      return node != null ? node.InnerText.Trim() : null;
    }

    /// <summary>
    /// The node at xpath as a number (decimal, or hexadecimal with 0x); null when absent or not a
    /// number.
    /// </summary>
    public long? GetIntValue(string xpath)
    {
      string s = GetStringValue(xpath);
      if (string.IsNullOrEmpty(s))
      {
        return null;
      }
      long value;
      if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
      {
        if (long.TryParse(s.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
        {
          return value;
        }
        return null;
      }
      if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
      {
        return value;
      }
      return null;
    }
  }
}
