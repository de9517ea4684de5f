using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using System.Xml;

namespace Community.SharePoint.Tools.SPLookupLinker
{
  public static class SPOperations
  {    
    /// <summary>
    /// Lists are keyed by title; a second list with the same title is skipped, so the first one
    /// wins.
    /// </summary>
    public static Dictionary<string, SPList> GetLists(string url)
    {
      Dictionary<string, SPList> lists = new Dictionary<string, SPList>();
      // The site and web are left open, because the returned lists go on using them.
      SPSite spSite = new SPSite(url);
      SPWeb spWeb = spSite.OpenWeb();
      foreach (SPList spList in spWeb.Lists)
      {
        try
        {
          lists.Add(spList.Title, spList);
        }
        catch { }
      }
      return lists;
    }   

    public static Dictionary<string, SPField> GetFields(SPList list)
    {
      Dictionary<string, SPField> fields = new Dictionary<string, SPField>();
      foreach (SPField spField in list.Fields)
      {
        try
        {
          // Fields with duplicate titles are skipped, keeping the first.
          fields.Add(spField.Title, spField);
        }
        catch { }
      }
      return fields;
    }
    
    public static SPList GetList(string SPWebUrl, string listName)
    {
      SPList list = null;
      // The site and web are left open, because the returned list goes on using them.
      SPSite spSite = new SPSite(SPWebUrl);
      SPWeb spWeb = spSite.OpenWeb();
      try
      {
        list = spWeb.Lists[listName];
      }
      catch
      {
        try
        {
          // Falls back to the list address under /Lists/, with spaces written as %20.
          list = spWeb.GetList("/Lists/" + listName.Replace(" ", "%20"));
        }
        catch
        {
          list = spWeb.Lists[listName];
        }              
      }
     return list;
    }

    public static SPField GetField(string SPWebUrl, string listName, string fieldName)
    {
      SPList list = null;
      SPField field = null;
      // The site and web are left open, because the returned field belongs to them.
      SPSite spSite = new SPSite(SPWebUrl);
      SPWeb spWeb = spSite.OpenWeb();
      try
      {
        list = spWeb.Lists[listName];
      }
      catch
      {
        // A title lookup that fails is retried as a /Lists/ address.
        list = spWeb.GetList("/Lists/" + listName.Replace(" ", "%20"));
      }

      try
      {
        // The name is tried first as an internal name, then as a title or internal name, then
        // through the indexer.
        field = list.Fields.GetFieldByInternalName(fieldName);
      }
      catch
      {
        try
        {
          field = list.Fields.GetField(fieldName);
        }
        catch
        {
          field = list.Fields[fieldName];
        }                             
      }
      return field;
    }                     
    /*
     * Method to recreate a given lookup field to another list
     */
    public static bool RecreateLookupField (SPList list, SPField field, SPList lookupList, SPField lookupListField)
    {
      //Our flag
      bool BHasBeenLinked = false;
      //Readable reference to the given field and field name
      string displayFieldName = field.Title;
      // Read only to fail early with an exception when no lookup target column is given.
      string displayLookupField = lookupListField.Title;

      //Allow unsafe updates to save the field later
      bool isUnsafeUpdate = list.ParentWeb.AllowUnsafeUpdates;
      // The previous setting is restored at the end, whether or not the column is a lookup.
      list.ParentWeb.AllowUnsafeUpdates = true;

      //Keep the views that show the field and their fields
      Dictionary<Guid, List<string>> oldViewFieldsByViewId = new Dictionary<Guid, List<string>>();
      //Keep reference to field
      SPFieldLookup oldField = list.Fields[displayFieldName] as SPFieldLookup;

      //Check the field even exists
      if(oldField != null)
      {
        //Get its schema xml
        string schema = oldField.SchemaXml;

        //Create an xml document to parse the schema xml
        XmlDocument parsedSchemaXml = new XmlDocument();
        parsedSchemaXml.LoadXml(schema);
        //Set the xml values for the new list into the field...
        XmlNodeList fields = parsedSchemaXml.GetElementsByTagName("Field");
        foreach (XmlNode el in fields)
        {
          // The copied schema is repointed at the new list while keeping the old column ID and
          // this list as its source.
          el.Attributes["List"].Value = "{" + lookupList.ID.ToString() + "}";
          el.Attributes["ID"].Value = "{" + oldField.Id.ToString() + "}";
          el.Attributes["SourceID"].Value = "{" + list.ID.ToString() + "}";
        }

        //Loop over the views...
        foreach (SPView v in list.Views)
        {
          //...check they contained the given field
          if (v.ViewFields.Exists(oldField.InternalName))
          {
            //Create an entry for this view in the dictionary
            List<string> viewFieldKeys = new List<string>();
            //Save the reference to this view's fields.. Hackish
            foreach(string n in v.ViewFields)
            {
              // The column order is copied before deletion, because deleting the column also
              // removes it from every view.
              viewFieldKeys.Add(n);
            }
            oldViewFieldsByViewId.Add(v.ID, viewFieldKeys);                    
          }
        }

        //As the field name cannot be changed after it's initial creation, we delete and then re-create it, 
        //based on the schema from the old field...
        list.Fields.Delete(field.InternalName);
        // The delete must be saved before the column is added again with the same ID and name.
        list.Update();
        schema = parsedSchemaXml.InnerXml;
        list.Fields.AddFieldAsXml(schema);
        list.Update();        
        //Now, with the view reference, loop through and re-effect the views...
        foreach (KeyValuePair<Guid, List<string>> item in oldViewFieldsByViewId)
        {         
            // Views are fetched again, because the old view objects were read before the column
            // was deleted.
            SPView v = list.Views[item.Key];                       
            //Remove all fields
            v.ViewFields.DeleteAll();
            //Restore the remaining ones
            foreach(string n in item.Value)
            {
              // Each name is added back in its old order, so the rebuilt column returns to the
              // same position.
              v.ViewFields.Add(n);
              v.Update();
            }
        }

        //Call the last update and return true to signify the lookup field has been linked
        list.Update();
        BHasBeenLinked = true;
      }     
      list.ParentWeb.AllowUnsafeUpdates = isUnsafeUpdate;
      return BHasBeenLinked;            
    }

    public static string GetFieldSchema(SPList list, SPField field)
    {
      //Readable reference to the given field and field name
      string displayFieldName = field.Title;
      
      //Keep reference to field
      SPFieldLookup lookupField = list.Fields[displayFieldName] as SPFieldLookup;

      // Throws when the column is not a lookup, because the cast then yields null.
      return lookupField.SchemaXml;
    }
  }
}
