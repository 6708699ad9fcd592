namespace AldaTec.Platform.Extensions
{
    using System;
    using System.Collections.Specialized;
    using System.Globalization;
    using System.Security;
    using System.Text;

    using Microsoft.SharePoint;

    /// <summary>
    /// Defines custom extensions methods to the <see cref="SPFieldCollection" /> class.
    /// </summary>
    public static class SPFieldCollectionExtensions
    {
        /// <summary>
        /// Adds a new <see cref="SPFieldBoolean"/> field to the list or site.
        /// </summary>
        /// <remarks>
        /// The created field is of type <see cref="SPFieldType.Boolean"/>.
        /// </remarks>
        /// <param name="fields">The field collection to use.</param>
        /// <param name="internalName">The internal name of the field.</param>
        /// <param name="displayName">The display name of the field.</param>
        /// <param name="description">The description of the field.</param>
        /// <param name="required">Indicating whether the field is required.</param>
        /// <param name="group">The group that the field should be added to.</param>
        /// <param name="options">The options that should be used when executing the operation.</param>
        /// <returns>The internal name of the created field.</returns>
        public static string AddBooleanField(this SPFieldCollection fields, string internalName, string displayName, string description, bool required = false, string group = null, SPAddFieldOptions options = SPAddFieldOptions.AddFieldInternalNameHint)
        {
            // Only the first "\">" in the template is the opening tag's end, so ApplyGroup puts
            // Group there. Booleans are written in upper case, e.g. true becomes "TRUE".
            string fieldTemplate = string.Format(ApplyGroup("<Field Type=\"Boolean\" Name=\"{0}\" DisplayName=\"{1}\" Description=\"{2}\" Required=\"{3}\" StaticName=\"{0}\"></Field>", group), internalName, SecurityElement.Escape(displayName), SecurityElement.Escape(description), required.ToString(CultureInfo.InvariantCulture).ToUpper());
            // Passing the options on means AddFieldToDefaultView also decides whether the field is
            // added to the default view.
            return AddFieldAsXml(fields, fieldTemplate, options);
        }

        /// <summary>
        /// Adds a new <see cref="SPFieldText"/> field to the list or site.
        /// </summary>
        /// <remarks>
        /// The created field is of type <see cref="SPFieldType.Text"/>.
        /// </remarks>
        /// <param name="fields">The field collection to use.</param>
        /// <param name="internalName">The internal name of the field.</param>
        /// <param name="displayName">The display name of the field.</param>
        /// <param name="description">The description of the field.</param>
        /// <param name="maxLength">The max length of the field.</param>
        /// <param name="required">Indicating whether the field is required.</param>
        /// <param name="group">The group that the field should be added to.</param>
        /// <param name="options">The options that should be used when executing the operation.</param>
        /// <returns>The internal name of the created field.</returns>
        public static string AddTextField(this SPFieldCollection fields, string internalName, string displayName, string description, int maxLength = 255, bool required = false, string group = null, SPAddFieldOptions options = SPAddFieldOptions.AddFieldInternalNameHint)
        {
            // The display name and description are XML-escaped before they go into the field
            // definition.
            string fieldTemplate = string.Format(ApplyGroup("<Field Type=\"{0}\" Name=\"{1}\" DisplayName=\"{2}\" Description=\"{3}\" Required=\"{4}\" StaticName=\"{1}\" MaxLength=\"{5}\"></Field>", group), SPFieldType.Text, internalName, SecurityElement.Escape(displayName), SecurityElement.Escape(description), required.ToString(CultureInfo.InvariantCulture).ToUpper(), maxLength);
            return AddFieldAsXml(fields, fieldTemplate, options);
        }

        /// <summary>
        /// Adds a new <see cref="SPFieldMultiLineText"/> field to the list or site.
        /// </summary>
        /// <remarks>
        /// The created field is of type <see cref="SPFieldType.Note"/>.
        /// </remarks>
        /// <param name="fields">The field collection to use.</param>
        /// <param name="internalName">The internal name of the field.</param>
        /// <param name="displayName">The display name of the field.</param>
        /// <param name="description">The description of the field.</param>
        /// <param name="numLines">The number of lines porvided.</param>
        /// <param name="richText">Indicating whether the field should suppor rich text.</param>
        /// <param name="richTextMode">The mode that the text should be used in.</param>
        /// <param name="required">Indicating whether the field is required.</param>
        /// <param name="group">The group that the field should be added to.</param>
        /// <param name="options">The options that should be used when executing the operation.</param>
        /// <returns>The internal name of the created field.</returns>
        public static string AddNoteField(this SPFieldCollection fields, string internalName, string displayName, string description, int numLines = 6, bool richText = true, SPRichTextMode richTextMode = SPRichTextMode.FullHtml, bool required = false, string group = null, SPAddFieldOptions options = SPAddFieldOptions.AddFieldInternalNameHint)
        {
            // RichTextMode is written with the enum's name, e.g. FullHtml, not its numeric value.
            string fieldTemplate = string.Format(ApplyGroup("<Field Type=\"{0}\" Name=\"{1}\" DisplayName=\"{2}\" Description=\"{3}\" Required=\"{4}\" StaticName=\"{1}\" NumLines=\"{5}\" RichText=\"{6}\" RichTextMode=\"{7}\"></Field>", group), SPFieldType.Note, internalName, SecurityElement.Escape(displayName), SecurityElement.Escape(description), required.ToString(CultureInfo.InvariantCulture).ToUpper(), numLines, richText.ToString(CultureInfo.InvariantCulture).ToUpper(), richTextMode);
            return AddFieldAsXml(fields, fieldTemplate, options);
        }

        /// <summary>
        /// Adds a new <see cref="SPFieldDateTime"/> field to the list or site.
        /// </summary>
        /// <remarks>
        /// The created field is of type <see cref="SPFieldType.DateTime"/>.
        /// </remarks>
        /// <param name="fields">The field collection to use.</param>
        /// <param name="internalName">The internal name of the field.</param>
        /// <param name="displayName">The display name of the field.</param>
        /// <param name="description">The description of the field.</param>
        /// <param name="format">The format that the date should be stored in.</param>
        /// <param name="required">Indicating whether the field is required.</param>
        /// <param name="group">The group that the field should be added to.</param>
        /// <param name="options">The options that should be used when executing the operation.</param>
        /// <returns>The internal name of the created field.</returns>
        public static string AddDateTimeField(this SPFieldCollection fields, string internalName, string displayName, string description, SPDateTimeFieldFormatType format = SPDateTimeFieldFormatType.DateTime, bool required = false, string group = null, SPAddFieldOptions options = SPAddFieldOptions.AddFieldInternalNameHint)
        {
            string fieldTemplate = string.Format(ApplyGroup("<Field Type=\"{0}\" Name=\"{1}\" DisplayName=\"{2}\" Description=\"{3}\" Required=\"{4}\" StaticName=\"{1}\" Format=\"{5}\"></Field>", group), SPFieldType.DateTime, internalName, SecurityElement.Escape(displayName), SecurityElement.Escape(description), required.ToString(CultureInfo.InvariantCulture).ToUpper(), format);
            return AddFieldAsXml(fields, fieldTemplate, options);
        }

        /// <summary>
        /// Adds a new <see cref="SPFieldNumber"/> field to the list or site.
        /// </summary>
        /// <remarks>
        /// The created field is of type <see cref="SPFieldType.Number"/>.
        /// </remarks>
        /// <param name="fields">The field collection to use.</param>
        /// <param name="internalName">The internal name of the field.</param>
        /// <param name="displayName">The display name of the field.</param>
        /// <param name="description">The description of the field.</param>
        /// <param name="decimals">The number of decimals that should be supportet.</param>
        /// <param name="min">The minimum value of the field.</param>
        /// <param name="max">The maximum value of the field.</param>
        /// <param name="required">Indicating whether the field is required.</param>
        /// <param name="group">The group that the field should be added to.</param>
        /// <param name="options">The options that should be used when executing the operation.</param>
        /// <returns>The internal name of the created field.</returns>
        public static string AddNumberField(this SPFieldCollection fields, string internalName, string displayName, string description, int decimals = 0, double min = 0, double max = 0, bool required = false, string group = null, SPAddFieldOptions options = SPAddFieldOptions.AddFieldInternalNameHint)
        {
            // This template has only placeholders {0} to {3}. Min and Max are spliced in below
            // only when they are non-zero, so a bound of 0 is never written.
            string fieldTemplate = ApplyGroup("<Field Type=\"Number\" Name=\"{0}\" DisplayName=\"{1}\" Description=\"{2}\" Required=\"{3}\" StaticName=\"{0}\"></Field>", group);

            // This tests for non-zero without comparing doubles for equality. NaN fails both tests
            // and is left out.
            if (min < 0 || min > 0)
            {
                // Each insert goes before the first "\">", so Min ends up ahead of Max and Group.
                // The format then gets min as {4} and max as {5}.
                fieldTemplate = AddAttributePlaceholder(fieldTemplate, "Min", 4);
            }

            if (max < 0 || max > 0)
            {
                fieldTemplate = AddAttributePlaceholder(fieldTemplate, "Max", 5);
            }

            if (decimals != 0)
            {
                fieldTemplate = AddAttributePlaceholder(fieldTemplate, "Decimals", 6);
            }

            // Doubles are formatted with the invariant culture, so a decimal point is always
            // written, e.g. "1.5".
            string fieldXml = string.Format(CultureInfo.InvariantCulture, fieldTemplate, internalName, SecurityElement.Escape(displayName), SecurityElement.Escape(description), required.ToString(CultureInfo.InvariantCulture).ToUpper(), min, max, decimals);

            return AddFieldAsXml(fields, fieldXml, options);
        }

        /// <summary>
        /// Adds a new <see cref="SPFieldCurrency"/> field to the list or site.
        /// </summary>
        /// <remarks>
        /// The created field is of type <see cref="SPFieldType.Currency"/>.
        /// </remarks>
        /// <param name="fields">The field collection to use.</param>
        /// <param name="internalName">The internal name of the field.</param>
        /// <param name="displayName">The display name of the field.</param>
        /// <param name="description">The description of the field.</param>
        /// <param name="lcid">The lcid to make use of.</param>
        /// <param name="min">The minimum value of the field.</param>
        /// <param name="max">The maximum value of the field.</param>
        /// <param name="required">Indicating whether the field is required.</param>
        /// <param name="group">The group that the field should be added to.</param>
        /// <param name="options">The options that should be used when executing the operation.</param>
        /// <returns>The internal name of the created field.</returns>
        public static string AddCurrencyField(this SPFieldCollection fields, string internalName, string displayName, string description, int lcid, double min = 0, double max = 0, bool required = false, string group = null, SPAddFieldOptions options = SPAddFieldOptions.AddFieldInternalNameHint)
        {
            // LCID already takes {4}, so Min and Max move up to {5} and {6}, unlike in
            // AddNumberField.
            string fieldTemplate = ApplyGroup("<Field Type=\"Currency\" Name=\"{0}\" DisplayName=\"{1}\" Description=\"{2}\" Required=\"{3}\" StaticName=\"{0}\" LCID=\"{4}\"></Field>", group);

            if (min < 0 || min > 0)
            {
                fieldTemplate = AddAttributePlaceholder(fieldTemplate, "Min", 5);
            }

            if (max < 0 || max > 0)
            {
                fieldTemplate = AddAttributePlaceholder(fieldTemplate, "Max", 6);
            }

            // The argument order here must match the placeholder indexes: lcid {4}, min {5}, max
            // {6}.
            string fieldXml = string.Format(CultureInfo.InvariantCulture, fieldTemplate, internalName, SecurityElement.Escape(displayName), SecurityElement.Escape(description), required.ToString(CultureInfo.InvariantCulture).ToUpper(), lcid, min, max);

            return AddFieldAsXml(fields, fieldXml, options);
        }

        /// <summary>
        /// Adds a new <see cref="SPFieldChoice"/> field to the list or site.
        /// </summary>
        /// <remarks>
        /// The created field is of type <see cref="SPFieldType.Choice"/>.
        /// </remarks>
        /// <param name="fields">The field collection to use.</param>
        /// <param name="internalName">The internal name of the field.</param>
        /// <param name="displayName">The display name of the field.</param>
        /// <param name="description">The description of the field.</param>
        /// <param name="required">Indicating whether the field is required.</param>
        /// <param name="group">The group that the field should be added to.</param>
        /// <param name="options">The options that should be used when executing the operation.</param>
        /// <param name="choices">The choices of the field.</param>
        /// <returns>The internal name of the created field.</returns>
        public static string AddChoiceField(this SPFieldCollection fields, string internalName, string displayName, string description, StringCollection choices = null, bool required = false, string group = null, SPAddFieldOptions options = SPAddFieldOptions.AddFieldInternalNameHint)
        {
            // {5} is the CHOICES block; when choices is null it is empty and the field gets no
            // choices.
            string fieldTemplate = string.Format(ApplyGroup("<Field Type=\"{0}\" Name=\"{1}\" DisplayName=\"{2}\" Description=\"{3}\" Required=\"{4}\" StaticName=\"{1}\">{5}</Field>", group), SPFieldType.Choice, internalName, SecurityElement.Escape(displayName), SecurityElement.Escape(description), required.ToString(CultureInfo.InvariantCulture).ToUpper(), BuildChoices(choices));

            return AddFieldAsXml(fields, fieldTemplate, options);
        }

        /// <summary>
        /// Adds a new <see cref="SPFieldMultiChoice"/> field to the list or site.
        /// </summary>
        /// <remarks>
        /// The created field is of type <see cref="SPFieldType.MultiChoice"/>.
        /// </remarks>
        /// <param name="fields">The field collection to use.</param>
        /// <param name="internalName">The internal name of the field.</param>
        /// <param name="displayName">The display name of the field.</param>
        /// <param name="description">The description of the field.</param>
        /// <param name="required">Indicating whether the field is required.</param>
        /// <param name="group">The group that the field should be added to.</param>
        /// <param name="options">The options that should be used when executing the operation.</param>
        /// <param name="choices">The choices of the field.</param>
        /// <returns>The internal name of the created field.</returns>
        public static string AddMultiChoiceField(this SPFieldCollection fields, string internalName, string displayName, string description, StringCollection choices = null, bool required = false, string group = null, SPAddFieldOptions options = SPAddFieldOptions.AddFieldInternalNameHint)
        {
            string fieldTemplate = string.Format(ApplyGroup("<Field Type=\"{0}\" Name=\"{1}\" DisplayName=\"{2}\" Description=\"{3}\" Required=\"{4}\" StaticName=\"{1}\">{5}</Field>", group), SPFieldType.MultiChoice, internalName, SecurityElement.Escape(displayName), SecurityElement.Escape(description), required.ToString(CultureInfo.InvariantCulture).ToUpper(), BuildChoices(choices));

            return AddFieldAsXml(fields, fieldTemplate, options);
        }

        /// <summary>
        /// Adds a new <see cref="SPFieldLookup"/> field to the list or site.
        /// </summary>
        /// <remarks>
        /// The created field is of type <see cref="SPFieldType.Lookup"/>.
        /// </remarks>
        /// <param name="fields">The field collection to use.</param>
        /// <param name="internalName">The internal name of the field.</param>
        /// <param name="displayName">The display name of the field.</param>
        /// <param name="description">The description of the field.</param>
        /// <param name="webId">The web Id to lookup on.</param>
        /// <param name="listId">The list id to lookup on.</param>
        /// <param name="showField">The field to show.</param>
        /// <param name="required">Indicating whether the field is required.</param>
        /// <param name="group">The group that the field should be added to.</param>
        /// <param name="options">The options that should be used when executing the operation.</param>
        /// <returns>The internal name of the created field.</returns>
        public static string AddLookupField(this SPFieldCollection fields, string internalName, string displayName, string description, Guid webId, Guid listId, string showField, bool required = false, string group = null, SPAddFieldOptions options = SPAddFieldOptions.AddFieldInternalNameHint)
        {
            // Guids are formatted with braces-less "D" format, e.g.
            // 00000000-0000-0000-0000-000000000000.
            string fieldTemplate = string.Format(ApplyGroup("<Field Type=\"{0}\" Name=\"{1}\" DisplayName=\"{2}\" Description=\"{3}\" Required=\"{4}\" StaticName=\"{1}\" WebId=\"{5}\" List=\"{6}\" ShowField=\"{7}\"></Field>", group), SPFieldType.Lookup, internalName, SecurityElement.Escape(displayName), SecurityElement.Escape(description), required.ToString(CultureInfo.InvariantCulture).ToUpper(), webId, listId, showField);

            return AddFieldAsXml(fields, fieldTemplate, options);
        }

        /// <summary>
        /// Adds a new <see cref="SPFieldLookup"/> field to the list or site.
        /// </summary>
        /// <param name="fields">The field collection to use.</param>
        /// <param name="internalName">The internal name of the field.</param>
        /// <param name="displayName">The display name of the field.</param>
        /// <param name="description">The description of the field.</param>
        /// <param name="webId">The web Id to lookup on.</param>
        /// <param name="listId">The list id to lookup on.</param>
        /// <param name="showField">The field to show.</param>
        /// <param name="required">Indicating whether the field is required.</param>
        /// <param name="group">The group that the field should be added to.</param>
        /// <param name="options">The options that should be used when executing the operation.</param>
        /// <returns>The internal name of the created field.</returns>
        public static string AddMultiLookupField(this SPFieldCollection fields, string internalName, string displayName, string description, Guid webId, Guid listId, string showField, bool required = false, string group = null, SPAddFieldOptions options = SPAddFieldOptions.AddFieldInternalNameHint)
        {
            // The type is written as a literal, because LookupMulti is not an SPFieldType member,
            // and Mult="TRUE" marks it multi-valued.
            string fieldTemplate = string.Format(ApplyGroup("<Field Type=\"LookupMulti\" Mult=\"TRUE\" Name=\"{0}\" DisplayName=\"{1}\" Description=\"{2}\" Required=\"{3}\" StaticName=\"{0}\" WebId=\"{4}\" List=\"{5}\" ShowField=\"{6}\"></Field>", group), internalName, SecurityElement.Escape(displayName), SecurityElement.Escape(description), required.ToString(CultureInfo.InvariantCulture).ToUpper(), webId, listId, showField);

            return AddFieldAsXml(fields, fieldTemplate, options);
        }

        /// <summary>
        /// Adds a new <see cref="SPFieldUser"/> field to the list or site.
        /// </summary>
        /// <remarks>
        /// The created field is of type <see cref="SPFieldType.User"/>.
        /// </remarks>
        /// <param name="fields">The field collection to use.</param>
        /// <param name="internalName">The internal name of the field.</param>
        /// <param name="displayName">The display name of the field.</param>
        /// <param name="description">The description of the field.</param>
        /// <param name="showField">The field to show.</param>
        /// <param name="userSelectionMode">The user selection mode option.</param>
        /// <param name="required">Indicating whether the field is required.</param>
        /// <param name="group">The group that the field should be added to.</param>
        /// <param name="options">The options that should be used when executing the operation.</param>
        /// <returns>The internal name of the created field.</returns>
        public static string AddUserField(this SPFieldCollection fields, string internalName, string displayName, string description, string showField, SPFieldUserSelectionMode userSelectionMode, bool required = false, string group = null, SPAddFieldOptions options = SPAddFieldOptions.AddFieldInternalNameHint)
        {
            // List="UserInfo" points the lookup at the site's user information list.
            // UserSelectionMode is written by enum name.
            string fieldTemplate = string.Format(ApplyGroup("<Field Type=\"User\" List=\"UserInfo\" Name=\"{0}\" DisplayName=\"{1}\" Description=\"{2}\" Required=\"{3}\" StaticName=\"{0}\" ShowField=\"{4}\" UserSelectionMode=\"{5}\"></Field>", group), internalName, SecurityElement.Escape(displayName), SecurityElement.Escape(description), required.ToString(CultureInfo.InvariantCulture).ToUpper(), showField, userSelectionMode);

            return AddFieldAsXml(fields, fieldTemplate, options);
        }

        /// <summary>
        /// Adds a new <see cref="SPFieldUser"/> field to the list or site.
        /// </summary>
        /// <remarks>
        /// The created field is of type <see cref="SPFieldType.User"/>.
        /// </remarks>
        /// <param name="fields">The field collection to use.</param>
        /// <param name="internalName">The internal name of the field.</param>
        /// <param name="displayName">The display name of the field.</param>
        /// <param name="description">The description of the field.</param>
        /// <param name="showField">The field to show.</param>
        /// <param name="userSelectionMode">The user selection mode option.</param>
        /// <param name="required">Indicating whether the field is required.</param>
        /// <param name="group">The group that the field should be added to.</param>
        /// <param name="options">The options that should be used when executing the operation.</param>
        /// <returns>The internal name of the created field.</returns>
        public static string AddMultiUserField(this SPFieldCollection fields, string internalName, string displayName, string description, string showField, SPFieldUserSelectionMode userSelectionMode, bool required = false, string group = null, SPAddFieldOptions options = SPAddFieldOptions.AddFieldInternalNameHint)
        {
            string fieldTemplate = string.Format(ApplyGroup("<Field Type=\"UserMulti\" Mult=\"TRUE\" List=\"UserInfo\" Name=\"{0}\" DisplayName=\"{1}\" Description=\"{2}\" Required=\"{3}\" StaticName=\"{0}\" ShowField=\"{4}\" UserSelectionMode=\"{5}\"></Field>", group), internalName, SecurityElement.Escape(displayName), SecurityElement.Escape(description), required.ToString(CultureInfo.InvariantCulture).ToUpper(), showField, userSelectionMode);

            return AddFieldAsXml(fields, fieldTemplate, options);
        }

        /// <summary>
        /// Adds a BusinessData field bound to the given system instance, entity and BDC field.
        /// Unlike the other helpers it writes no StaticName.
        /// </summary>
        public static string AddBusinessDataField(this SPFieldCollection fields, string internalName, string displayName, string description, string systemInstance, string entityNamespace, string entityName, string bdcField, bool required = false, string group = null, SPAddFieldOptions options = SPAddFieldOptions.AddFieldInternalNameHint)
        {
            string fieldTemplate = string.Format(ApplyGroup("<Field Type=\"BusinessData\" Name=\"{0}\" DisplayName=\"{1}\" Description=\"{2}\" Required=\"{3}\" SystemInstance=\"{4}\" EntityNamespace=\"{5}\" EntityName=\"{6}\" BdcField=\"{7}\"></Field>", group), internalName, SecurityElement.Escape(displayName), SecurityElement.Escape(description), required.ToString(CultureInfo.InvariantCulture).ToUpper(), systemInstance, entityNamespace, entityName, bdcField);

            return AddFieldAsXml(fields, fieldTemplate, options);
        }

        /// <summary>
        /// Creates a new field using the given <paramref name="xml"/>.
        /// </summary>
        /// <remarks>
        /// The field is added to the default view when <see cref="SPAddFieldOptions.AddFieldToDefaultView"/> is set in the <paramref name="options"/>.
        /// </remarks>
        /// <param name="fields">The fiels to use when creating the new field.</param>
        /// <param name="xml">The xml to create the field from.</param>
        /// <param name="options">The <see cref="SPAddFieldOptions"/> that should be used.</param>
        /// <returns>The internal name of the newly created field.</returns>
        public static string AddFieldAsXml(this SPFieldCollection fields, string xml, SPAddFieldOptions options)
        {
            // This is a bitwise test, so other flags set in options do not change it.
            bool addToDefaultView = (options & SPAddFieldOptions.AddFieldToDefaultView) == SPAddFieldOptions.AddFieldToDefaultView;
            return fields.AddFieldAsXml(xml, addToDefaultView, options);
        }

        /// <summary>
        /// Attempts to get a <see cref="SPField"/> object from the collection.
        /// </summary>
        /// <remarks>
        /// This method will first attempt to lookup the field by name, and on error will attempt to lookup the
        /// field by static name.
        /// </remarks>
        /// <param name="fields">The fields to perform the operation on.</param>
        /// <param name="name">The name of the field.</param>
        /// <returns>The field or null if not found.</returns>
        public static SPField TryGetField(this SPFieldCollection fields, string name)
        {
            SPField result = null;

            try
            {
                // GetField throws ArgumentException when there is no match; that is caught so the
                // static-name lookup can run.
                result = fields.GetField(name);
            }
            catch (ArgumentException)
            {
                // ignore
            }

            // take fetch by static name.
            if (result == null)
            {
                // This runs when GetField either threw or returned null.
                result = fields.TryGetFieldByStaticName(name);
            }

            return result;
        }

        /// <summary>
        /// Adds an attribute holding a format placeholder to the template.
        /// </summary>
        /// <param name="template">The template.</param>
        /// <param name="attributeName">The name of the attribute.</param>
        /// <param name="index">The index of the format placeholder.</param>
        /// <returns>The template.</returns>
        private static string AddAttributePlaceholder(string template, string attributeName, int index)
        {
            // For example, attributeName "Min" and index 4 give "\" Min=\"{4}\">".
            string attribute = "\" " + attributeName + "=\"{" + index + "}\">";
            // Replace changes every "\">" occurrence, not just the first. A template with child
            // elements that themselves end in "\">" would get the attribute more than once.
            return template.Replace("\">", attribute);
        }

        /// <summary>
        /// Adds a Group attribute before the first closing of the start tag. A null or empty group
        /// leaves the template unchanged.
        /// </summary>
        private static string ApplyGroup(string template, string group)
        {
            string result = template;
            if (!string.IsNullOrEmpty(group))
            {
                // The group goes in without escaping. Braces in it would also be read as format
                // placeholders when the caller runs string.Format.
                string groupAttribute = string.Format("\" Group=\"{0}\">", group);
                result = result.Replace("\">", groupAttribute);
            }

            return result;
        }

        /// <summary>
        /// Builds the CHOICES element. An empty collection gives "&lt;CHOICES&gt;&lt;/CHOICES&gt;",
        /// and null gives an empty string.
        /// </summary>
        private static string BuildChoices(StringCollection choices)
        {
            StringBuilder builder = new StringBuilder();

            if (choices != null)
            {
                builder.Append("<CHOICES>");
                foreach (string choice in choices)
                {
                    builder.Append("<CHOICE>");
                    // Choice text is XML-escaped before it is appended.
                    builder.Append(SecurityElement.Escape(choice));
                    builder.Append("</CHOICE>");
                }

                builder.Append("</CHOICES>");
            }

            return builder.ToString();
        }
    }
}
