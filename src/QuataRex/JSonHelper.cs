/*
 * Relays client JSON requests to a remote REST authentication server and returns the server's
 * reply or a local error as JSON text. ProcessRequest first loads the account name, key and
 * endpoint from web.config into static fields. It then parses the request, checks that the request
 * type is permitted through ApiSecurity, and may validate a session token with an extra server
 * call. ProcessJsonRequest then injects the account credentials and posts the request through
 * SendRestJson. The static fields are shared by every call and are rewritten on each request, so
 * GetServerParameters must run before anything that builds a server request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Configuration;
using System.Web.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuataRex.AuthServer.REST;

namespace QuataRex
{
    /// <summary>
    /// Holds only static members, so all configuration lives in the static fields that
    /// GetServerParameters writes.
    /// </summary>
    public class JSonHelper
    {
        public enum ConnectionType
        {
            Wcf,
            RestJson
        }

        public enum SendOtpDeliveryMethods
        {
            Sms,
            Email,
            Voice
        }

        public static ConnectionType ConnType = ConnectionType.RestJson;

        /// <summary>
        /// Account name and key embedded in every request this class builds; both stay empty until
        /// GetServerParameters finds them in web.config.
        /// </summary>
        public static string ServerCompanyAccount = string.Empty;
        public static string ServerCompanyAccountKey = string.Empty;
        /// <summary>
        /// Target URL for SendRestJson. It starts as the sandbox address and is replaced only when
        /// Server.RESTEndPoint has a value, so a value loaded earlier stays in place if that
        /// setting later becomes empty.
        /// </summary>
        public static string ServerRestEndPoint =
              "https://sandbox.authprovider.example/AuthServer/REST/U2F/U2FServer.aspx";

        public static string ServerRestEndPointSandBox =
              "https://sandbox.authprovider.example/AuthServer/REST/U2F/U2FServer.aspx";

        public static string ServerRestEndPointProd =
             "https://cloud.authprovider.example/AuthServer/REST/U2F/U2FServer.aspx";

        /*
         * MAIN METHOD -- SP REST API FUNNEL METHOD
         */
        public static string ProcessRequest(string jsonStringIn, Page sp)
        {
            // Declared outside the try so the catch can tag its error with whatever type was
            // parsed before the failure, or with an empty type if parsing never got that far.
            var requestType = string.Empty;
            var statusMsg = string.Empty;
            object processedResponse;
            var username = string.Empty;
            try
            {
                /*
                 * Step 0: Get Server Parameters to call sp api
                 */

                if (GetServerParameters(ref statusMsg))
                {
                    // A true result means a mandatory setting is missing, and statusMsg carries
                    // the accumulated messages for the client.
                    processedResponse = FormatError("generic", statusMsg, 9999);
                }
                else
                {
                    /*
                     * Step 1: Check to see if the request is more than Json eyecatcher - get username and request type
                     */

                    if (String.IsNullOrEmpty(jsonStringIn))
                    {
                        // An empty body becomes an empty object, so it falls through to the "type
                        // missing" error (9999) instead of failing in the parser.
                        jsonStringIn = "{ }";
                    }

                    // The request is logged through MaskSecrets so that the pw and
                    // spAccountLoginKey values never reach the trace file in clear text.
                    Logging.WriteTraceFile(username,
                          String.Format("[MobileApiConnector] Process Request: {0}", MaskSecrets(jsonStringIn)));
                    // Any exception from here down, including malformed JSON, is caught by the
                    // outer catch and returned as error 9899.
                    var o = JsonConvert.DeserializeObject<dynamic>(jsonStringIn);
                    if (o.username != null)
                        username = o.username.ToString();
                    if (o.type == null)
                    {
                        processedResponse = FormatError("generic", "type missing in request", 9999);
                        Logging.WriteTraceFile(username,
                              "[MobileApiConnector] Process Request: type missing in request ");
                    }
                    else
                    {
                        // The type is trimmed and lowercased, so " Validate_User " matches
                        // "validate_user" in the checks below.
                        if (o.type != null) requestType = o.type.ToString().Trim().ToLower();
                        Logging.WriteTraceFile(username, "[MobileApiConnector] Process Request: = " + requestType);

                        /*
                         * Step 2: Validate whether session tokens are in use.
                         */
                        var enforceTokens = GetEnforceSessionToken();

                        /*
                          * Step 3: Validate whether request type is authorized.
                          */

                        if (!ApiSecurity.CheckApiAccess(requestType))
                        {
                            // The early return skips the response logging at the end, and the
                            // client receives a 403 status with a 9666 error body.
                            sp.Response.StatusCode = 403;

                            processedResponse = FormatError(requestType, " Request type is not authorized. Change confguration settings to permit this request type.", 9666);
                            Logging.WriteTraceFile(username, "[MobileApiConnector] Process Request:  Request type is not authorized. Change confguration settings to permit this request type");
                            return JToken.FromObject(processedResponse).ToString();
                        }

                        /*
                         * Step 4: Process session token based on request type
                         */

                        if (enforceTokens && !requestType.Equals("validate_u2f_user") &&
                            !requestType.Equals("provision_oath_device") &&
                            !requestType.Equals("provision_push_device") &&
                            !requestType.Equals("is_session_token_valid") && !requestType.Equals("validate_user") &&
                            !CheckMobileSessionToken(o.sessionToken == null ? string.Empty : o.sessionToken.ToString()))
                        {
                            processedResponse = FormatError("generic", "bad token", 9922); // bad token
                            Logging.WriteTraceFile(username, "[MobileApiConnector] Process Request: bad token");
                            return JToken.FromObject(processedResponse).ToString();
                        }
                        /*
                         * Step 5 process user business request
                           */
                        processedResponse = ProcessJsonRequest(o, username, requestType, sp); // good token
                    }
                }
            }
            catch (Exception e)
            {
                processedResponse = FormatError(requestType, e.Message, 9899);
            }
            // A successful server reply is a raw string and is passed through unchanged. Every
            // error path instead yields a server_response object, which is serialized through
            // JToken.FromObject.
            var jstring = processedResponse as string;
            if (jstring != null)
            {
                Logging.WriteTraceFile(username, "[MobileApiConnector] Process Request: =" + requestType + " \nResponse:\n" +
                                               jstring);
                return jstring;
            }

            var output = JToken.FromObject(processedResponse);
            Logging.WriteTraceFile(username, "[MobileApiConnector] Process Request (object) " + requestType + " \nResponse:\n" +
                                           output);
            return output.ToString();
        }

        /*
         * Process JSon -- Client communication method. 
         * Fundamental functionality is (1) analysis of the jsonIn (request) object, (2) making the SP api call (3) passing back the data.
         */

        protected static object ProcessJsonRequest(dynamic jsonIn, string username, string requestType, Page sp)
        {
            // Mutates jsonIn in place by adding, replacing or removing properties before it is
            // serialized.
            Logging.WriteTraceFile(username, "[MobileApiConnector] Request: Username=" + username);
            Logging.WriteTraceFile(username, "[MobileApiConnector] Preparing Server Request");

            object processedResponse;
            try
            {
                // For the two validate types, any sessionTokenDurationMinutes sent by the client
                // is replaced with the configured lifetime. Remove does nothing when the property
                // is absent.
                if (requestType.Equals("validate_u2f_user") || requestType.Equals("validate_user"))
                {
                    jsonIn.Remove("sessionTokenDurationMinutes");
                    jsonIn.Add(new JProperty("sessionTokenDurationMinutes", GetSessionTokenLife()));
                }
                /*
                 * set account and account key from from web.config if not already set in method invocation
                 */

                if (jsonIn["spAccountLoginName"] != null)
                {
                    jsonIn.Property("spAccountLoginName").Remove();
                }
                if (jsonIn["spAccountLoginKey"] != null)
                {
                    jsonIn.Property("spAccountLoginKey").Remove();
                }

                jsonIn.AddFirst(new JProperty("spAccountLoginName", ServerCompanyAccount));
                jsonIn.AddFirst(new JProperty("spAccountLoginKey", ServerCompanyAccountKey));

                string jsonString = JsonConvert.SerializeObject(jsonIn);

                /*
                 * next header json for post...
                 */
                Logging.WriteTraceFile(username, "[MobileApiConnector] Server Request via REST/JSON:\n" + MaskSecrets(jsonString));
                string response;
                // On a transport failure, response holds the exception message and becomes error
                // 9966. Errors reported inside a successful HTTP reply are passed on as they came.
                if (SendRestJson(jsonString, out response))
                {
                    processedResponse = response;
                }
                else
                {
                    processedResponse = FormatError(requestType, response, 9966);
                }
            }
            catch (Exception e)
            {
                processedResponse = FormatError(requestType, e.Message, 9999);
            }
            Logging.WriteTraceFile(username, "[MobileApiConnector] Server Response via REST/JSON:\n" + processedResponse);
            return processedResponse;
        }

        /// <summary>
        /// Masks only the top-level pw and spAccountLoginKey properties; nested values are left
        /// alone. For example, {"username":"a","pw":"x"} comes back indented with pw set to
        /// "********". Input that is not a JSON object makes JObject.Parse throw, and the method
        /// then returns a placeholder.
        /// </summary>
        private static string MaskSecrets(string json)
        {
            try
            {
                var parsed = JObject.Parse(json);
                foreach (var key in new[] { "pw", "spAccountLoginKey" })
                {
                    if (parsed[key] != null) parsed[key] = "********";
                }
                return parsed.ToString();
            }
            catch (Exception)
            {
                return "[unparsable request]";
            }
        }

        /// <summary>
        /// Builds the JSON by string concatenation. The token is escaped and quoted by
        /// JsonConvert.ToString, while the account values are inserted as they are. The method
        /// returns true only when the HTTP call succeeds and errorCode is "0". A transport failure,
        /// an unparsable reply or any other code gives false, and exceptions are logged under the
        /// "Exception" trace name.
        /// </summary>
        protected static bool CheckMobileSessionToken(string sessionToken)
        {
            var rc = false;
            try
            {
                /*
                 * Send Session token to SP validation for checking
                 */
                var jsonString = @"{" +
                                 @"""spAccountLoginName"": """ + ServerCompanyAccount + @"""," +
                                 @"""spAccountLoginKey"": """ + ServerCompanyAccountKey + @"""," +
                                 @"""type"": ""is_session_token_valid""," +
                                 @"""sessionToken"": " + JsonConvert.ToString(sessionToken) +
                                 @"}";

                string response;
                if (SendRestJson(jsonString, out response))
                {
                    var resp = JsonConvert.DeserializeObject<dynamic>(response);
                    if (resp["errorCode"] != null && resp["errorCode"].ToString().Equals("0"))
                    {
                        rc = true;
                    }
                }
            }
            catch (Exception e)
            {
                Logging.WriteTraceFile("Exception", "[MobileApiConnector] CheckSessionToken() via REST/JSON\n" + e.Message);
            }
            return rc;
        }

        /// <summary>
        /// All out values are set to empty first, so they are defined on every path. An empty
        /// errorCode after a false return means the server was never reached or its reply could not
        /// be read. A nonzero code means the server rejected the request, and errorMessage is
        /// filled only in that case.
        /// </summary>
        protected static bool CreateMobileSessionToken(string username, string pw, out string sessionToken, out string errorCode, out string errorMessage)
        {
            sessionToken = String.Empty;
            errorCode = String.Empty;
            errorMessage = String.Empty;
            var rc = false;
            try
            {
                /*
                 * Send Json Request to create mobile session token and validate uname/pw combination
                 */
                var jsonString = @"{" +
                @"""spAccountLoginName"": """ + ServerCompanyAccount + @"""," +
@"""spAccountLoginKey"": """ + ServerCompanyAccountKey + @"""," +
@"""type"": ""create_session_token""," +
@"""pw"": " + JsonConvert.ToString(pw) + @"," +
@"""sessionTokenDurationMinutes"": " + GetSessionTokenLife() + @"," +
@"""username"": " + JsonConvert.ToString(username) +
@"}";

                string response;
                if (SendRestJson(jsonString, out response))
                {
                    var resp = JsonConvert.DeserializeObject<dynamic>(response);
                    if (resp["errorCode"] != null)
                    {
                        errorCode = resp["errorCode"].ToString();
                        if (resp["errorCode"].ToString().Equals("0"))
                        {
                            rc = true;
                            if (resp["sessionToken"] != null)
                                sessionToken = resp["sessionToken"].ToString();
                        }
                        else
                        {
                            if (resp["errorMessage"] != null)
                                errorMessage = resp["errorMessage"].ToString();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logging.WriteTraceFile("Exception", "[MobileApiConnector] CheckSessionToken() via REST/JSON\n" + e.Message);
            }
            return rc;
        }

        /// <summary>
        /// Convert.ToBoolean accepts "true" or "False" in any letter case. A missing value or one
        /// like "yes" gives false, so enforcement is off unless it is explicitly enabled.
        /// </summary>
        protected static bool GetEnforceSessionToken()
        {
            var rc = false;
            var enforceSessionString = GetConfigServer("Server.EnforceSessionTokens");
            if (string.IsNullOrEmpty(enforceSessionString))
            {
                return false;
            }

            try
            {
                rc = Convert.ToBoolean(enforceSessionString);
            }
            catch (Exception)
            {
            }

            return rc;
        }

        /// <summary>
        /// The default is 30 minutes. For example, "45" gives 45, while "abc" or "40000" (beyond
        /// the short range) throws inside the try and keeps 30. A negative value such as "-5" is
        /// passed through.
        /// </summary>
        protected static short GetSessionTokenLife()
        {
            short rc = 30;
            var mobileSessionTokenLife = GetConfigServer("Server.SessionTokenLifeMinutes");
            if (string.IsNullOrEmpty(mobileSessionTokenLife))
            {
                return rc;
            }
            try
            {
                rc = Convert.ToInt16(mobileSessionTokenLife);
            }
            catch (Exception)
            {
            }
            return rc;
        }

        /// <summary>
        /// Returns false only when an exception occurs, and response then holds its message. An
        /// HTTP error status makes GetResponse throw a WebException, so it takes that path too. A
        /// null response stream still returns true, with placeholder text as the response.
        /// </summary>
        public static bool SendRestJson(string inJson, out string response)
        {
            try
            {
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(ServerRestEndPoint);
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Method = "POST";

                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    streamWriter.Write(inJson);
                    streamWriter.Flush();
                    streamWriter.Close();
                }

                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                if (httpResponse.GetResponseStream() != null)
                {
                    using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                    {
                        response = streamReader.ReadToEnd(); // result from the web service
                    }
                }
                else
                {
                    response = "httpResponse.GetResponseStream() == null ";
                }
            }
            catch (Exception e)
            {
                response = e.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Error codes used in this class are 9999 (configuration, missing type or exception while
        /// preparing the request), 9666 (type not permitted), 9922 (bad token), 9899 (exception in
        /// ProcessRequest) and 9966 (transport failure).
        /// </summary>
        public static object FormatError(string type, string msg, short rc)
        {
            return new server_response(type, msg, rc);
        }

        /// <summary>
        /// Success is signalled by code 0 with an empty message.
        /// </summary>
        protected static object FormatGoodResponse(string type)
        {
            return new server_response(type, "", 0);
        }

        /// <summary>  
        /// retrieves value for parameter stored in web.config.  
        /// </summary>  
        /// <param name="parameter">parameter whose value is to be read</param>  
        /// <returns>string</returns>  
        public static string GetConfigServer(string parameter)
        {
            // Re-opens the root web.config on every call, so each setting read pays that cost. A
            // missing key and an empty appSettings section both give an empty string, which
            // callers treat as unset.
            var configurationFile = WebConfigurationManager.OpenWebConfiguration("~");
            if (configurationFile.AppSettings.Settings.Count > 0)
            {
                var configmodel = configurationFile.AppSettings.Settings[parameter];
                if (configmodel != null)
                {
                    return configmodel.Value;
                }
                return string.Empty;
            }
            return string.Empty;
        }

        /// <summary>
        /// Inverted result: true means at least one mandatory setting is missing. Messages are
        /// appended without a separator; when both are missing configMsg becomes "ServerError.
        /// Server.CompanyAccount missingServerError. Server.CompanyAccountKey missing". configMsg
        /// must not be null on entry. A missing setting leaves the previously loaded field
        /// untouched, but the true result still blocks the request.
        /// </summary>
        public static bool GetServerParameters(ref string configMsg)
        {
            if (configMsg == null) throw new ArgumentNullException(nameof(configMsg));
            configMsg = "";
            var rc = false;
            
            /*
             * Company for which the specific instance refers - mandatory. Contact the service provider for a company account id and key
             */
            var serverCompanyAccount = GetConfigServer("Server.CompanyAccount");
            if (!string.IsNullOrEmpty(serverCompanyAccount))
            {
                ServerCompanyAccount = serverCompanyAccount;
            }
            else
            {
                configMsg += "ServerError. Server.CompanyAccount missing";
                rc = true;
            }
            /*
             * Key for company for which it refers - mandatory
             */
            var serverCompanyAccountKey = GetConfigServer("Server.CompanyAccountKey");
            if (!string.IsNullOrEmpty(serverCompanyAccountKey))
            {
                ServerCompanyAccountKey = serverCompanyAccountKey;
            }
            else
            {
                configMsg += "ServerError. Server.CompanyAccountKey missing";
                rc = true;
            }
            /*
             * REST endpoint of the AuthServer - optional, defaults to the sandbox endpoint
             */
            var serverRestEndPoint = GetConfigServer("Server.RESTEndPoint");
            if (!string.IsNullOrEmpty(serverRestEndPoint))
            {
                ServerRestEndPoint = serverRestEndPoint;
            }

            // "OK" is reported only when neither mandatory setting was missing.
            if (string.IsNullOrEmpty(configMsg))
            {
                configMsg = "OK";
            }

            return (rc);
        }
    }
}
