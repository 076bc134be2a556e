using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text.RegularExpressions;
using ABBYY.FlexiCapture;
using Abbyy.Connectors.Dms.ComFacade;
using Abbyy.Connectors.Dms.Extensions;
using Abbyy.Connectors.Dms.Infrastructure;
using Abbyy.Connectors.Dms.Models;
using Abbyy.Infrastructure.Logging;
using MetadataTemplate = Abbyy.Connectors.Dms.Models.MetadataTemplate;

namespace Abbyy.Infrastructure.Converter
{
    /// <summary>
    /// Holds no per-document state: each call reads ConnectorSettings and the IDocument passed in.
    /// The one object it changes is the image options, and saveAsStream puts that change back when
    /// it finishes.
    /// </summary>
    internal class AfcConverter
    {
        /// <summary>
        /// Defaults to a NoneLog, so the converter can log before a caller supplies a logger.
        /// </summary>
        public ILog Log { get; set; } = new NoneLog();

        /// <summary>
        /// Has no default; every public method reads it directly.
        /// </summary>
        public IConnectorSettings ConnectorSettings { get; set; }

        /// <summary>
        /// Builds one job from a document in a fixed order: metadata first, then name and template,
        /// then image content. The options argument overrides the configured export options when it
        /// is not null.
        /// </summary>
        public DocumentCreationJob ToDocumentCreationJob(IDocument document, IExportImageSavingOptions options)
        {
            Log.WriteInformation($"Extracting the data...");
            if (document.Sections != null) Log.WriteInformation($"Number of document sections: {document.Sections.Count}");
            else Log.WriteInformation("Document sections is null");
            // For a plain document this is a single entry, its own Sections, which may be the null
            // collection logged above.
            var allSections = GetSections(document);
            Log.WriteInformation($"Parent document '{document.DefinitionName}' has {allSections.Count} sections.");
            // Each section is parsed and mapped on its own. Values with the same name are merged
            // only inside a section, so two sections can each contribute an entry under the same
            // DMS name.
            var metadata = allSections.SelectMany(s => getMappedFields(getFieldsValue(s))).ToList();
            Log.WriteInformation($"Number of metadata: {metadata.Count}");
            
            foreach (var option in ConnectorSettings.DmsSpecificOptions)
            {
                Log.WriteInformation($"Dms Specific Option name: {option.Name}, Value: {option.Value}");
            }

            foreach (var dmsField in metadata)
            {
                Log.WriteInformation($"DmsField: {dmsField}.");
            }

            // A null argument falls back to the options stored in the settings.
            var imageOptions = options ?? ConnectorSettings.ExportImageSavingOptions;
            
            // Only logs a warning; it never rejects the options.
            validateOptions(imageOptions);

            // With AddProperFileExt set, a file name pattern that resolves to "Invoice" with
            // Format "PDF" becomes "Invoice.pdf". A format unknown to getExtension adds nothing.
            var name = imageOptions.AddProperFileExt
                    ? $"{getFileName(document)}{getExtension(imageOptions)}"
                    : getFileName(document);

            var template = getTemplate(document);
            
            Log.WriteInformation($"Get document content '{document.DefinitionName}' with {imageOptions.Format} format.");
            // Returns an empty list when SaveDocumentImages is off.
            var content = GetDocumentContent(document, imageOptions);

            Log.WriteInformation("The data was successfully extracted.");

            // ToDictionary throws ArgumentException if two DMS-specific options share a name. Name
            // conflicts are settled by NameConflictResolution here, not by the ShouldOverwrite
            // image option.
            return new DocumentCreationJob()
            {
                Template = template,
                Name = name,
                Fields = metadata,
                Content = content,
                DocumentDefinition = document.DocumentDefinition.Name,
                BatchProperties = document.Batch.RegistrationProperties.ToProperties(),
                CustomDmsSettings = ConnectorSettings.DmsSpecificOptions.ToDictionary(item => item.Name, item => item.Value),
                CreationPolicy = new DocumentCreationPolicy()
                {
                    NameConflictResolution = ConnectorSettings.DmsDocumentDestination.CreationPolicy
                        .NameConflictResolution
                }
            };
        }

        /// <summary>
        /// Resolves the configured folder path pattern against this document through Replacer.
        /// </summary>
        public Folder ToFolder(IDocument document)
        {
            var replacer = new Replacer(document);
            return new Folder
            {
                Path = replacer.Replace(ConnectorSettings.DmsDocumentDestination.FolderPath)
            };
        }

        private string getFileName(IDocument document)
        {
            var replacer = new Replacer(document);
            return replacer.Replace(ConnectorSettings.DmsDocumentDestination.FileName);
        }

        /// <summary>
        /// Only the template Name goes through Replacer; the other template values come from
        /// ToModel unchanged.
        /// </summary>
        private MetadataTemplate getTemplate(IDocument document)
        {
            var replacer = new Replacer(document);
            var template = ConnectorSettings.MappedFields.DmsMetadataTemplate.ToModel();
            template.Name = replacer.Replace(template.Name);
            return template;
        }

        /// <summary>
        /// Collects sections depth-first, with the parent's sections first and then each child's,
        /// recursing into nested document sets.
        /// </summary>
        private ICollection<IFields> GetSections(IDocument document)
        {
            Log.WriteInformation($"Get sections from parent document - '{document.DefinitionName}'.");
            var allSections = new List<IFields> { document.Sections };
            if (!document.IsDocumentSet()) return allSections;
            allSections.AddRange(document.GetChildDocuments().SelectMany(GetSections));
            return allSections;
        }

        /// <summary>
        /// Chooses between multi-page and per-page saving once, from the top-level options, so
        /// every child of a set is exported the same way.
        /// </summary>
        private ICollection<FileContent> GetDocumentContent(IDocument document, IExportImageSavingOptions options)
        {
            if (!ConnectorSettings.SaveDocumentImages) return new List<FileContent>();
            var comOptions = getComOptions(document, options);
            var canBeSaveAsMultiPageFile = canBeSaveAsMultipageFile(comOptions);
            return GetDocumentContent(document, comOptions, canBeSaveAsMultiPageFile);
        }

        /// <summary>
        /// A plain document yields its own files. A set yields the concatenated files of its
        /// children, merged into one PDF when every child file is a PDF.
        /// </summary>
        private ICollection<FileContent> GetDocumentContent(IDocument document,
            IExportImageSavingOptions options, bool canBeSaveAsMultiPageFile)
        {
            Log.WriteInformation($"Get content from '{document.DefinitionName}'.");
            if (!document.IsDocumentSet()) return GetFileContent(document, options, canBeSaveAsMultiPageFile);
            var childContents = document.GetChildDocuments()
                .SelectMany(doc => GetDocumentContent(doc, options, canBeSaveAsMultiPageFile)).ToList();
            // The test is a substring match on the MIME type, so only "application/pdf" entries
            // from getMimeType pass it.
            if (!childContents.All(content => content.MimeType.Contains("pdf"))) return childContents;
            Log.WriteInformation($"Build pdf content from {childContents.Count()} child documents.");
            return new List<FileContent>
            {
                new FileContent
                {
                    // The merged file takes its MIME type from the first child.
                    Data = PdfHelper.BuildPdfs(childContents.Select(content => content.Data)),
                    MimeType = childContents.First().MimeType
                }
            };
        }

        private ICollection<FileContent> GetFileContent(IDocument document,
            IExportImageSavingOptions options, bool canBeSaveAsMultiPageFile)
        {
            // Formats outside TIFF, PDF and PCX cannot hold several pages, so each page becomes
            // its own FileContent.
            if (!canBeSaveAsMultiPageFile) return GetPagesContent(document.Pages, options);
            return new List<FileContent>
            {
                new FileContent
                {
                    // The whole document is exported in one call and returned in memory.
                    Data = saveAsStreamWithOptions(document, options),
                    MimeType = getMimeType(options)
                }
            };
        }

        private ICollection<FileContent> GetPagesContent(IPages pages, IExportImageSavingOptions options)
        {
            // Each page is saved separately, which goes through a temporary file on disk.
            return pages.Cast<IPage>().Select(page => new FileContent
            {
                Data = saveAsStream(page, options),
                MimeType = getMimeType(options)
            }).ToList();
        }

        /// <summary>
        /// Saves the whole document with the given options and returns the bytes; it writes no
        /// temporary file.
        /// </summary>
        private byte[] saveAsStreamWithOptions(IDocument document, IExportImageSavingOptions options)
        {
            Log.WriteInformation($"Save '{document.DefinitionName}' document as {options.Format}");
            return document.SaveAsStream(options);
        }

        /// <summary>
        /// Finds the first key in the loop that occurs anywhere in Format, ignoring case. "TIFF"
        /// gives "image/tiff", "PdfA" gives "application/pdf", and a format with no listed key
        /// gives "application/octet-stream".
        /// </summary>
        private string getMimeType(IExportImageSavingOptions options)
        {
            var mimeMapping = new Dictionary<string, string>();
            mimeMapping.Add("tif", "image/tiff");
            mimeMapping.Add("jpeg", "image/jpeg");
            // "jpg2000" must come before "jpg", because "JPG2000" also contains "jpg" and would
            // otherwise map to "image/jpeg".
            mimeMapping.Add("jpg2000", "image/jp2");
            mimeMapping.Add("jpg", "image/jpeg");
            mimeMapping.Add("bmp", "image/bmp");
            mimeMapping.Add("png", "image/png");
            mimeMapping.Add("pdf", "application/pdf");
            mimeMapping.Add("pcx", "image/x-pcx");
            var mime = "application/octet-stream";

            foreach (var mapping in mimeMapping)
            {
                var format = mapping.Key;
                if (options.Format.IndexOf(format, StringComparison.OrdinalIgnoreCase) == -1) continue;
                mime = mapping.Value;
                break;
            }

            return mime;
        }

        private void validateOptions(IExportImageSavingOptions options)
        {
            if (options.ShouldOverwrite)
            {
                Log.WriteWarning("The '{0}' property will be ignored. Please use the '{1}' property", "ShouldOverwrite", "NameConflictResolution");
            }
        }

        /// <summary>
        /// Decides from the MIME type rather than the raw Format string, so any format spelling
        /// that getMimeType maps to TIFF, PDF or PCX counts as multi-page.
        /// </summary>
        private bool canBeSaveAsMultipageFile(IExportImageSavingOptions options)
        {
            var mimeType = getMimeType(options).ToLower();

            switch (mimeType)
            {
                case "image/tiff":
                case "application/pdf":
                case "image/x-pcx":
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the options unchanged unless their runtime type is exactly
        /// ExportImageSavingOptions, compared by full name, so a subclass also passes through as
        /// is. That type is copied into a fresh options object from FCTools, which the export calls
        /// then receive.
        /// </summary>
        private IExportImageSavingOptions getComOptions(IDocument document, IExportImageSavingOptions options)
        {
            if (typeof(ExportImageSavingOptions).FullName != options.GetType().FullName)
                return options;
            var comOptions = FCTools.NewImageSavingOptions();
            comOptions.AddProperFileExt = options.AddProperFileExt;
            comOptions.ColorType = options.ColorType;
            comOptions.Format = options.Format;
            comOptions.ImageCompressionType = options.ImageCompressionType;
            comOptions.PdfAVersion = options.PdfAVersion;
            comOptions.Quality = options.Quality;
            comOptions.RecognitionLanguages = options.RecognitionLanguages;
            comOptions.Resolution = options.Resolution;
            comOptions.SaveAttachmentsToPdf = options.SaveAttachmentsToPdf;
            comOptions.ShouldOverwrite = options.ShouldOverwrite;
            comOptions.UseMRC = options.UseMRC;
            comOptions.ShouldUseOriginalPdf = options.ShouldUseOriginalPdf;

            // FieldsToRedact must be non-null on options of the copied type, because its PlainList
            // is read without a check.
            if (!string.IsNullOrEmpty(options.FieldsToRedact.PlainList))
            {
                // For a PlainList of names joined by the separator, each non-empty name is looked
                // up on the document and added to the redaction list of the new options.
                var fieldsToRedact =
                    options.FieldsToRedact.PlainList.Split(
                        new[] { ExportFieldsToRedact.Separator },
                        StringSplitOptions.RemoveEmptyEntries);
                foreach (var fieldName in fieldsToRedact)
                {
                    var field = document.Field(fieldName);
                    comOptions.FieldsToRedact.Add(field);
                }
            }

            return comOptions;
        }

        private string getExtension(IExportImageSavingOptions options)
        {
            var extensionMapping = new Dictionary<string, string>();
            extensionMapping.Add("tif", ".tif");
            extensionMapping.Add("jpeg", ".jpeg");
            extensionMapping.Add("jpg2000", ".jp2");
            extensionMapping.Add("jpg", ".jpeg");
            extensionMapping.Add("bmp", ".bmp");
            extensionMapping.Add("pcx", ".pcx");
            extensionMapping.Add("png", ".png");
            extensionMapping.Add("pdf", ".pdf");

            foreach (var extension in extensionMapping)
            {
                // As in getMimeType, this substring test is case-insensitive, and "jpg2000" is
                // listed ahead of "jpg" so that it gets ".jp2". No match yields an empty
                // extension.
                if (options.Format.IndexOf(extension.Key, StringComparison.OrdinalIgnoreCase) != -1)
                {
                    return extension.Value;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Starts a fresh list for one field and its nested fields.
        /// </summary>
        private IList<FieldValue> getFieldsValue(IField field)
        {
            var metadata = new List<FieldValue>();
            parseField(field, metadata);
            return metadata;
        }

        /// <summary>
        /// Groups, table columns and table rows recurse into their contents, and tables recurse
        /// into their rows. Picture, barcode and signature fields produce nothing, and every other
        /// type is treated as a value field.
        /// </summary>
        private void parseField(IField field, List<FieldValue> metadata)
        {
            switch (field.Type)
            {
                case TExportFieldType.EFT_GroupField:
                case TExportFieldType.EFT_TableColumn:
                case TExportFieldType.EFT_TableRow:
                    parseGroup(field, metadata);
                    break;
                case TExportFieldType.EFT_PictureField:
                case TExportFieldType.EFT_BarcodeField:
                case TExportFieldType.EFT_SignatureField:
                    break;
                case TExportFieldType.EFT_TableField:
                    parseTable(field, metadata);
                    break;
                default:
                    extractMetadataFromField(field,metadata);
                    break;
            }
        }

        /// <summary>
        /// Turns the DBNull that marks an empty field into null, so the Convert calls below yield
        /// their defaults: 0 for numbers, false for check boxes and an empty string for text.
        /// </summary>
        private object getSafeValue(IField field)
        {
            if (field.Value.GetType() != typeof(DBNull))
            {
                return field.Value;
            }
            return null;
        }

        private void parseTable(IField element, List<FieldValue> metadata)
        {
            metadata.AddRange(getFieldsValue(element.Rows));
        }

        /// <summary>
        /// Items and Children are each optional; a group with neither adds nothing.
        /// </summary>
        private void parseGroup(IField element, List<FieldValue> metadata)
        {
            if (element.Items != null)
                metadata.AddRange(getFieldsValue(element.Items));
            if (element.Children != null)
                metadata.AddRange(getFieldsValue(element.Children));
        }

        /// <summary>
        /// Maps a value field to a typed FieldValue, named after its full name with the indexes
        /// removed. Unsupported types are logged and return null.
        /// </summary>
        private FieldValue getFieldValue(IField field)
        {
            switch (field.Type)
            {
                case TExportFieldType.EFT_MultiSelectionField:
                    // "A;B" becomes a value list of two. A single choice or an empty value keeps
                    // the one-value form, read through getSafeValue.
                    List<string> values = field.Value.ToString().Split(';').ToList();
                    if (values.Count > 1)
                    {
                        return new StringFieldValue() { Name = getSimplifiedFullName(field), Values = values };
                    }
                    return new StringFieldValue() { Name = getSimplifiedFullName(field), FirstValue = Convert.ToString(getSafeValue(field)) };
                case TExportFieldType.EFT_NumericField:
                    return new DecimalFieldValue()
                    {
                        Name = getSimplifiedFullName(field),
                        FirstValue = Convert.ToDecimal(getSafeValue(field))
                    };
                case TExportFieldType.EFT_DateTimeField:
                    // An empty date gives a DateTimeFieldValue with a null value. Any non-DateTime
                    // value throws instead of being converted.
                    DateTimeFieldValue GetDateTimeField()
                    {
                        DateTime? connectorValue = null;
                        var safeValue = getSafeValue(field);
                        if (safeValue != null)
                        {
                            if (!(safeValue is DateTime))
                            {
                                throw new InvalidOperationException(
                                    $"Unexpected object type for value type 'EFT_DateTimeField'. Expected 'DateTime', got '{safeValue.GetType().FullName}'.");
                            }

                            Log.WriteInformation(
                                $"Current timezone - {TimeZoneInfo.Local.DisplayName} ({TimeZoneInfo.Local.StandardName})");

                            var fieldValue = (DateTime) safeValue;
                            var now = DateTime.Now;
                            var timeCor = TimeSpan.Zero;

                            bool GetDstAtTime(DateTime time)
                            {
                                return TimeZoneInfo.Local.IsDaylightSavingTime(time);
                            }

                            TimeZoneInfo.AdjustmentRule GetYearlyDstRule(DateTime time)
                            {
                                var year = time.Year;
                                return TimeZoneInfo.Local.GetAdjustmentRules().FirstOrDefault(dp =>
                                    year >= dp.DateStart.Year && year <= dp.DateEnd.Year);
                            }

                            // Converts with the offset in force now rather than the offset on the
                            // value's date. In a zone at UTC+1 with a one-hour daylight delta, a
                            // winter value of 10:00 read during summer becomes 09:00 UTC and then
                            // 08:00, the same as applying the current UTC+2.
                            var isValueDst = GetDstAtTime(fieldValue);
                            var isNowDst = GetDstAtTime(now);
                            if (isValueDst != isNowDst)
                            {
                                if (isNowDst)
                                {
                                    // Uses the first adjustment rule whose year range covers the
                                    // relevant year. Without such a rule, only a warning is logged
                                    // and no correction is applied.
                                    var rule = GetYearlyDstRule(now);
                                    if (rule != null)
                                    {
                                        timeCor = -rule.DaylightDelta;
                                    }
                                    else
                                    {
                                        Log.WriteWarning(
                                            $"Daylight saving time adjustment in current timezone ({TimeZoneInfo.Local.DisplayName}) for current date-time '{now}' not found.");
                                    }
                                }
                                else
                                {
                                    var rule = GetYearlyDstRule(fieldValue);
                                    if (rule != null)
                                    {
                                        timeCor = rule.DaylightDelta;
                                    }
                                    else
                                    {
                                        Log.WriteWarning(
                                            $"Daylight saving time adjustment in current timezone ({TimeZoneInfo.Local.DisplayName}) for field date-time '{fieldValue}' not found.");
                                    }
                                }
                            }

                            // ToUniversalTime uses the local zone unless the value's Kind is
                            // already Utc.
                            var corValue = fieldValue.ToUniversalTime() + timeCor;
                            Log.WriteInformation(
                                $"Date was normalized: '{corValue}'. Original text value = {field.Text ?? "null"}");

                            connectorValue = corValue;
                        }

                        return new DateTimeFieldValue()
                        {
                            Name = getSimplifiedFullName(field),
                            FirstValue = connectorValue
                        };
                    }

                    return GetDateTimeField();
                case TExportFieldType.EFT_CurrencyField:
                    return new DecimalFieldValue()
                    {
                        Name = getSimplifiedFullName(field),
                        FirstValue = Convert.ToDecimal(getSafeValue(field))
                    };
                case TExportFieldType.EFT_StringField:
                    return new StringFieldValue()
                    {
                        Name = getSimplifiedFullName(field),
                        FirstValue = Convert.ToString(getSafeValue(field))
                    };
                // Phone numbers are taken from the recognized text rather than the value, with
                // null becoming an empty string.
                case TExportFieldType.EFT_PhoneField:
                    return new StringFieldValue()
                    {
                        Name = getSimplifiedFullName(field),
                        FirstValue = field.Text ?? ""
                    };
                case TExportFieldType.EFT_CheckBoxField:
                    return new BooleanFieldValue()
                    {
                        Name = getSimplifiedFullName(field),
                        FirstValue = Convert.ToBoolean(getSafeValue(field))
                    };
                default:
                    Log.WriteWarning($"Field type '{field.Type}' is not supported.");
                    return null;
            }
        }

        /// <summary>
        /// Fields that are not exportable, or whose type getFieldValue rejects, add nothing.
        /// </summary>
        private void extractMetadataFromField(IField afcField, List<FieldValue> metadata)
        {
            if (afcField.IsExportable)
            {
                var metadataValue = getFieldValue(afcField);
                if (metadataValue != null)
                {
                    metadata.Add(metadataValue);
                }
            }
        }
        /// <summary>
        /// Removes every bracketed index, so "Table[0].Price[2]" becomes "Table.Price". Repeated
        /// rows or instances therefore share one name and are merged by addFieldValueToCollection.
        /// </summary>
        private string getSimplifiedFullName(IField field)
        {
            return Regex.Replace(field.FullName, @"\[\d+\]", "");
        }

        /// <summary>
        /// Extracts metadata from document fields
        /// </summary>
        /// <returns>An array of metadata that contains data about fields.</returns>

        private IList<FieldValue> getFieldsValue(IFields fields)
        {
            // Each field's entries, including those of nested groups and tables, are merged into
            // this list by name.
            var metadata = new List<FieldValue>();
            foreach (IField afcField in fields)
            {
                Log.WriteInformation($"Name of field - "+ afcField.Name 
                                    +$", Value - {afcField.Value}"
                                    +$", Type - {afcField.Type}"
                                    +$", IsExportable - {afcField.IsExportable}"
                                    +$", IsVisible - {afcField.IsVisible}");

                // Merging by name means all rows of one table column end up in a single
                // FieldValue.
                addFieldValuesToCollection(metadata, getFieldsValue(afcField));
            }
            return metadata;
        }

        /// <summary>
        /// Output order follows the field pairs, not the document, and any value without a pair is
        /// dropped.
        /// </summary>
        private List<FieldValue> getMappedFields(IList<FieldValue> afcFields)
        {
            var mappedMetadata = new List<FieldValue>();
            Log.WriteInformation($"Number of AfcField: {afcFields.Count}");

            foreach (var afcField in afcFields)
                Log.WriteInformation($"AfcField: {afcField}.");

            foreach (IFieldPair mappedField in ConnectorSettings.MappedFields.FieldPairs)
            {
                // A pair is skipped when either name is blank.
                if(string.IsNullOrWhiteSpace(mappedField.AfcField) || string.IsNullOrWhiteSpace(mappedField.DmsField)) continue;

                var found = false;
                foreach (FieldValue metadataValue in afcFields)
                {
                    // Several values can carry the same source name, and each match is added as its
                    // own copy under the DMS name. A source field with no match only produces a
                    // warning.
                    if (metadataValue.Name != mappedField.AfcField) continue;
                    // Cloning leaves the original named after the source field, so one source
                    // field can be mapped by several pairs to different DMS names.
                    var metadataClone = metadataValue.Clone();
                    metadataClone.Name = mappedField.DmsField;
                    mappedMetadata.Add(metadataClone);
                    found = true;
                }

                if (!found)
                {
                    Log.WriteWarning("The document does not contain the mapped field: " + mappedField.AfcField + ".");
                }
            }

            return mappedMetadata;
        }
        /// <summary>
        /// Adds a value under a new name or appends it to the existing entry with that name. Two
        /// entries with the same name but different FieldValue types throw InvalidCastException,
        /// for example a check box and a string field that simplify to the same name.
        /// </summary>
        private void addFieldValueToCollection(List<FieldValue> sourceCollection, FieldValue fieldValue)
        {
            var existingFieldValue = sourceCollection.Find(x => x.Name == fieldValue.Name);
            if (existingFieldValue == null)
            {
                sourceCollection.Add(fieldValue);
                return;
            }

            var existingType = existingFieldValue.GetType();
            if (fieldValue.GetType() != existingType)
            {
                throw new System.InvalidCastException(
                    $"Type mismatch. Metadata value as {existingType} cannot be converted to field value as {fieldValue.GetType()}. Field name '{fieldValue.Name}'");
            }
            existingFieldValue.Add(fieldValue);
        }
        /// <summary>
        /// Merges each value in turn; ToList lets any ICollection be walked with ForEach.
        /// </summary>
        private void addFieldValuesToCollection(List<FieldValue> sourceCollection, ICollection<FieldValue> fieldValues)
        {
            fieldValues.ToList().ForEach(fieldValue => addFieldValueToCollection(sourceCollection, fieldValue));
        }
        /// <summary>
        /// Exports one page to a randomly named file in the temp folder, reads it back and deletes
        /// it.
        /// </summary>
        private byte[] saveAsStream(IPage page, IExportImageSavingOptions options)
        {
            byte[] content = new byte[0];
            string tempFile = Path.GetTempPath() + Path.GetRandomFileName();
            // The extension comes from getExtension, so the file on disk carries the extension for
            // the chosen format.
            tempFile = Path.ChangeExtension(tempFile, getExtension(options));
            var addProperFileExt = options.AddProperFileExt;

            try
            {
                // The temp path already has the extension, so it is switched off while the page
                // is saved and given back afterwards.
                options.AddProperFileExt = false;
                Log.WriteInformation($"Save {page.SectionName} page as {options.Format} with {tempFile} file name.");
                page.SaveAs(tempFile, options);
                content = File.ReadAllBytes(tempFile);
            }
            finally
            {
                // Restoring the flag matters because the same options object is reused for the
                // next page. File.Delete does not throw if the file was never created.
                options.AddProperFileExt = addProperFileExt;
                File.Delete(tempFile);
            }

            return content;
        }
    }
}
