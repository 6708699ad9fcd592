/*
 * Adds a file to a SharePoint file collection with a property table and add options by calling
 * internal SharePoint methods through reflection. The static constructor binds a delegate to an
 * internal SPUtility helper once. Add uses that delegate to convert the hashtable, builds
 * PutFileOpt flags and user, time and comment arguments from a
 * BRIRERELFileCollectionAddParameters, and invokes AddStreamOrBytesInternal. It then copies the
 * ETag and virus-check results back onto the same parameter object, whose Out setters are
 * internal.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Library;
using Microsoft.SharePoint.Utilities;

namespace AldaTec.Platform.Extensions
{
    public static class SPFileCollectionExtensions
    {
        private delegate void Utility_UpdateArrayFromHashtable_2019(ref object array, Hashtable properties);

        private static readonly Utility_UpdateArrayFromHashtable_2019 Utility_UpdateArrayFromHashtable;

        [SuppressMessage("SPCAF.Rules.SupportabilityGroup", "SPC030202:DoNotUseReflectionToAccessSharePointAPI", Justification = "Necessary call to internal method in order to support adding files with properties while specifying add parameters through an instance of the SPFileCollectionAddParameters class. SharePoint 2019 features a public call for this and CopyMove 2019 will then use that call instead.")]
        static SPFileCollectionExtensions()
        {
            // If the method is not found, srcMethod is null and CreateDelegate throws. Inside a
            // static constructor, this surfaces as a TypeInitializationException on first use of
            // the class.
            var srcMethod = typeof(SPUtility).GetMethod("UpdateArrayFromHashtable", BindingFlags.NonPublic | BindingFlags.Static);
            Utility_UpdateArrayFromHashtable = (Utility_UpdateArrayFromHashtable_2019) Delegate.CreateDelegate(typeof(Utility_UpdateArrayFromHashtable_2019), srcMethod);
        }

        [SuppressMessage("SPCAF.Rules.SupportabilityGroup", "SPC030202:DoNotUseReflectionToAccessSharePointAPI", Justification = "Necessary call to internal method in order to support adding files with properties while specifying add parameters through an instance of the SPFileCollectionAddParameters class. SharePoint 2019 features a public call for this and CopyMove 2019 will then use that call instead.")]
        public static SPFile Add(this SPFileCollection files, string url, System.IO.Stream content, Hashtable properties, BRIRERELFileCollectionAddParameters parameters)
        {
            object propertiesCopy = null;
            // propertiesCopy starts as null and is filled through the ref parameter from the
            // caller's hashtable before being passed on as the properties argument.
            Utility_UpdateArrayFromHashtable(ref propertiesCopy, properties);

            var method = typeof(SPFileCollection).GetMethod("AddStreamOrBytesInternal", BindingFlags.NonPublic | BindingFlags.Instance);

            var putFileOptions = PutFileOpt.PFO_None;
            if (parameters.Overwrite)
            {
                putFileOptions |= PutFileOpt.PFO_Overwrite;
            }
            // Setting either user is enough to set this flag. For example, CreatedBy alone gives
            // createdBy set to the user's login, modifiedBy null and modifiedById 0.
            if (parameters.CreatedBy != null || parameters.ModifiedBy != null)
            {
                putFileOptions |= PutFileOpt.PFO_PreserveContentModify;
            }
            // ModifiedTime defaults to DateTime.MinValue, so this flag is set only when the caller
            // assigned a time.
            if (parameters.ModifiedTime != DateTime.MinValue)
            {
                putFileOptions |= PutFileOpt.PFO_UseTimeLastModifyParam;
            }
            if (parameters.CheckRequiredFields)
            {
                putFileOptions |= PutFileOpt.PFO_CheckRequiredFields;
            }
            if (parameters.AutoCheckoutOnInvalidData)
            {
                putFileOptions |= PutFileOpt.PFO_AutoCheckoutOnInvalidData;
            }

            string createdBy = parameters.CreatedBy != null ? parameters.CreatedBy.LoginName: (string)null;
            string modifiedBy = parameters.ModifiedBy != null ? parameters.ModifiedBy.LoginName : (string)null;
            int createdById = parameters.CreatedBy != null ? parameters.CreatedBy.ID : 0;
            int modifiedById = parameters.ModifiedBy != null ? parameters.ModifiedBy.ID : 0;

            // The order and count of these values must match the internal method's parameter list
            // exactly, because Invoke binds them by position.
            object[] parameterValues = new object[] {
                url, content, -1L, null, putFileOptions,
                createdBy, modifiedBy,
                createdById, modifiedById,
                parameters.CreatedTime, parameters.ModifiedTime,
                propertiesCopy, parameters.CheckInComment,
                null /*spCheckedOutByColumnValues*/,
                null /*spVersionColumnValues*/,
                null /*spSetTransformInfo*/,
                SPFile.SPLockType.None, null, TimeSpan.Zero, false,
                null, null, null, null
            };

            SPFile spFile = (SPFile)method.Invoke(files, parameterValues);

            // MethodInfo.Invoke writes ref and out results back into the argument array, which is
            // why these slots are read after the call and not from the values placed there.
            parameters.OutETag = (string)parameterValues[22];
            parameters.OutVirusCheckStatus = (SPVirusCheckStatus)parameterValues[20];
            parameters.OutVirusCheckMessage = (string)parameterValues[21];

            // When ThrowOnVirusFound is set, any status other than clean or skipped for size
            // throws, even though the file has already been added.
            if (parameters.ThrowOnVirusFound &&
                parameters.OutVirusCheckStatus != SPVirusCheckStatus.NoVirus &&
                parameters.OutVirusCheckStatus != SPVirusCheckStatus.Skipped_UploadSizeExceeded)
            {
                throw new SPException(parameters.OutVirusCheckMessage);
            }

            return spFile;
        }
    }

    public class BRIRERELFileParameters
    {
        public SPUser ModifiedBy { get; set; }
        /// <summary>
        /// MinValue acts as "not set", and Add tests this value to decide on
        /// PFO_UseTimeLastModifyParam.
        /// </summary>
        public DateTime ModifiedTime { get; set; } = DateTime.MinValue;
        public string CheckInComment { get; set; }
        public bool CheckRequiredFields { get; set; }
        public SPVirusCheckStatus OutVirusCheckStatus { get; internal set; }
        public string OutVirusCheckMessage { get; internal set; }
        public string OutETag { get; internal set; }

        protected BRIRERELFileParameters() { }
    }

    public class BRIRERELFileCollectionAddParameters : BRIRERELFileParameters
    {
        public SPUser CreatedBy { get; set; }
        public DateTime CreatedTime { get; set; } = DateTime.MinValue;
        public bool Overwrite { get; set; }
        public bool AutoCheckoutOnInvalidData { get; set; }
        /// <summary>
        /// Defaults to true, so unless the caller opts out, Add throws after an infected or
        /// unscanned upload.
        /// </summary>
        public bool ThrowOnVirusFound { get; set; } = true;

        public BRIRERELFileCollectionAddParameters() { }
    }
}
