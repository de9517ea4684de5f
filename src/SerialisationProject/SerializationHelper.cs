/*
 * Holds a Batch of Task records, each naming a web URL, a list and field, and a lookup list and
 * field, and converts a Batch to and from XML text with XmlSerializer. ConversionHelper supplies
 * the UTF-8 conversions between that text and the byte streams.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Xml;

namespace SerialisationProject
{
  [XmlRootAttribute(ElementName = "Batch", IsNullable = false)]   
  public class Batch
  {
    /// <summary>
    /// Items are written inline, each as a Tasks element directly under Batch.
    /// </summary>
    [XmlElement(ElementName = "Tasks")]
    public List<Task> Tasks = new List<Task>();    
    public string Serialize()
    {
      try
      {                
        string result = null;
        MemoryStream memoryStream = new MemoryStream();
        XmlSerializer xs = new XmlSerializer(typeof(Batch));
        XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);        
        xs.Serialize(xmlTextWriter, this);
        // Decoded as UTF-8 to match the encoding given to the writer.
        result = ConversionHelper.UTF8ByteArrayToString(memoryStream.ToArray());
        return result;

      }
      catch (Exception ex)
      {
        // Failures go to the console and reach the caller only as null.
        Console.WriteLine(ex);
        return null;
      }
    }

    /// <summary>
    /// Returns object, so callers cast to Batch; invalid XML throws from XmlSerializer here.
    /// </summary>
    public static object Deserialize(string pXmlizedString)
    {
      XmlSerializer xs = new XmlSerializer(typeof(Batch));
      MemoryStream memoryStream = new MemoryStream(ConversionHelper.StringToUTF8ByteArray(pXmlizedString));
      return xs.Deserialize(memoryStream);
    }
  }

  /// <summary>
  /// Every property has a public getter and setter, so XmlSerializer writes each as a child
  /// element.
  /// </summary>
  public class Task
  {
    string m_spWebUrl;
    public string SPWebUrl
    {
      get { return m_spWebUrl; }
      set { m_spWebUrl = value; }
    }
    string m_listName;
    public string ListName
    {
      get { return m_listName; }
      set { m_listName = value; }
    }
    string m_fieldName;
    public string FieldName
    {
      get { return m_fieldName; }
      set { m_fieldName = value; }
    }
    string m_lookupListName;
    public string LookupListName
    {
      get { return m_lookupListName; }
      set { m_lookupListName = value; }
    }
    string m_lookupListFieldName;
    public string LookupListFieldName
    {
      get { return m_lookupListFieldName; }
      set { m_lookupListFieldName = value; }
    }
  }

  public static class ConversionHelper
  {
    public static string UTF8ByteArrayToString(Byte[] characters)
    {
      UTF8Encoding encoding = new UTF8Encoding();
      String result = encoding.GetString(characters);
      return result;
    }
    public static Byte[] StringToUTF8ByteArray(String pXmlString)
    {
      UTF8Encoding encoding = new UTF8Encoding();
      Byte[] result = encoding.GetBytes(pXmlString);
      return result;
    }
  }
}
