/*
 * Reads the batch file named by the single argument into a Batch, then for each task resolves the
 * list, column, lookup list and lookup column through SPOperations and hands them to
 * RecreateLookupField. A task that throws or returns false sets the exit code to 1, but the loop
 * still goes on to the next task.
 */
using System;
using Microsoft.SharePoint;
using SerialisationProject;
using Community.SharePoint.Tools.SPLookupLinker.Helper;

namespace Community.SharePoint.Tools.SPLookupLinker
{
  public static class Program
  {
    /// <summary>
    /// Runs every task of the batch file, printing a line a task; returns 1 when anything failed.
    /// </summary>
    public static int Main(string[] args)
    {
      if (args.Length != 1)
      {
        Console.WriteLine("Usage: SPLookupLinker <batch file>");
        return 1;
      }
      Batch batch;
      try
      {
        // A file that cannot be read or parsed ends the run here, before any task starts.
        batch = BatchProcessor.ReadToObject(args[0]);
      }
      catch (Exception ex)
      {
        Console.WriteLine(ex.Message);
        return 1;
      }
      int exitCode = 0;
      foreach (Task task in batch.Tasks)
      {
        string result;
        try
        {
          // Each task reopens its lists and columns by URL and name; a name that matches nothing
          // throws and lands in the catch below.
          SPList list = SPOperations.GetList(task.SPWebUrl, task.ListName);
          SPField field = SPOperations.GetField(task.SPWebUrl, task.ListName, task.FieldName);
          SPList lookupList = SPOperations.GetList(task.SPWebUrl, task.LookupListName);
          SPField lookupListField = SPOperations.GetField(task.SPWebUrl, task.LookupListName, task.LookupListFieldName);
          bool linked = SPOperations.RecreateLookupField(list, field, lookupList, lookupListField);
          // A column that is not a lookup gives false and counts as a failure.
          result = linked ? "linked" : "not linked";
          if (!linked)
          {
            exitCode = 1;
          }
        }
        catch (Exception ex)
        {
          result = ex.Message;
          exitCode = 1;
        }
        Console.WriteLine(task.ListName + ", " + task.FieldName + ": " + result);
      }
      return exitCode;
    }
  }
}
