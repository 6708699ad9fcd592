using System;
using System.Security;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.SharePoint;

namespace AldaTec.Platform
{
    /// <summary>
    /// This class is a what-you-may-need-helper.
    /// The divide et impera principle sometimes don't works so good for cross-components and generic pieces of code, as you know.
    /// Some methods here is available because we think be can be usefull for several components.
    /// </summary>
    public static class BRIRERELHelper
    {
        /// <summary>
        /// The lookup result is cached with no lock; concurrent first calls only repeat the same
        /// harmless check.
        /// </summary>
        private static bool? _workflowServicesInstalled;
        /// <summary>
        /// Property to identify if SharePoint Workflow Foundation Services are installed
        /// </summary>
        public static bool WorkflowServicesInstalled
        {
            get
            {
                if (_workflowServicesInstalled.HasValue)
                {
                    return _workflowServicesInstalled.Value;
                }
                else
                {
                    // Detects only an assembly already loaded into this AppDomain with this exact
                    // identity. If it is installed but not yet loaded, the result is false and
                    // stays cached.
                    const string assemblyName = "Microsoft.SharePoint.WorkflowServicesBase, Version=16.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c";
                    Assembly workflowServicesAssembly =
                        AppDomain.CurrentDomain.GetAssemblies()
                            .Where(a => a.FullName == assemblyName)
                            .SingleOrDefault();

                    _workflowServicesInstalled = (workflowServicesAssembly != null);
                    return _workflowServicesInstalled.Value;
                }
            }
        }

        /// <summary>DELEGATE to method to run</summary>
        public delegate void CodeToRun();
        
        /// <summary>
        /// With an SPContext, runs code on a separate thread that has no request context and waits
        /// for it. Without one, runs code inline on the caller's thread and identity.
        /// </summary>
        public static void RunAsProcessAccount(CodeToRun code)
        {
            if (SPContext.Current != null)
            {
                Exception ex = null;

                Thread thread = new Thread(delegate()
                {
                    // Keeps access-denied errors as exceptions so they reach the caller instead of
                    // triggering SharePoint's access-denied handling, and restores the setting
                    // afterwards.
                    bool overrideFlag = SPSecurity.CatchAccessDeniedException;

                    SPSecurity.CatchAccessDeniedException = false;
                    try
                    {
                        code();
                    }
                    catch (Exception iex)
                    {
                        // Exceptions thrown on the worker thread would otherwise end the process,
                        // so the exception is captured and rethrown on the caller.
                        ex = iex;
                    }
                    finally
                    {
                        SPSecurity.CatchAccessDeniedException = overrideFlag;
                    }
                });
                thread.Start();
                thread.Join();//suspends execution util thread is completed

                if (ex != null)
                {
                    // The original exception is rethrown with its stack trace, so the caller's
                    // catch blocks match it as they do without a SharePoint context.
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex).Throw();
                }
            }
            else
            {
                code();
            }
        }

        /// <summary>
        /// Without regional settings or a time zone, the input is returned unchanged, Kind
        /// included. Otherwise Kind is set to Local even though the value is the web's zone, not
        /// the server's.
        /// </summary>
        public static DateTime UTCToLocalTime(SPWeb web, DateTime time)
        {
            SPRegionalSettings ri = web.RegionalSettings;
            if (ri != null)
            {
                SPTimeZone tz = ri.TimeZone;
                if (tz != null)
                    return new DateTime(tz.UTCToLocalTime(time).Ticks, DateTimeKind.Local);
            }
            return time;
        }

        /// <summary>
        /// Same fallback as UTCToLocalTime; on conversion the result is marked Utc.
        /// </summary>
        public static DateTime LocalTimeToUTC(SPWeb web, DateTime time)
        {
            SPRegionalSettings ri = web.RegionalSettings;
            if (ri != null)
            {
                SPTimeZone tz = ri.TimeZone;
                if (tz != null)
                    return new DateTime(tz.LocalTimeToUTC(time).Ticks, DateTimeKind.Utc);
            }
            return time;
        }
    }
}
