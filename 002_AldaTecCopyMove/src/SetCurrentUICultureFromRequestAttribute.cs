/*
 * When applied to a WCF service class, this attribute adds a message inspector to every endpoint
 * of every ChannelDispatcher once the host applies dispatch behaviours. For each request that
 * carries HTTP request properties, the inspector parses Accept-Language and sets the thread's
 * CurrentUICulture before the operation runs. Nothing is restored on reply.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;

namespace AldaTec.CopyMove
{
    /// <summary>
    /// Service behaviour: each call of the service runs with the UI culture the request asks for
    /// in its Accept-Language header (the first language that names a known culture), so the
    /// texts a service returns are in the caller's language.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SetCurrentUICultureFromRequestAttribute : Attribute, IServiceBehavior
    {
        /// <summary>
        /// No binding parameters are needed, so this does nothing.
        /// </summary>
        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
            Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        /// <summary>
        /// Called once while the host opens. Dispatchers that are not ChannelDispatcher instances
        /// are skipped, and each endpoint gets its own inspector.
        /// </summary>
        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcherBase channelDispatcherBase in serviceHostBase.ChannelDispatchers)
            {
                ChannelDispatcher channelDispatcher = channelDispatcherBase as ChannelDispatcher;

                if (channelDispatcher != null)
                {
                    foreach (EndpointDispatcher endpoint in channelDispatcher.Endpoints)
                    {
                        endpoint.DispatchRuntime.MessageInspectors.Add(new CultureInspector());
                    }
                }
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        private sealed class CultureInspector : IDispatchMessageInspector
        {
            public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
            {
                object property;

                // Only messages received over HTTP carry this property; other requests keep the
                // thread's current culture.
                if (request.Properties.TryGetValue(HttpRequestMessageProperty.Name, out property))
                {
                    // Headers returns null when the header is missing, and GetCulture treats that
                    // as no choice.
                    CultureInfo culture = GetCulture(((HttpRequestMessageProperty)property).Headers["Accept-Language"]);

                    if (culture != null)
                    {
                        // Only the UI culture changes, so number and date formatting
                        // (CurrentCulture) stay as they were.
                        Thread.CurrentThread.CurrentUICulture = culture;
                    }
                }

                // No correlation state is needed because BeforeSendReply does nothing.
                return null;
            }

            public void BeforeSendReply(ref Message reply, object correlationState)
            {
            }

            private static CultureInfo GetCulture(string acceptLanguage)
            {
                if (string.IsNullOrEmpty(acceptLanguage))
                {
                    return null;
                }

                // "de-CH,de;q=0.9,en;q=0.8": the languages in the order given, quality ignored.
                foreach (string entry in acceptLanguage.Split(','))
                {
                    // For example, "de;q=0.9" becomes "de".
                    string name = entry.Split(';')[0].Trim();

                    try
                    {
                        // The first name that resolves wins. If the first entry throws
                        // CultureNotFoundException, the next entry is tried.
                        return CultureInfo.GetCultureInfo(name);
                    }
                    catch (CultureNotFoundException)
                    {
                    }
                }

                // When no entry resolves, the caller leaves the thread's culture unchanged.
                return null;
            }
        }
    }
}
