/*
 * Sends lists of payroll event payloads to an HTTP API and polls their processing status, using
 * MSAL against an Azure AD B2C authority to get bearer tokens. SingleTouchInit must run first: it
 * builds the public client app and hooks a file-backed token cache that is loaded before, and
 * saved after, each MSAL cache access. The send and poll calls find the cached account for the
 * configured policy, try a silent token, fall back to an interactive prompt when MSAL demands user
 * interaction, then post JSON with the token. Most outcomes come back as tuples of a success flag
 * and text, with GetExceptionDetails formatting caught errors. SignIn, IsSignedIn and SignOut
 * manage the account through the same client app.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Security.Claims;
using Yummy.Payroll.Stp;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Broker;
using System.IdentityModel.Tokens.Jwt;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Net.Mail;
using System.Net.Http.Formatting;
using Dorrafen.Report;

namespace ZensaRix.Payroll.Stp
{
    /// <summary>
    /// Holds one configured MSAL client app plus the endpoints and scopes used by every call, so
    /// one instance serves one tenant and policy after SingleTouchInit.
    /// </summary>
    public class STP2Send : IDisposable
    {
        private string ApiEndPoint;
        private string ApiPollEndPoint;
        /// <summary>
        /// Scopes requested for every token, both silent and interactive, so the access token sent
        /// to both endpoints carries the same grants.
        /// </summary>
        private string[] ApiScopes;
        /// <summary>
        /// Built in SingleTouchInit from BaseAuthority and reapplied to each token request with
        /// WithB2CAuthority.
        /// </summary>
        private string Authority;   

        private string Tenant;
        private string ClientId;
        private string PolicySignUpSignIn;
        /// <summary>
        /// Null until SingleTouchInit succeeds; every public method other than GetExceptionDetails
        /// dereferences it.
        /// </summary>
        private IPublicClientApplication _clientApp;

        /// <summary>
        /// One cache file per tenant name, shared by all instances through the static FileLock.
        /// </summary>
        private string CacheFilePath;
        
        /// <summary>
        /// Set by the constructor; when true the app is built with the Windows broker and
        /// interactive calls ask for the embedded web view.
        /// </summary>
        private bool embedded = true;

        public STP2Send(bool useEmbeddedBrowser = false)
        {
            this.embedded = useEmbeddedBrowser;
        }
        /// <summary>
        /// Returns false and appends details to error instead of throwing for failures inside the
        /// try; error is appended to, so a caller can collect messages from several calls.
        /// </summary>
        public bool SingleTouchInit(string appDataFolder, string apiEndPoint, string apiPollEndPoint, string[] apiScopes, string aadClientId, string aadTenant, string aadPolicy,ref string error)
        {
            bool isSuccess = true;
            // Computed before the try, so an exception from Path.Combine reaches the caller rather
            // than being added to error.
            CacheFilePath = System.IO.Path.Combine(appDataFolder, $"msalcachev3-{aadTenant}.txt");
            try
            {
                ApiEndPoint = apiEndPoint;
                ApiPollEndPoint = apiPollEndPoint;
                ApiScopes = apiScopes;

                ClientId = aadClientId;
                Tenant = aadTenant;
                PolicySignUpSignIn = aadPolicy;

                Authority = BaseAuthority.Replace("{tenant}", Tenant).Replace("{policy}", PolicySignUpSignIn);

                var builder = PublicClientApplicationBuilder.Create(ClientId).WithB2CAuthority(Authority)
                    .WithDefaultRedirectUri();

                this._clientApp = (embedded ? builder.WithBroker(new BrokerOptions(BrokerOptions.OperatingSystems.Windows)) : builder).Build();
                ITokenCache tokenCache = this._clientApp.UserTokenCache;
                // These two callbacks make the user token cache persistent: MSAL calls the first
                // before reading or writing the cache and the second afterwards, so tokens survive
                // between runs.
                tokenCache.SetBeforeAccess(BeforeAccessNotification);
                tokenCache.SetAfterAccess(AfterAccessNotification);
            }
            catch(Exception ex)
            {
                error += GetExceptionDetails(ex);
                isSuccess = false;
            }

            return isSuccess;
        }

        /// <summary>
        /// Replaces the in-memory cache with the file contents on every access, so changes written
        /// by another instance sharing the file are picked up; null is passed when no file exists
        /// yet.
        /// </summary>
        private void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            // FileLock is static, so reads and writes of any cache file are serialized across all
            // instances in the process.
            lock (FileLock)
            {
                byte[] cache = File.Exists(CacheFilePath) ? File.ReadAllBytes(CacheFilePath) : null;
                args.TokenCache.DeserializeMsalV3(cache);
            }

        }

        /// <summary>
        /// Writes only when MSAL reports the cache changed, such as after a new token, a refresh or
        /// RemoveAsync in SignOut.
        /// </summary>
        private void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            // if the access operation resulted in a cache update
            if (args.HasStateChanged)
            {
                lock (FileLock)
                {
                    // reflect changes in the persistent store
                    byte[] data = args.TokenCache.SerializeMsalV3();
                    File.WriteAllBytes(CacheFilePath, data);
                }
            }
        }

        /// <summary>
        /// Only the first event's DeclarationAcceptedBy is checked; an empty list makes First
        /// throw, which the catch turns into a failed result. The third element is filled from
        /// SendSTPMessage's user name, not an error text.
        /// </summary>
        public async Task<(bool isSuccess, string responseStatus, string responseError)> SingleTouchSendMessage(List<Stp2EventPayer> STPEvents)
        {
            try
            {
                //checking the declaration was accepted.
                string ftbhDigitalSignature = STPEvents.First().DeclarationAcceptedBy;
                if (string.IsNullOrWhiteSpace(ftbhDigitalSignature) || string.IsNullOrWhiteSpace(ftbhDigitalSignature))
                {
                    // Thrown only to reach the catch below, so a missing declaration comes back as
                    // a failed tuple carrying the formatted exception text.
                    throw new Exception("The declaration of authorisation and correctness was not accepted or not signed. Please accept or sign this before sending.");
                }
                return await SendSTPMessage(STPEvents);
            }
            catch (Exception ex)
            {
                return (false, GetExceptionDetails(ex), null);
            }
        }
        private static string BaseAuthority = "https://{tenant}.b2clogin.com/tfp/{tenant}.onmicrosoft.com/{policy}/oauth2/v2.0/authorize";

        /// <summary>
        /// Gets a token silently, or interactively when the silent call throws
        /// MsalUiRequiredException, then posts the events as JSON to ApiEndPoint. Exceptions from
        /// the interactive call other than MsalException and any HTTP failure propagate to
        /// SingleTouchSendMessage.
        /// </summary>
        private async Task<(bool isSuccess, string responseStatus, string UserName)> SendSTPMessage(List<Stp2EventPayer> STPEvents)
        {
            // May be null when no cached account matches the policy; the silent call then fails
            // with MsalUiRequiredException and the interactive branch runs.
            var user = await GetUserByPolicy(_clientApp, this.PolicySignUpSignIn);

            // ServicePointManager is process-wide, so this forces TLS 1.2 for later connections in
            // the whole application, not only this client.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            AuthenticationResult authResult = null;
            string username = null;
            try
            {
                // WithForceRefresh(false) lets MSAL return a cached access token that is still
                // valid and refresh it only when needed.
                authResult = await this._clientApp.AcquireTokenSilent(ApiScopes, user).WithB2CAuthority(Authority).WithForceRefresh(false).ExecuteAsync();
            }
            catch (MsalUiRequiredException ex)
            {
                var amt = ex;
                try
                {
                    // Preselects the cached account but Prompt.SelectAccount still shows the
                    // account picker, so the user can switch accounts here.
                    authResult = await this._clientApp.AcquireTokenInteractive(ApiScopes)
                            .WithAccount(user)
                            .WithPrompt(Prompt.SelectAccount)
                            .WithB2CAuthority(Authority)
                            .WithUseEmbeddedWebView(this.embedded)
                            .ExecuteAsync();
                }
                catch (MsalException msalex)
                {
                    return (false, "Error Acquiring Token: " + Environment.NewLine + GetExceptionDetails(msalex), username);
                }
            }
            catch (Exception ex)
            {
                // Reached for failures of the silent call other than MsalUiRequiredException,
                // because the catch clauses are tried in order and the more specific one comes
                // first.
                return (false, "Error Acquiring Token Silently: " + Environment.NewLine + GetExceptionDetails(ex), username);
            }


            if (authResult != null)
            {
                username = GetUserName(authResult);

                HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authResult.AccessToken);

                // Serializes the whole list as the request body; the response body is read before
                // checking the status so it can be included in both outcomes.
                var response = await client.PostAsJsonAsync<List<Stp2EventPayer>>(ApiEndPoint, STPEvents);
                string responseContent = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    // Both outcomes pass the body through GetFriendlyResponse, so a failure
                    // message includes the parsed log text when the body matches stpResponse.
                    return (false, $"Send failed: Status: {response.StatusCode} Reason: {response.ReasonPhrase} {GetFriendlyResponse(responseContent)}", username);
                }
                else
                {
                    return (true, GetFriendlyResponse(responseContent), username);
                }
            }
            else
            {
                return (false, "Authentication failed...", username);
            }
        }
        /// <summary>
        /// Uses the same silent-then-interactive token flow as SendSTPMessage, but has no outer
        /// catch, so exceptions after the token step, such as HTTP errors, reach the caller.
        /// </summary>
        public async Task<(bool isSuccess, string responseStatus, string responseError)> CheckReponse(string OrgABN, string RegisteredEmail, string PayrollTrxID)
        {
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            AuthenticationResult authResult = null;
            var user = await GetUserByPolicy(_clientApp, this.PolicySignUpSignIn);

            try
            {
                authResult = await this._clientApp.AcquireTokenSilent(ApiScopes, user).WithB2CAuthority(Authority).WithForceRefresh(false).ExecuteAsync();
            }
            catch (MsalUiRequiredException ex)
            {
                var amt = ex;
                try
                {
                    authResult = await this._clientApp.AcquireTokenInteractive(ApiScopes)
                            .WithAccount(user)
                            .WithPrompt(Prompt.SelectAccount)
                            .WithB2CAuthority(Authority)
                            .WithUseEmbeddedWebView(this.embedded)
                            .ExecuteAsync();
                }
                catch (MsalException msalex)
                {
                    return (false, "Error Acquiring Token: " + Environment.NewLine + GetExceptionDetails(msalex), null);
                }
            }
            catch (Exception ex)
            {
                return (false, "Error Acquiring Token Silently: " + Environment.NewLine + GetExceptionDetails(ex), null);
            }


            if (authResult != null)
            {
                HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authResult.AccessToken);


                // Serialized with the parameter names as JSON property names, so renaming a
                // parameter changes the request body.
                var pollRequest = new { OrgABN, RegisteredEmail, PayrollTrxID };

                HttpResponseMessage response = await client.PostAsJsonAsync(ApiPollEndPoint, pollRequest);

                if (!response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    // On a non-success status the raw response body goes into the third element
                    // unparsed, unlike the send path.
                    return (false, "Send failed", $"Status: {response.StatusCode} Reason: {response.ReasonPhrase} {responseContent}");
                }
                else
                {
                    // Display the response
                    var pollResult = await response.Content.ReadAsAsync<pollResponse>();

                    // Passes the service's Status and Error through unchanged; Status is the value
                    // a caller inspects to learn the processing state.
                    return (true, pollResult.Status, pollResult.Error);
                }

            }
            return (false, "Failed", "Authentication failed");
        }



        /// <summary>
        /// Always shows the interactive prompt, even when a valid cached token exists; any
        /// exception, MSAL or otherwise, becomes a failed tuple.
        /// </summary>
        public async Task<(bool isSuccess, string info, string username)> SignIn()
        {
            AuthenticationResult authResult = null;
            try
            {
                var user = await GetUserByPolicy(_clientApp, this.PolicySignUpSignIn);

                authResult = await _clientApp.AcquireTokenInteractive(ApiScopes)
                .WithAccount(user)
                .WithPrompt(Prompt.SelectAccount)
                .WithB2CAuthority(Authority)
                .WithUseEmbeddedWebView(embedded)
                .ExecuteAsync();
            }
            catch (Exception ex)
            {
                return (false, GetExceptionDetails(ex), null);
            }

            // Get username from identity token
            var userName = GetUserName(authResult);

            return (true, "Successfully signed in", userName);
        }
        /// <summary>
        /// Never prompts; a missing or expired session shows as false with MsalUiRequiredException
        /// details in the info text.
        /// </summary>
        public async Task<(bool isSuccess, string info, string username)> IsSignedIn()
        {
            AuthenticationResult authResult = null;
            string username = null;
            try
            {
                var user = await GetUserByPolicy(_clientApp, this.PolicySignUpSignIn);

                authResult = await this._clientApp.AcquireTokenSilent(ApiScopes, user).WithB2CAuthority(Authority).WithForceRefresh(false).ExecuteAsync();

                username = GetUserName(authResult);
            }
            catch (MsalUiRequiredException ex)
            {
                return (false, $"No User Logged In:{Environment.NewLine}{ex}", null);
            }
            catch (Exception ex)
            {
                return (false, $"Error Acquiring Token Silently:{Environment.NewLine}{ex}", null);
            }

            if (authResult != null)
            {
                // On success the info text comes from DisplayBasicTokenInfo and so includes the
                // raw access token.
                return (true, DisplayBasicTokenInfo(authResult), username);
            }

            return (false, "No User Logged In", null);
        }
        /// <summary>
        /// Returns an empty string when no accounts are cached, so callers can tell that case from
        /// a successful sign-out. Each removal updates the cache, which the after-access callback
        /// writes to the file.
        /// </summary>
        public async Task<string> SignOut()
        {
            string result = string.Empty;
            IEnumerable<IAccount> accounts = await _clientApp.GetAccountsAsync();
            if (accounts.Any())
            {
                try
                {
                    foreach (var account in accounts)
                    {
                        await _clientApp.RemoveAsync(account);
                    }
                    result = ($"Successfully signed out.");
                }
                catch (MsalException ex)
                {
                    result = ("Error signing-out user: " + ex.Message);
                }
            }
            return result;
        }

        /// <summary>
        /// Example: with policy "B2C_1_SignIn" and an identifier "abc-b2c_1_signin.xyz", the part
        /// before the first dot ends with "b2c_1_signin", so that account is returned. The first
        /// match wins; null means no match. Only the policy is lowercased, so the identifier must
        /// already be lowercase to match.
        /// </summary>
        private async Task<IAccount> GetUserByPolicy(IPublicClientApplication app, string policy)
        {
            var userAccounts = await app.GetAccountsAsync();

            foreach (var acct in userAccounts)
            {
                // Policy is at the end of accts identifier, before the first dot. Return acct that match policy.
                var acctPolicy = acct.HomeAccountId.Identifier.Split('.')[0];
                if (acctPolicy.EndsWith(policy.ToLower())) return acct;
            }
            return null;
        }

        /// <summary>
        /// Prefers the "emails" claim of the access token; a token that cannot be parsed is
        /// ignored, and the chain falls back to the account user name, home account identifier,
        /// unique id, then a fixed text.
        /// </summary>
        private static string GetUserName(AuthenticationResult authResult)
        {
            string userId = null;
            try
            {
                userId = new JwtSecurityTokenHandler().ReadJwtToken(authResult.AccessToken)
                    .Payload.Claims.FirstOrDefault(claim => claim.Type == "emails")?.Value;
            }
            catch {}

            return userId ?? authResult.Account.Username ??
                           authResult.Account.HomeAccountId?.Identifier ?? authResult.UniqueId ?? "Unknown username";
        }

        /// <summary>
        /// Display basic information contained in the token
        /// </summary>
        private string DisplayBasicTokenInfo(AuthenticationResult authResult)
        {
            // Returns an empty string for a null result; the expiry is converted to local time.
            string result = "";

            // Display Basic Token info if signed-in.
            if (authResult != null)
            {
                result += "Name: " + GetUserName(authResult) + Environment.NewLine;
                
                result += $"Token Expires: {authResult.ExpiresOn.ToLocalTime()}" + Environment.NewLine;
                result += "Access Token: " + authResult.AccessToken + Environment.NewLine;
            }
            return result;
        }

        /// <summary>
        /// Parses the response message in the format:
        /// LogMessages=<br/>Outcome::Payer::FTBH8550::ValidXML <br/>Outcome::Payee::FTBH8550::ValidXML <br/>Info : EventSystem::Pass::System: Saving TransactionId to File Location: D:\SingleTouchQA\Data\Customer\ \Inbox\106443233110.Receipt.xml\106443233110.Receipt__Processed.xml <br/> 
        /// so replace the HTML payer line breaks with /n then remove text up to response message
        /// </summary>
        /// <param name="responseContent"></param>
        /// <returns></returns>
        private string GetFriendlyResponse(string responseContent)
        {
            // Newtonsoft matches JSON names without regard to case, so "logMessages" fills
            // LogMessages. For example "A<br/>B" becomes "A" and "B" on two lines. A body that
            // deserializes to null gives an empty string; invalid JSON or a missing LogMessages
            // lands in the catch, which returns the raw body followed by the exception messages.
            try
            {
                //{"statusCode":200,"logMessages":"LogMessages=<br/>Outcome::Payer::FTBH8550::ValidXML <br/>Outcome::Payee::FTBH8550::ValidXML <br/>Info : EventSystem::Pass::System: Saving TransactionId to File Location: D:\\SingleTouchQA\\Data\\Customer\\ \\Inbox\\106443233110.Receipt.xml\\106443233110.Receipt__Processed.xml <br/> </BR> \r\n %7Bquot%3BResponse%20message%20returned%20from%20the%20SingleTouch%20API%3A%7bquot%3B\r\n","infoMessages":null}

                stpResponse deserializedProduct = JsonConvert.DeserializeObject<stpResponse>(responseContent);
                if (deserializedProduct != null)
                {
                    string strResponseMessage = "Response message returned from the SingleTouch API:";
                    return string.Format("{0}", deserializedProduct.LogMessages.Replace("<br/>", "\n")).Replace(strResponseMessage, "").Trim();
                }
                else
                {
                    return "";
                }

            }
            catch (Exception ex)
            {
                return string.Format("{0} {1} {2}", responseContent, ex.Message, ex.InnerException != null ? ex.InnerException.Message : "[none]");
            }
        }

        /// <summary>
        /// The caller-info parameters are filled at each call site, so the text names the method,
        /// file and line that caught the exception. Up to three levels of inner exception messages
        /// are appended, joined by "; "; deeper levels are dropped.
        /// </summary>
        public static string GetExceptionDetails(Exception ex, [CallerMemberName] string callingMethod = "", [CallerFilePath] string callingFilePath = "", [CallerLineNumber] int callingFileLineNumber = 0)
        {
            string msg = ex.Message;
            string type = ex.GetType().FullName;
            string src = ex.Source;
            string trc = ex.StackTrace;
            string targetName = ex.TargetSite.Name;
            string targetReflect = ex.TargetSite.ReflectedType.Name;

            string innerException = "";
            if (ex.InnerException != null)
            {
                innerException = ex.InnerException.Message;
                if (ex.InnerException.InnerException != null)
                {
                    innerException = innerException + "; " + ex.InnerException.InnerException.Message;
                    if (ex.InnerException.InnerException.InnerException != null)
                    {
                        innerException = innerException + "; " + ex.InnerException.InnerException.InnerException.Message;
                    }
                }
            }

            return String.Format("Exception (Method {0} Line {1} File {2}): ({3}) {4} {5} {6} {7} {8} {9}", callingMethod, callingFileLineNumber,
                callingFilePath, msg, type, src, trc, targetName, targetReflect, innerException);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Static so that all instances, and so all cache files, share one lock.
        /// </summary>
        private static readonly object FileLock = new object();
    }

    /// <summary>
    /// Shape of the send endpoint's JSON body, read only by GetFriendlyResponse, which uses
    /// LogMessages alone.
    /// </summary>
    public class stpResponse
    {
        public int StatusCode { get; set; }
        public string LogMessages { get; set; }
        public string InfoMessages { get; set; }      
    }
    /// <summary>
    /// Shape of the poll endpoint's JSON body; CheckReponse returns Status and Error from it and
    /// ignores StatusCode.
    /// </summary>
    public class pollResponse
    {
        public int StatusCode { get; set; }
        public string Status { get; set; }
        public string Error { get; set; }
    }
}
