// A plain stand-in for the document-capture host's export API, not the host itself and no
// renderer: it holds only the members that the library calls, and small classes that an export
// script, the example and the tests build a document with. A page holds ready image bytes, and
// saving writes or returns those bytes as they are, whatever the options say.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ABBYY.FlexiCapture
{
    public enum TExportFieldType
    {
        EFT_StringField,
        EFT_NumericField,
        EFT_CurrencyField,
        EFT_DateTimeField,
        EFT_PhoneField,
        EFT_CheckBoxField,
        EFT_MultiSelectionField,
        EFT_GroupField,
        EFT_TableField,
        EFT_TableColumn,
        EFT_TableRow,
        EFT_PictureField,
        EFT_BarcodeField,
        EFT_SignatureField
    }

    public interface IDocument
    {
        IFields Sections { get; }
        string DefinitionName { get; }
        IDocumentDefinition DocumentDefinition { get; }
        IBatch Batch { get; }
        IPages Pages { get; }
        IDocuments ChildDocuments { get; }
        byte[] SaveAsStream(IExportImageSavingOptions options);
        IField Field(string fullName);
    }

    public interface IDocuments : IEnumerable
    {
        int Count { get; }
    }

    public interface IDocumentDefinition
    {
        string Name { get; }
    }

    public interface IBatch
    {
        IRegistrationProperties RegistrationProperties { get; }
    }

    public interface IRegistrationProperties : IEnumerable
    {
    }

    public interface IRegistrationProperty
    {
        string Name { get; }
        string Value { get; }
    }

    public interface IFields : IEnumerable
    {
        int Count { get; }
    }

    public interface IField
    {
        string Name { get; }
        string FullName { get; }
        TExportFieldType Type { get; }
        object Value { get; }
        string Text { get; }
        bool IsExportable { get; }
        bool IsVisible { get; }
        IFields Items { get; }
        IFields Children { get; }
        IFields Rows { get; }
    }

    public interface IPages : IEnumerable
    {
    }

    public interface IPage
    {
        string SectionName { get; }
        void SaveAs(string fileName, IExportImageSavingOptions options);
    }

    public interface IExportFieldsToRedact
    {
        string PlainList { get; }
        void Add(IField field);
    }

    public interface IExportImageSavingOptions
    {
        bool AddProperFileExt { get; set; }
        string ColorType { get; set; }
        string Format { get; set; }
        string ImageCompressionType { get; set; }
        string PdfAVersion { get; set; }
        int Quality { get; set; }
        string RecognitionLanguages { get; set; }
        int Resolution { get; set; }
        bool SaveAttachmentsToPdf { get; set; }
        bool ShouldOverwrite { get; set; }
        bool UseMRC { get; set; }
        bool ShouldUseOriginalPdf { get; set; }
        IExportFieldsToRedact FieldsToRedact { get; }
    }

    public interface IProcessingCallback
    {
        void ReportError(string message);
        void ReportWarning(string message);
        void ReportMessage(string message);
    }

    public static class FCTools
    {
        public static IExportImageSavingOptions NewImageSavingOptions()
        {
            return new ImageSavingOptions();
        }
    }

    public class ImageSavingOptions : IExportImageSavingOptions
    {
        public bool AddProperFileExt { get; set; }
        public string ColorType { get; set; }
        public string Format { get; set; }
        public string ImageCompressionType { get; set; }
        public string PdfAVersion { get; set; }
        public int Quality { get; set; }
        public string RecognitionLanguages { get; set; }
        public int Resolution { get; set; }
        public bool SaveAttachmentsToPdf { get; set; }
        public bool ShouldOverwrite { get; set; }
        public bool UseMRC { get; set; }
        public bool ShouldUseOriginalPdf { get; set; }
        public FieldsToRedact FieldsToRedact { get; } = new FieldsToRedact();
        IExportFieldsToRedact IExportImageSavingOptions.FieldsToRedact => FieldsToRedact;
    }

    /// <summary>
    /// The host's list of fields to redact: it holds the fields themselves.
    /// </summary>
    public class FieldsToRedact : List<IField>, IExportFieldsToRedact
    {
        public string PlainList => string.Join(";", this.Select(field => field.FullName));
    }

    /// <summary>
    /// Reports each message on a writer, the console by default, behind its kind.
    /// </summary>
    public class ProcessingCallback : IProcessingCallback
    {
        private readonly TextWriter output;

        public ProcessingCallback(TextWriter output = null)
        {
            this.output = output ?? Console.Out;
        }

        public void ReportError(string message) => output.WriteLine("Error: " + message);

        public void ReportWarning(string message) => output.WriteLine("Warning: " + message);

        public void ReportMessage(string message) => output.WriteLine("Message: " + message);
    }

    public class Fields : List<IField>, IFields
    {
    }

    public class Pages : List<IPage>, IPages
    {
    }

    public class Documents : List<IDocument>, IDocuments
    {
    }

    public class RegistrationProperties : List<IRegistrationProperty>, IRegistrationProperties
    {
        public void Add(string name, string value)
        {
            Add(new RegistrationProperty { Name = name, Value = value });
        }
    }

    public class RegistrationProperty : IRegistrationProperty
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class DocumentDefinition : IDocumentDefinition
    {
        public string Name { get; set; }
    }

    public class Batch : IBatch
    {
        public RegistrationProperties RegistrationProperties { get; } = new RegistrationProperties();
        IRegistrationProperties IBatch.RegistrationProperties => RegistrationProperties;
    }

    public class Field : IField
    {
        /// <summary>
        /// A field with a value: DBNull.Value when null is given, and the value's text.
        /// </summary>
        public Field(string name, TExportFieldType type, object value = null)
        {
            Name = name;
            Type = type;
            Value = value ?? DBNull.Value;
            Text = Convert.ToString(value);
        }

        public string Name { get; set; }
        public string FullName { get; private set; }
        public TExportFieldType Type { get; set; }
        public object Value { get; set; }
        public string Text { get; set; }
        public bool IsExportable { get; set; } = true;
        public bool IsVisible { get; set; } = true;
        public Fields Items { get; set; }
        public Fields Children { get; set; }
        public Fields Rows { get; set; }
        IFields IField.Items => Items;
        IFields IField.Children => Children;
        IFields IField.Rows => Rows;

        /// <summary>
        /// A group, or a section of a document, holding the given fields.
        /// </summary>
        public static Field Group(string name, params Field[] children)
        {
            var group = new Field(name, TExportFieldType.EFT_GroupField) { Children = new Fields() };
            group.Children.AddRange(children);
            return group;
        }

        /// <summary>
        /// A table with one row of cells for each array given.
        /// </summary>
        public static Field Table(string name, params Field[][] rows)
        {
            var table = new Field(name, TExportFieldType.EFT_TableField) { Rows = new Fields() };
            foreach (var cells in rows)
            {
                var row = Group(name, cells);
                row.Type = TExportFieldType.EFT_TableRow;
                table.Rows.Add(row);
            }
            return table;
        }

        /// <summary>
        /// Names this field and those below it: a child's full name is its parent's and its own
        /// name joined by a backslash, and the n-th row of a table is the table's name with [n].
        /// </summary>
        internal IEnumerable<Field> AssignFullNames(string fullName)
        {
            FullName = fullName;
            var named = new List<Field> { this };
            foreach (Field field in (Items ?? new Fields()).Concat(Children ?? new Fields()))
            {
                named.AddRange(field.AssignFullNames(fullName + "\\" + field.Name));
            }
            var index = 0;
            foreach (Field row in Rows ?? new Fields())
            {
                named.AddRange(row.AssignFullNames($"{fullName}[{index++}]"));
            }
            return named;
        }
    }

    public class Page : IPage
    {
        public Page(string sectionName, byte[] image)
        {
            SectionName = sectionName;
            Image = image;
        }

        public string SectionName { get; }
        public byte[] Image { get; }

        public void SaveAs(string fileName, IExportImageSavingOptions options)
        {
            File.WriteAllBytes(fileName, Image);
        }
    }

    public class Document : IDocument
    {
        private readonly List<Field> allFields = new List<Field>();

        /// <summary>
        /// A document of the given definition whose sections hold the given fields.
        /// </summary>
        public Document(string definitionName, params Field[] sections)
        {
            DefinitionName = definitionName;
            DocumentDefinition = new DocumentDefinition { Name = definitionName };
            Sections.AddRange(sections);
            foreach (var section in sections)
            {
                allFields.AddRange(section.AssignFullNames(section.Name));
            }
        }

        public Fields Sections { get; } = new Fields();
        public string DefinitionName { get; }
        public DocumentDefinition DocumentDefinition { get; }
        public Batch Batch { get; } = new Batch();
        public Pages Pages { get; } = new Pages();
        public Documents ChildDocuments { get; } = new Documents();

        /// <summary>
        /// The options that this document was last saved as a stream with.
        /// </summary>
        public IExportImageSavingOptions SavedWith { get; private set; }

        IFields IDocument.Sections => Sections;
        IDocumentDefinition IDocument.DocumentDefinition => DocumentDefinition;
        IBatch IDocument.Batch => Batch;
        IPages IDocument.Pages => Pages;
        IDocuments IDocument.ChildDocuments => ChildDocuments;

        /// <summary>
        /// Adds a page of the first section holding the given image bytes.
        /// </summary>
        public Document WithPage(byte[] image)
        {
            Pages.Add(new Page(Sections.Count > 0 ? ((Field)Sections[0]).Name : DefinitionName, image));
            return this;
        }

        public byte[] SaveAsStream(IExportImageSavingOptions options)
        {
            SavedWith = options;
            return Pages.Cast<Page>().SelectMany(page => page.Image).ToArray();
        }

        public IField Field(string fullName)
        {
            var field = allFields.FirstOrDefault(f => f.FullName == fullName);
            if (field == null)
            {
                throw new ArgumentException($"The document has no field '{fullName}'.", nameof(fullName));
            }
            return field;
        }
    }
}
