/*
 * Tests SPOperations, Program.Main and the batch classes against the stub SharePoint content. Each
 * test runs on a fresh copy of sample/content.xml, which SHAREPOINT_CONTENT points to. The
 * constructor sets that variable before any SPSite reads it, and Dispose deletes the copy, so what
 * one test saves never reaches the next. The helpers reopen lists through SPOperations on every
 * call, so they see what the code under test has saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Community.SharePoint.Tools.SPLookupLinker;
using Community.SharePoint.Tools.SPLookupLinker.Helper;
using Microsoft.SharePoint;
using SerialisationProject;
using Xunit;

// SHAREPOINT_CONTENT is process-wide, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SPLookupLinker.Tests
{
  public class SPLookupLinkerTests : IDisposable
  {
    const string Web = "http://intranet";
    static readonly string Sample = Path.Combine(AppContext.BaseDirectory, "sample");
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own temporary path.
    /// </summary>
    string m_content = Path.GetTempFileName();

    // Each test works on its own copy of the sample content.
    public SPLookupLinkerTests()
    {
      // Overwriting is needed because GetTempFileName has already created the file.
      File.Copy(Path.Combine(Sample, "content.xml"), m_content, true);
      Environment.SetEnvironmentVariable("SHAREPOINT_CONTENT", m_content);
    }

    public void Dispose()
    {
      File.Delete(m_content);
    }

    static Guid DepartmentsId()
    {
      return SPOperations.GetList(Web, "Departments").ID;
    }

    static IEnumerable<string> ViewFields()
    {
      // Single fails unless Staff Directory has exactly one view; names come back in document
      // order, so the checks that use them also check column order.
      return SPOperations.GetList(Web, "Staff Directory").Views.Cast<SPView>().Single().ViewFields.Cast<string>();
    }

    [Fact]
    public void MainRelinksEveryTaskOfTheBatch()
    {
      // An exit code of 0 means every task in the sample batch reported linked.
      Assert.Equal(0, Program.Main(new[] { Path.Combine(Sample, "batch.xml") }));
      foreach (string name in new[] { "Dept", "CostCentre" })
      {
        SPFieldLookup field = (SPFieldLookup)SPOperations.GetField(Web, "Staff Directory", name);
        Assert.Equal(DepartmentsId(), Guid.Parse(field.LookupList));
      }
    }

    [Fact]
    public void RecreateLookupFieldKeepsTheColumnIdAndItsPlaceInTheView()
    {
      SPField field = SPOperations.GetField(Web, "Staff Directory", "Dept");
      Assert.True(SPOperations.RecreateLookupField(SPOperations.GetList(Web, "Staff Directory"), field,
        SPOperations.GetList(Web, "Departments"), SPOperations.GetField(Web, "Departments", "Title")));
      SPFieldLookup relinked = (SPFieldLookup)SPOperations.GetField(Web, "Staff Directory", "Dept");
      // The recreated column keeps its ID, and Dept stays second in the view.
      Assert.Equal(field.Id, relinked.Id);
      Assert.Equal(DepartmentsId(), Guid.Parse(relinked.LookupList));
      Assert.Equal(new[] { "Title", "Dept", "Phone", "CostCentre" }, ViewFields());
    }

    [Fact]
    public void RecreateLookupFieldLeavesAColumnThatIsNotALookup()
    {
      SPList list = SPOperations.GetList(Web, "Staff Directory");
      SPField phone = SPOperations.GetField(Web, "Staff Directory", "Phone");
      // Phone is also passed as the lookup column; a column that is not a lookup gives false and
      // leaves both its schema and the view untouched.
      Assert.False(SPOperations.RecreateLookupField(list, phone, SPOperations.GetList(Web, "Departments"), phone));
      Assert.Equal(phone.SchemaXml, SPOperations.GetField(Web, "Staff Directory", "Phone").SchemaXml);
      Assert.Equal(new[] { "Title", "Dept", "Phone", "CostCentre" }, ViewFields());
    }

    [Fact]
    public void GetListFindsATitleThenAListsAddress()
    {
      Assert.Equal("Departments", SPOperations.GetList(Web, "Departments").Title);
      // "Staff List" is no title, so this resolves through the list's address; a name that is
      // neither title nor address throws ArgumentException.
      Assert.Equal("Staff Directory", SPOperations.GetList(Web, "Staff List").Title);
      Assert.Throws<ArgumentException>(() => SPOperations.GetList(Web, "Offices"));
    }

    [Fact]
    public void GetFieldFindsAnInternalNameThenATitle()
    {
      Assert.Equal("Department", SPOperations.GetField(Web, "Staff List", "Dept").Title);
      Assert.Equal("Dept", SPOperations.GetField(Web, "Staff Directory", "Department").InternalName);
    }

    [Fact]
    public void GetListsAndGetFieldsKeepTheFirstOfOneTitle()
    {
      XDocument content = XDocument.Load(m_content);
      XElement web = content.Root.Element("Web");
      // Adds a second list titled Departments with a new ID, and a second column titled Department
      // to the first list.
      web.Add(new XElement("List", new XAttribute("ID", Guid.NewGuid()), new XAttribute("Title", "Departments"),
        new XElement("Fields")));
      web.Element("List").Element("Fields").Add(new XElement("Field", new XAttribute("Name", "Dept2"),
        new XAttribute("DisplayName", "Department")));
      content.Save(m_content);

      Dictionary<string, SPList> lists = SPOperations.GetLists(Web);
      // Three lists exist but only two titles, and the first of each title wins. So Departments
      // keeps the sample's fixed ID, and Department still maps to Dept, not Dept2.
      Assert.Equal(new[] { "Staff Directory", "Departments" }, lists.Keys);
      Assert.Equal(Guid.Parse("0b7c2a4e-5d1f-4c8a-9e3b-2f6d8a1c4e70"), lists["Departments"].ID);
      Assert.Equal("Dept", SPOperations.GetFields(lists["Staff Directory"])["Department"].InternalName);
    }

    [Fact]
    public void GetFieldSchemaReadsTheLookupColumn()
    {
      string schema = SPOperations.GetFieldSchema(SPOperations.GetList(Web, "Staff Directory"),
        SPOperations.GetField(Web, "Staff Directory", "Dept"));
      Assert.Equal("Dept", (string)XElement.Parse(schema).Attribute("Name"));
    }

    [Fact]
    public void BatchReadsBackWhatItWrites()
    {
      Batch batch = new Batch();
      batch.Tasks.Add(new Task { SPWebUrl = Web, ListName = "Staff Directory", FieldName = "Dept",
        LookupListName = "Departments", LookupListFieldName = "Title" });
      // Deserialize returns an object, hence the cast before reading the single task.
      Task read = ((Batch)Batch.Deserialize(batch.Serialize())).Tasks.Single();
      Assert.Equal(new[] { Web, "Staff Directory", "Dept", "Departments", "Title" },
        new[] { read.SPWebUrl, read.ListName, read.FieldName, read.LookupListName, read.LookupListFieldName });
    }

    [Fact]
    public void ReadToObjectExplainsABatchFileThatCannotBeRead()
    {
      // Assert.Throws matches the exact type, so ReadToObject must wrap the failure in a plain
      // Exception that carries the prefix below.
      Exception ex = Assert.Throws<Exception>(() => BatchProcessor.ReadToObject(m_content + ".missing"));
      Assert.StartsWith("Error reading Xml file. Details: ", ex.Message);
    }
  }
}
