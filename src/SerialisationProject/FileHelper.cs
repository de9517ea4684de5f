/*
 * Reads a text file into a single string, line by line.
 */
using System;
using System.IO;

namespace SerialisationProject
{
  public class FileHelper
  {
    public static string Read(string filePath)
    {
      string output = string.Empty;
      using (StreamReader sr = new System.IO.StreamReader(filePath))
      {
        String line;
        while ((line = sr.ReadLine()) != null)
        {
          // ReadLine strips line breaks, so lines are joined with no separator.
          output += line;
        }
      }
      return output;
    }  
  }
}
