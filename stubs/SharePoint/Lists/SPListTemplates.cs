// Stand-in only: the standard columns, content types and view a new list gets from its template
// (custom list, document library, events list), as SharePoint's list templates provide them.
using System;
using System.Collections.Specialized;
using System.Xml;

namespace Microsoft.SharePoint
{
    internal static class SPListTemplates
    {
        internal static void Provision(SPList list)
        {
            bool library = list.BaseType == SPBaseType.DocumentLibrary;
            Add(list, SPBuiltInFieldId.ID, "ID", "ID", "Counter", "ReadOnly=\"TRUE\"");
            Add(list, SPBuiltInFieldId.ContentTypeId, "ContentTypeId", "Content Type ID", "ContentTypeId", "Hidden=\"TRUE\" ReadOnly=\"TRUE\"");
            Add(list, SPBuiltInFieldId.ContentType, "ContentType", "Content Type", "Computed", "Hidden=\"TRUE\"");
            if (library)
            {
                Add(list, SPBuiltInFieldId.FileLeafRef, "FileLeafRef", "Name", "File", "Required=\"TRUE\"");
            }
            Add(list, SPBuiltInFieldId.Title, "Title", "Title", "Text", library ? string.Empty : "Required=\"TRUE\"");
            Add(list, SPBuiltInFieldId.Modified, "Modified", "Modified", "DateTime", "ReadOnly=\"TRUE\"");
            Add(list, SPBuiltInFieldId.Created, "Created", "Created", "DateTime", "ReadOnly=\"TRUE\"");
            Add(list, SPBuiltInFieldId.Author, "Author", "Created By", "User", "ReadOnly=\"TRUE\" List=\"UserInfo\"");
            Add(list, SPBuiltInFieldId.Editor, "Editor", "Modified By", "User", "ReadOnly=\"TRUE\" List=\"UserInfo\"");
            if (!library)
            {
                Add(list, SPBuiltInFieldId.Attachments, "Attachments", "Attachments", "Attachments", "ReadOnly=\"TRUE\"");
            }
            StringCollection viewFields = new StringCollection();
            viewFields.Add(library ? "FileLeafRef" : "Title");
            if (list.BaseTemplate == SPListTemplateType.Events)
            {
                Add(list, SPBuiltInFieldId.Location, "Location", "Location", "Text", string.Empty);
                Add(list, SPBuiltInFieldId.StartDate, "EventDate", "Start Time", "DateTime", "Required=\"TRUE\"");
                Add(list, SPBuiltInFieldId.EndDate, "EndDate", "End Time", "DateTime", "Required=\"TRUE\"");
                Add(list, SPBuiltInFieldId.Body, "Description", "Description", "Note", "RichText=\"TRUE\"");
                Add(list, SPBuiltInFieldId.fAllDayEvent, "fAllDayEvent", "All Day Event", "AllDayEvent", string.Empty);
                Add(list, SPBuiltInFieldId.fRecurrence, "fRecurrence", "Recurrence", "Recurrence", string.Empty);
                Add(list, SPBuiltInFieldId.Category, "Category", "Category", "Choice", string.Empty);
                SPRecurrenceFields.Provision(list, Add);
                viewFields.Add("Location");
                viewFields.Add("EventDate");
                viewFields.Add("EndDate");
                list.ContentTypes.Add(SPListContentTypeIds.Event, "Event");
            }
            else
            {
                list.ContentTypes.Add(library ? SPListContentTypeIds.Document : SPListContentTypeIds.Item, library ? "Document" : "Item");
            }
            list.ContentTypes.Add(SPListContentTypeIds.Folder, "Folder");
            viewFields.Add("Modified");
            viewFields.Add("Editor");
            // Every list gets a view titled All Items here, document libraries included.
            // SharePoint's document library template titles that view All Documents instead.
            list.Views.Add("All Items", viewFields, string.Empty, 30, true, true);
            if (list.BaseTemplate == SPListTemplateType.Events)
            {
                SPRecurrenceFields.AddCalendarView(list);
            }
        }

        private static void Add(SPList list, Guid id, string name, string displayName, string type, string attributes)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(string.Format("<Field ID=\"{0}\" Name=\"{1}\" StaticName=\"{1}\" DisplayName=\"{2}\" Type=\"{3}\" SourceID=\"http://schemas.microsoft.com/sharepoint/v3\" FromBaseType=\"TRUE\" {4}/>",
                id.ToString("B"), name, displayName, type, attributes));
            list.Fields.Attach(doc.DocumentElement);
        }
    }

    /// <summary>The ids of the standard columns (ContentType has the id SharePoint gives it, which the suite names).</summary>
    public static class SPBuiltInFieldId
    {
        /// <summary>
        /// Most of these ids share one prefix and differ only in their last digits, unlike the
        /// distinct fixed ids that SharePoint's SPBuiltInFieldId holds. So code that writes
        /// SharePoint's id for ID, Title or a similar column as a literal finds no field that
        /// Provision added here. SharePoint's class also names many more columns than these.
        /// </summary>
        public static readonly Guid ID = new Guid("5f1f3b20-0d0b-4c0f-9a32-7e4f0a000001");
        public static readonly Guid Title = new Guid("5f1f3b20-0d0b-4c0f-9a32-7e4f0a000002");
        public static readonly Guid ContentTypeId = new Guid("5f1f3b20-0d0b-4c0f-9a32-7e4f0a000003");
        public static readonly Guid ContentType = new Guid("c042a256-787d-4a6f-8a8a-cf6ab767f12d");
        public static readonly Guid FileLeafRef = new Guid("5f1f3b20-0d0b-4c0f-9a32-7e4f0a000005");
        public static readonly Guid Modified = new Guid("5f1f3b20-0d0b-4c0f-9a32-7e4f0a000006");
        public static readonly Guid Created = new Guid("5f1f3b20-0d0b-4c0f-9a32-7e4f0a000007");
        public static readonly Guid Author = new Guid("5f1f3b20-0d0b-4c0f-9a32-7e4f0a000008");
        public static readonly Guid Editor = new Guid("5f1f3b20-0d0b-4c0f-9a32-7e4f0a000009");
        public static readonly Guid Attachments = new Guid("5f1f3b20-0d0b-4c0f-9a32-7e4f0a00000a");
        public static readonly Guid Location = new Guid("5f1f3b20-0d0b-4c0f-9a32-7e4f0a00000b");
        public static readonly Guid StartDate = new Guid("5f1f3b20-0d0b-4c0f-9a32-7e4f0a00000c");
        public static readonly Guid EndDate = new Guid("5f1f3b20-0d0b-4c0f-9a32-7e4f0a00000d");
        public static readonly Guid Body = new Guid("5f1f3b20-0d0b-4c0f-9a32-7e4f0a00000e");
        public static readonly Guid fAllDayEvent = new Guid("7d95d1f4-f5fd-4a70-90cd-b35abc9b5bc8");
        public static readonly Guid fRecurrence = new Guid("f2e63656-135e-4f1c-8fc2-ccbe74071901");
        public static readonly Guid Category = new Guid("5f1f3b20-0d0b-4c0f-9a32-7e4f0a000011");
        public static readonly Guid ParentVersionString = new Guid("5f1f3b20-0d0b-4c0f-9a32-7e4f0a000012");
        public static readonly Guid ParentLeafName = new Guid("5f1f3b20-0d0b-4c0f-9a32-7e4f0a000013");
    }
}
