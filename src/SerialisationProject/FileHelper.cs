using System;
using System.IO;

namespace SerialisationProject
{
  public class FileHelper
  {
    public static string Read(string filePath)
    {
      string output = string.Empty;
      try
      {       
        using (StreamReader sr = new System.IO.StreamReader(filePath))
        {
          String line;
          while ((line = sr.ReadLine()) != null)
          {
            // Line breaks are dropped, so a value split across lines comes back joined with no
            // separator.
            output += line;
          }
        }
      }
      catch (Exception)
      {
        // A missing or unreadable file is reported as such, not as empty text.
        throw;
      }
      return output;
    }  
  }
}
