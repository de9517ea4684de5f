using System;
using Microsoft.SharePoint;
using SerialisationProject;

namespace Community.SharePoint.Tools.SPLookupLinker.Helper
{
  public static class BatchProcessor
  {   
    /// <summary>
    /// A file that cannot be read, or whose text does not deserialize, fails and is rethrown below.
    /// </summary>
    public static Batch ReadToObject(string filePath)    
    {
      Batch tskBatch = new Batch();
      string xmlizedString;
      try
      {
        xmlizedString = FileHelper.Read(filePath);
        tskBatch = (Batch.Deserialize(xmlizedString) as Batch);
      }
      catch (Exception ex)
      {
        // Wraps any read or parse failure with a readable message, keeping the original as the
        // inner exception.
        throw new Exception("Error reading Xml file. Details: " + ex.Message, ex);        
      }
      return tskBatch;
    }    
  }
}
