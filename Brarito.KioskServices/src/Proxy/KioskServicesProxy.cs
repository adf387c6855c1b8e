/*
 * Sends JSON messages from the kiosk to the Kiosk Services endpoint and returns the reply as a
 * dictionary. ExecuteMessage writes a masked copy of each request and reply to the log.
 * PerformRemoteMessage sends the unmasked request, either as a URL-encoded HTTP form post or
 * through a .NET Remoting proxy, depending on the Protocol setting. Protocol, Timeout and Url are
 * kept in the machine settings store and read on every access. RegisterChannel builds the remoting
 * channel held in m_channel when the singleton is constructed, and rebuilds it whenever Protocol
 * or Timeout is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Text;
using System.Web;
using Brarito.JSONPrettyPrinter;
using Brarito.Core;
using Brarito.KioskEngine.ComponentModel;
using Brarito.KioskServices.ComponentModel;
using Brarito.REDS.Framework;

namespace Brarito.KioskServices.Proxy
{
    internal class KioskServicesProxy
    {
        /// <summary>
        /// Default for Timeout when the KioskServicesTimeout setting is absent; it becomes the
        /// remoting channel's timeout property.
        /// </summary>
        internal const int DefaultKioskServicesTimeout = 30000;
        /// <summary>
        /// Returned by Url when the KioskServicesURL setting is absent.
        /// </summary>
        internal const string DefaultKioskServicesUrl = "https://kiosk-services.example/KioskServices/MessageService.rem";

        /// <summary>
        /// Channel registered by RegisterChannel; it is null after UnregisterChannel, and stays
        /// null when Protocol is not Remoting because registering is then skipped.
        /// </summary>
        private HttpChannel m_channel;

        /// <summary>
        /// This is a singleton - go through KioskServicesProxy.Instance to call
        /// its methods and properties.
        /// </summary>
        public static KioskServicesProxy Instance
        {
            get
            {
                return Singleton<KioskServicesProxy>.Instance;
            }
        }

        public IDictionary<string, object> ExecuteMessage(object message)
        {
            // Serializes the object with ToJson and runs it through the string overload, so it
            // gets the same masking, logging and failure dictionary.
            return ExecuteMessage(message.ToJson());
        }

        /// <summary>
        /// Returns msgText with every character replaced by newChar except the first leading and
        /// last trailing ones. For example ("Smith", 'x', 2, 0) gives "Smxxx" and ("12345", '#', 0,
        /// 1) gives "####5". When leading plus trailing exactly equals the length, the mask is
        /// empty and the text comes back whole, so a one-letter first name masked with leading 1
        /// stays visible.
        /// </summary>
        private string ObfuscateMessageData(string msgText, char newChar, int leading, int trailing)
        {
            // Don't do anything here if the data isn't long enough...
            if (leading + trailing > msgText.Length)
            {
                // Reset the changes to ensure we can't get an ArgumentOutOfRangeEx.
                // This can get hit if Cardholder Name is a single character.
                leading = 0;
                // With both counts reset, ("A", 'x', 2, 0) becomes "x", and an empty string with
                // any counts comes back empty.
                trailing = 0;
            }

            string leadString = leading > 0 ? msgText.Substring(0, leading) : string.Empty;
            string trailString = trailing > 0 ? msgText.Substring(msgText.Length - trailing, trailing) : string.Empty;
            // Never negative here, because the check above caps leading plus trailing at the
            // length.
            string mask = new string(newChar, msgText.Length - (leading + trailing));

            return leadString + mask + trailString;
        }

        /// <summary>
        /// Returns the server's reply parsed into a dictionary. When Url or the request is empty it
        /// returns a dictionary holding only Success=false. When any step throws, the dictionary
        /// also holds ExceptionRaised=true. The timer spans the whole call, including masking and
        /// logging, and its elapsed time is logged before the reply is returned.
        /// </summary>
        public IDictionary<string, object> ExecuteMessage(string jsonRequest)
        {
            using (var timer = new ExecutionTimer())
            {
                // Checked before any parsing or network work, so an empty request never reaches
                // the server.
                if (string.IsNullOrEmpty(Url) || string.IsNullOrEmpty(jsonRequest))
                    return new Dictionary<string, object> { { "Success", false } };

                try
                {
                    // Any message going over the wire is going to possibly have sensitive data either being
                    // sent to the server or sent to us. We can't do anything on the server side to hide
                    // this data, but we would like to avoid the kiosk logs getting compromised...
                    var requestMessage = jsonRequest.ToObject<Dictionary<string, object>>();
                    // requestMessage is a parsed copy used only for the log; the unmasked
                    // jsonRequest is what PerformRemoteMessage sends below.
                    if (requestMessage.ContainsKey("Password") && requestMessage["Password"] != null)
                    {
                        // We probably don't need to send this to console logging either!
                        requestMessage.Remove("Password");
                    }

                    if (requestMessage.ContainsKey("Email") && requestMessage["Email"] != null)
                    {
                        // Only the first letter gets echoed here...
                        requestMessage["Email"] = ObfuscateMessageData(requestMessage["Email"].ToString(), 'x', 1, 0);
                    }

                    if (requestMessage.ContainsKey("CardHash") && requestMessage["CardHash"] != null)
                    {
                        // Never echo this to the console
                        requestMessage.Remove("CardHash");
                    }

                    // OptIn methods
                    if (requestMessage.ContainsKey("Items") && requestMessage["Items"] != null)
                    {
                        // Each opt-in entry's OptInMethodData keeps only its first character, the
                        // same as Email.
                        var optList = requestMessage["Items"] as ArrayList;
                        foreach (var item in optList)
                        {
                            Dictionary<string, object> optItem = item as Dictionary<string, object>;
                            if (optItem.ContainsKey("OptInMethodData") && optItem["OptInMethodData"] != null)
                            {
                                // Mask if we have data
                                optItem["OptInMethodData"] = ObfuscateMessageData(optItem["OptInMethodData"].ToString(), 'x', 1, 0);
                            }
                        }
                    }

                    // Section Processing CreditCard data
                    if (requestMessage.ContainsKey("CreditCard") && requestMessage["CreditCard"] != null)
                    {
                        // Removing a key that is absent does nothing, so these three removals need
                        // no ContainsKey check.
                        var creditCard = (Dictionary<string, object>)requestMessage["CreditCard"];
                        creditCard.Remove("CardId");
                        creditCard.Remove("Track2");
                        creditCard.Remove("Number");

                        if (creditCard.ContainsKey("LastFour") && creditCard["LastFour"] != null)
                        {
                            // Mask all but the last character...
                            creditCard["LastFour"] = ObfuscateMessageData(creditCard["LastFour"].ToString(), '#', 0, 1);
                        }

                        if (creditCard.ContainsKey("LastName") && creditCard["LastName"] != null)
                        {
                            // First two letters of a name only...
                            creditCard["LastName"] = ObfuscateMessageData(creditCard["LastName"].ToString(), 'x', 2, 0);
                        }

                        if (creditCard.ContainsKey("FirstName") && creditCard["FirstName"] != null)
                        {
                            // First letter of a name only...
                            creditCard["FirstName"] = ObfuscateMessageData(creditCard["FirstName"].ToString(), 'x', 1, 0);
                        }

                        if (creditCard.ContainsKey("PostalCode") && creditCard["PostalCode"] != null)
                        {
                            // Mask all but the last character...
                            creditCard["PostalCode"] = ObfuscateMessageData(creditCard["PostalCode"].ToString(), '#', 0, 1);
                        }

                        // Leading and trailing of 0 mask every character, so a four-digit year
                        // becomes "####".
                        if (creditCard.ContainsKey("ExpirationYear") && creditCard["ExpirationYear"] != null)
                        {
                            // Just hide the whole thing for now...
                            creditCard["ExpirationYear"] = ObfuscateMessageData(creditCard["ExpirationYear"].ToString(), '#', 0, 0);
                        }

                        if (creditCard.ContainsKey("ExpirationMonth") && creditCard["ExpirationMonth"] != null)
                        {
                            // Just hide the whole thing for now...
                            creditCard["ExpirationMonth"] = ObfuscateMessageData(creditCard["ExpirationMonth"].ToString(), '#', 0, 0);
                        }
                    }

                    var request = requestMessage.ToJson();

                    var requestMessageString = PrettyPrinter.GetPrettyString(request);
                    // A pretty-printed request longer than 10000 characters is logged in its
                    // compact form instead.
                    LogHelper.Instance.Log("KioskServicesProxy JSON request: {0}", requestMessageString.Length <= 10000 ? requestMessageString : request);
                    // Sends the original jsonRequest, not the masked copy, so the server receives
                    // every field that was removed or masked for the log.
                    var response = PerformRemoteMessage(jsonRequest);
                    // requestMessage is reused as the reply's log copy; when parsing yields null,
                    // an empty dictionary keeps the checks below working.
                    requestMessage = response.ToObject<Dictionary<string, object>>() ?? new Dictionary<string, object>();

                    // Reply fields are masked like request fields: first names keep one letter,
                    // last names two, and both the Email and email spellings are handled.
                    if (requestMessage.ContainsKey("CustomerProfile") && requestMessage["CustomerProfile"] != null)
                    {
                        var customerProfile = (Dictionary<string, object>)requestMessage["CustomerProfile"];
                        if (customerProfile.ContainsKey("FirstName") && customerProfile["FirstName"] != null)
                        {
                            // Only echo the leading character of the first name to console logging
                            customerProfile["FirstName"] = ObfuscateMessageData(customerProfile["FirstName"].ToString(), 'x', 1, 0);
                        }
                    }

                    if (requestMessage.ContainsKey("Email") && requestMessage["Email"] != null)
                    {
                        // Only the first letter gets echoed here...
                        requestMessage["Email"] = ObfuscateMessageData(requestMessage["Email"].ToString(), 'x', 1, 0);
                    }

                    if (requestMessage.ContainsKey("email") && requestMessage["email"] != null)
                    {
                        // Only the first letter gets echoed here...
                        requestMessage["email"] = ObfuscateMessageData(requestMessage["email"].ToString(), 'x', 1, 0);
                    }

                    if (requestMessage.ContainsKey("CustomerProfileLastName") && requestMessage["CustomerProfileLastName"] != null)
                    {
                        requestMessage["CustomerProfileLastName"] = ObfuscateMessageData(requestMessage["CustomerProfileLastName"].ToString(), 'x', 2, 0);
                    }

                    // Only echo the leading character of the first name to console logging
                    if (requestMessage.ContainsKey("CustomerProfileFirstName") && requestMessage["CustomerProfileFirstName"] != null)
                    {
                        requestMessage["CustomerProfileFirstName"] = ObfuscateMessageData(requestMessage["CustomerProfileFirstName"].ToString(), 'x', 1, 0);
                    }

                    LogHelper.Instance.Log("KioskServicesProxy JSON response: {0}", PrettyPrinter.GetPrettyString(requestMessage.ToJson()));
                    LogHelper.Instance.Log("KioskServicesProxy call execution time: {0}", timer.Elapsed);

                    // Parses the raw response again, so the caller gets unmasked values. A null or
                    // empty response, such as the null returned when the remoting proxy cannot be
                    // obtained, yields Success=false.
                    return !string.IsNullOrEmpty(response) ? (Dictionary<string, object>)response.ToDictionary() : new Dictionary<string, object> { { "Success", false } };
                }
                catch (Exception ex)
                {
                    // Any failure in parsing, masking, sending or reading is logged here and
                    // returned as a failure dictionary instead of being thrown to the caller.
                    LogHelper.Instance.Log("An unhandled exception was raised in KioskServicesProxy.ExecuteMessage.", ex);
                    return new Dictionary<string, object> { { "Success", false }, { "ExceptionRaised", true } };
                }
            }
        }

        /// <summary>
        /// Collects version strings keyed by display name from the macro, kernel extension and
        /// resource bundle services, skipping any service the locator does not return. Writes
        /// happen in that order, so an extension or bundle whose name matches an earlier key
        /// replaces that entry. The engine version has no "Not Found" fallback and may be stored as
        /// null.
        /// </summary>
        public Dictionary<string, string> GetCurrentVersions()
        {
            var versions = new Dictionary<string, string>();
            IMacroService service = ServiceLocator.Instance.GetService<IMacroService>();
            if (service != null)
            {
                versions["Kiosk Engine"] = service["EngineVersion"];
                versions["Hal Service"] = service["HALServiceVersion"] ?? "Not Found";
                versions["Hal Client"] = service["HALVersion"] ?? "Not Found";
            }

            IKernelExtensionService extensionService = ServiceLocator.Instance.GetService<IKernelExtensionService>();
            if (extensionService != null)
            {
                foreach (IKernelExtension extension in extensionService.Extensions)
                {
                    versions[extension.Name] = extension.Version;
                }
            }

            IResourceBundleService bundleService = ServiceLocator.Instance.GetService<IResourceBundleService>();
            if (bundleService != null)
            {
                foreach (IBundleSpecifier bundle in bundleService.Bundles)
                {
                    versions[bundle.Name] = bundle.Version.ToString();
                }
            }

            return versions;
        }

        /// <summary>
        /// Read from the settings store on every access, defaulting to Remoting. Setting it
        /// persists the value and then rebuilds the channel, so switching to Rest removes the
        /// remoting channel and registers none.
        /// </summary>
        public KioskServicesProtocol Protocol
        {
            get
            {
                IMachineSettingsStore settingsStore = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                return settingsStore.GetValue("Remote Services\\Store Services", "KioskServicesProtocol", KioskServicesProtocol.Remoting);
            }
            set
            {
                IMachineSettingsStore settingsStore = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                settingsStore.SetValue("Remote Services\\Store Services", "KioskServicesProtocol", value);
                RegisterChannel();
            }
        }

        /// <summary>
        /// Setting it re-registers the channel so the new value reaches the channel's timeout
        /// property.
        /// </summary>
        public int Timeout
        {
            get
            {
                IMachineSettingsStore settingsStore = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                return settingsStore.GetValue("Remote Services\\Store Services", "KioskServicesTimeout", DefaultKioskServicesTimeout);
            }
            set
            {
                IMachineSettingsStore settingsStore = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                settingsStore.SetValue("Remote Services\\Store Services", "KioskServicesTimeout", value);
                RegisterChannel();
            }
        }

        /// <summary>
        /// Kiosk Services URL stored in the machine settings.
        /// </summary>
        public string Url
        {
            get
            {
                IMachineSettingsStore settingsStore = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                return settingsStore.GetValue("Remote Services\\Store Services", "KioskServicesURL", DefaultKioskServicesUrl);
            }
            // The setter leaves the channel alone; the new address applies from the next call
            // because PerformRemoteMessage reads Url every time.
            set
            {
                IMachineSettingsStore settingsStore = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                settingsStore.SetValue("Remote Services\\Store Services", "KioskServicesURL", value);
            }
        }

        /// <summary>
        /// Drops any existing channel first, then registers a new HttpChannel only when Protocol is
        /// Remoting. Both ends use binary formatter sinks, and port 0 lets the system choose a free
        /// port for the channel's listener.
        /// </summary>
        internal void RegisterChannel()
        {
            if (m_channel != null)
            {
                UnregisterChannel();
                LogHelper.Instance.Log("Unregistering remoting channel");
            }

            if (Protocol != KioskServicesProtocol.Remoting)
                return;

            var serverProperties = new ListDictionary
            {
                { "port", 0 },
                { "timeout", Timeout }
            };

            LogHelper.Instance.Log("Registering remoting channel with timeout {0}", Timeout);
            m_channel = new HttpChannel(serverProperties, new BinaryClientFormatterSinkProvider(), new BinaryServerFormatterSinkProvider());
            ChannelServices.RegisterChannel(m_channel, false);
        }

        /// <summary>
        /// Private, so instances come only through Singleton; registering here means the remoting
        /// channel exists before the first message is sent.
        /// </summary>
        private KioskServicesProxy()
        {
            RegisterChannel();
        }

        /// <summary>
        /// Returns the reply text, or null when the remoting proxy is null. REST replies are
        /// URL-decoded here; remoting replies come back as the server's JSON string unchanged.
        /// </summary>
        private string PerformRemoteMessage(string jsonRequest)
        {
            LogHelper.Instance.Log("KioskServicesProxy remote URL: {0}", Url);

            if (Protocol == KioskServicesProtocol.Rest)
            {
                // Format the string ready for being sent as a post request.
                var payload = HttpUtility.UrlEncode(jsonRequest);
                // The request goes out as a single form field named payload; for example {"a":1}
                // becomes payload=%7b%22a%22%3a1%7d.
                var postBody = string.Format("payload={0}", payload);

                var request = WebRequest.Create(Url);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                // After URL encoding the body is plain ASCII, so its character count equals the
                // UTF-8 byte count written below.
                request.ContentLength = postBody.Length;

                LogHelper.Instance.Log("...Making remote call using HTTPS POST.");

                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(Encoding.UTF8.GetBytes(postBody), 0, postBody.Length);
                    stream.Close();
                }

                using (WebResponse response = request.GetResponse())
                {
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        var result = reader.ReadToEnd();
                        return HttpUtility.UrlDecode(result);
                    }
                }
            }
            else
            {
                // If we're using Remoting this is an app to app thing!
                var server = (IMessageService) Activator.GetObject(typeof(IMessageService), Url);

                // Activator.GetObject only builds a proxy without contacting the server, so
                // connection failures surface from Process below and are caught in ExecuteMessage.
                if (server == null)
                {
                    LogHelper.Instance.Log("...KioskServicesProxy.PerformRemoteMessage unable to connect.", LogEntryType.Error);
                    return null;
                }

                LogHelper.Instance.Log("...Making remote call using .NET Remoting channel.");

                // returns JSON string, not decoded.
                return server.Process(jsonRequest);
            }
        }

        /// <summary>
        /// Unregisters m_channel and clears the field, so a following RegisterChannel starts with
        /// no channel.
        /// </summary>
        private void UnregisterChannel()
        {
            if (m_channel == null && Protocol != KioskServicesProtocol.Remoting)
                return;

            ChannelServices.UnregisterChannel(m_channel);
            m_channel = null;
        }
    }
}
