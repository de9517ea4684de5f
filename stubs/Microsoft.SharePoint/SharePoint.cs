// Stand-in for the SharePoint server object model, which runs only on a SharePoint server: it
// keeps webs, lists, columns and views in the XML file named by SHAREPOINT_CONTENT, and holds
// only the members that this project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
  public class SPSite : IDisposable
  {
    XElement m_web;

    public SPSite(string url)
    {
      XDocument content = XDocument.Load(Environment.GetEnvironmentVariable("SHAREPOINT_CONTENT"));
      // The URL must equal a Web's Url attribute exactly in this stub, whereas the server's SPSite
      // accepts any address inside the site collection.
      m_web = content.Root.Elements("Web").FirstOrDefault(w => (string)w.Attribute("Url") == url);
      if (m_web == null)
      {
        throw new FileNotFoundException("There is no site at " + url + ".");
      }
    }

    public SPWeb OpenWeb()
    {
      return new SPWeb(m_web);
    }

    /// <summary>
    /// Does nothing in this stub, unlike the server's SPSite, which releases its resources.
    /// </summary>
    public void Dispose()
    {
    }
  }

  public class SPWeb : IDisposable
  {
    XElement m_element;
    bool m_closed;

    internal SPWeb(XElement element)
    {
      m_element = element;
    }

    public bool AllowUnsafeUpdates { get; set; }

    public SPListCollection Lists
    {
      get
      {
        Check();
        return new SPListCollection(m_element.Elements("List").Select(e => new SPList(this, e)).ToList());
      }
    }

    // As on the server, a web that has been disposed can no longer be used, nor can its lists.
    internal void Check()
    {
      if (m_closed)
      {
        throw new InvalidOperationException("The web has been closed and can no longer be used.");
      }
    }

    public SPList GetList(string url)
    {
      // An address writes spaces as %20.
      string address = Uri.UnescapeDataString(url);
      foreach (SPList list in Lists)
      {
        if ((string)list.Element.Attribute("Url") == address)
        {
          return list;
        }
      }
      throw new FileNotFoundException("There is no list at " + url + ".");
    }

    // Writes the whole content back, as the server commits to its database.
    internal void Save()
    {
      Check();
      m_element.Document.Save(Environment.GetEnvironmentVariable("SHAREPOINT_CONTENT"));
    }

    public void Dispose()
    {
      m_closed = true;
    }
  }

  static class Content
  {
    // The server's lookups by title, name or ID throw when nothing matches.
    internal static T Find<T>(IEnumerable<T> items, Func<T, bool> match, string name)
    {
      foreach (T item in items)
      {
        if (match(item))
        {
          return item;
        }
      }
      throw new ArgumentException(name + " does not exist.");
    }
  }

  public class SPListCollection : IEnumerable
  {
    List<SPList> m_lists;

    internal SPListCollection(List<SPList> lists)
    {
      m_lists = lists;
    }

    public SPList this[string title]
    {
      get { return Content.Find(m_lists, l => l.Title == title, "List " + title); }
    }

    public IEnumerator GetEnumerator()
    {
      return m_lists.GetEnumerator();
    }
  }

  public class SPList
  {
    SPWeb m_web;
    XElement m_element;

    internal SPList(SPWeb web, XElement element)
    {
      m_web = web;
      m_element = element;
    }

    internal XElement Element { get { return m_element; } }
    public string Title { get { return (string)m_element.Attribute("Title"); } }
    public Guid ID { get { return Guid.Parse((string)m_element.Attribute("ID")); } }
    public SPWeb ParentWeb { get { return m_web; } }
    public SPFieldCollection Fields
    {
      get
      {
        m_web.Check();
        return new SPFieldCollection(m_element.Element("Fields"));
      }
    }

    public SPViewCollection Views
    {
      get
      {
        m_web.Check();
        return new SPViewCollection(this);
      }
    }

    public void Update()
    {
      m_web.Save();
    }
  }

  public class SPFieldCollection : IEnumerable
  {
    XElement m_element;

    internal SPFieldCollection(XElement element)
    {
      m_element = element;
    }

    List<SPField> Fields
    {
      get { return m_element.Elements("Field").Select(SPField.Create).ToList(); }
    }

    public SPField this[string title]
    {
      get { return Content.Find(Fields, f => f.Title == title, "Column " + title); }
    }

    public SPField GetField(string name)
    {
      return Content.Find(Fields, f => f.Title == name || f.InternalName == name, "Column " + name);
    }

    public SPField GetFieldByInternalName(string name)
    {
      return Content.Find(Fields, f => f.InternalName == name, "Column " + name);
    }

    /// <summary>
    /// In this stub, the removal and any added column stay in memory until an Update on a list or
    /// view saves the file, whereas the server commits column changes at once.
    /// </summary>
    public void Delete(string internalName)
    {
      GetFieldByInternalName(internalName).Element.Remove();
      // A deleted column leaves every view of its list too.
      m_element.Parent.Elements("Views").Elements("View").Elements("ViewFields").Elements("FieldRef")
        .Where(r => (string)r.Attribute("Name") == internalName).Remove();
    }

    public string AddFieldAsXml(string schemaXml)
    {
      XElement field = XElement.Parse(schemaXml);
      string name = (string)field.Attribute("Name");
      if (Fields.Any(f => f.InternalName == name))
      {
        throw new ArgumentException("A column named " + name + " already exists.");
      }
      m_element.Add(field);
      return name;
    }

    public IEnumerator GetEnumerator()
    {
      return Fields.GetEnumerator();
    }
  }

  public class SPField
  {
    XElement m_element;

    internal SPField(XElement element)
    {
      m_element = element;
    }

    internal static SPField Create(XElement element)
    {
      return (string)element.Attribute("Type") == "Lookup" ? new SPFieldLookup(element) : new SPField(element);
    }

    internal XElement Element { get { return m_element; } }
    public string Title { get { return (string)m_element.Attribute("DisplayName"); } }
    public string InternalName { get { return (string)m_element.Attribute("Name"); } }
    public Guid Id { get { return Guid.Parse((string)m_element.Attribute("ID")); } }
    public string SchemaXml { get { return m_element.ToString(SaveOptions.DisableFormatting); } }
  }

  public class SPFieldLookup : SPField
  {
    internal SPFieldLookup(XElement element) : base(element)
    {
    }

    public string LookupList { get { return (string)Element.Attribute("List"); } }
  }

  public class SPViewCollection : IEnumerable
  {
    SPList m_list;

    internal SPViewCollection(SPList list)
    {
      m_list = list;
    }

    List<SPView> Views
    {
      get { return m_list.Element.Elements("Views").Elements("View").Select(e => new SPView(m_list, e)).ToList(); }
    }

    public SPView this[Guid id]
    {
      get { return Content.Find(Views, v => v.ID == id, "View " + id); }
    }

    public IEnumerator GetEnumerator()
    {
      return Views.GetEnumerator();
    }
  }

  public class SPView
  {
    SPList m_list;
    XElement m_element;

    internal SPView(SPList list, XElement element)
    {
      m_list = list;
      m_element = element;
    }

    public Guid ID { get { return Guid.Parse((string)m_element.Attribute("ID")); } }
    public SPViewFieldCollection ViewFields { get { return new SPViewFieldCollection(m_element.Element("ViewFields")); } }

    public void Update()
    {
      m_list.Update();
    }
  }

  public class SPViewFieldCollection : IEnumerable
  {
    XElement m_element;

    internal SPViewFieldCollection(XElement element)
    {
      m_element = element;
    }

    List<string> Names
    {
      get { return m_element.Elements("FieldRef").Select(r => (string)r.Attribute("Name")).ToList(); }
    }

    public bool Exists(string name)
    {
      return Names.Contains(name);
    }

    public void Add(string name)
    {
      m_element.Add(new XElement("FieldRef", new XAttribute("Name", name)));
    }

    public void DeleteAll()
    {
      m_element.RemoveNodes();
    }

    public IEnumerator GetEnumerator()
    {
      return Names.GetEnumerator();
    }
  }
}
