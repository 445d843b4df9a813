/*
 * Obtains an API access token with the password grant and keeps it in the config store.
 * Credentials come from SetCredentials or, failing that, from the config store. RequestTokenAsync
 * posts them as a form, saves the returned access_token through SetToken, and records the outcome
 * in ApiStatus. GetToken then reads back whatever the last successful request saved.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Yummy.App;
using Yummy.Logging;
using Yummy.Types;

namespace GalviVan.App
{
    public class UserTokenService
    {
        private readonly IAppConfig userConfig;
        private string username = null;
        private string password = null;
        private Uri tokenUri = null;
        private readonly ILoggerFacade logger;
        /// <summary>
        /// Built once in the constructor as token- plus the token URI host, so tokens for different
        /// hosts live under separate config keys.
        /// </summary>
        private string tokenKey;

        public UserTokenService(IAppConfig userConfig, Uri tokenUri, ILoggerFacade logger)
        {           
            // All three arguments are required; a null throws ArgumentNullException.
            this.userConfig = userConfig ?? throw new ArgumentNullException();
            this.tokenUri = tokenUri ?? throw new ArgumentNullException();
            this.logger = logger ?? throw new ArgumentNullException();
            tokenKey = "token-" + tokenUri.Host;
        }

        /// <summary>
        /// Only RequestTokenAsync sets this, and it does so on every return path, so the value
        /// reflects the most recent request.
        /// </summary>
        public ApiStatusCode ApiStatus { get; private set; }

        /// <summary>
        /// Retrieve our authorisation token from config store
        /// </summary>
        public string GetToken()
        {
            return userConfig.Get(tokenKey);
        }

        /// <summary>
        /// Save our authorisation token in config store
        /// </summary>
        public async Task<bool> SetToken(string token)
        {
            // The store is saved only when Set reports true, and that same flag is returned.
            bool wasSet = userConfig.Set(tokenKey, token);
            if(wasSet)
            {                
                await userConfig.Save();                
            }            
            return wasSet;
        }

        /// <summary>
        /// Sets our Username and Password for authentication requests, 
        /// </summary>
        public void SetCredentials(string username, string password, bool rememberPassword)
        {            
            // The fields are set first so that a following RequestTokenAsync uses these values
            // directly. The password is written to the store only when rememberPassword is true.
            this.username = username;
            this.password = password;            
            userConfig.Set("username", username);
            if(rememberPassword) userConfig.Set("password", password);       
        }

       
        /// <summary>
        /// Retrieve username and password from config store
        /// </summary>
        public (string, string) GetSavedCredentials()
        {            
            return (userConfig.Get("username"), userConfig.Get("password"));            
        }

        /// <summary>
        /// Request for a new token using our username / password credentials
        /// will set the ApiStatus property
        /// </summary>
        public async Task<ResultMessage> RequestTokenAsync()
        {
            // Stored credentials are loaded only when no username is held in memory, so values
            // given to SetCredentials take precedence.
            if (username == null) (username, password) = GetSavedCredentials();

            // A missing username or password fails at once as Unauthorised, without any network
            // call.
            if (username == null || password == null)
            {
                ApiStatus = ApiStatusCode.Unauthorised;
                return ResultMessage.Fail("username or password is empty");
            }

            using (var client = new HttpClient())
            {
                var request = new HttpRequestMessage(HttpMethod.Post, tokenUri);
               
                // Very basic, no PKCE or nonce, we assume full flexibility is not required.
                request.Content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["grant_type"] = "password",
                    ["username"] = username,
                    ["password"] = password,
                    ["client_id"] = "fms-app",
                    ["scope"] = "email profile roles offline_access farm_api worker_api"
                });

                HttpResponseMessage response = null;
                
                try
                {                    
                    // Failures are mapped by exception type: HttpRequestException becomes
                    // NetworkError, TaskCanceledException (which HttpClient raises on timeout)
                    // becomes Timeout, and anything else becomes Unknown. The general catch must
                    // stay last because C# rejects a derived catch after it.
                    response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                } catch(HttpRequestException httpEx)
                {
                    ApiStatus = ApiStatusCode.NetworkError;
                    var errorMessage = "Network error. " + httpEx.Message;
                    // The inner exception's message, when present, is appended after a semicolon,
                    // so both levels reach the log and the returned failure.
                    if(httpEx.InnerException != null) errorMessage += "; " + httpEx.InnerException.Message;
                    logger.Log(errorMessage, Category.Exception, Priority.High);
                    logger.Debug(httpEx.ToString());
                    var u = request.RequestUri.AbsoluteUri;                    
                    logger.Log(u, Category.Debug, Priority.High);
                    return ResultMessage.Fail(errorMessage);
                }
                catch(TaskCanceledException tcanceledEx)
                {
                    ApiStatus = ApiStatusCode.Timeout;
                    var errorMessage = "Authorisation request has timed out. " + tcanceledEx.Message;                 
                    logger.Log(errorMessage, Category.Exception, Priority.High);                 
                    var u = request.RequestUri.AbsoluteUri;
                    logger.Log(u, Category.Debug, Priority.High);
                    return ResultMessage.Fail(errorMessage);
                }
                catch(Exception ex)
                {
                    ApiStatus = ApiStatusCode.Unknown;
                    var errorMessage = "Unknown error, here is what happened: " + ex.Message;                 
                    logger.Log(errorMessage, Category.Exception, Priority.High);
                    var u = request.RequestUri.AbsoluteUri;
                    logger.Log(u, Category.Debug, Priority.High);
                    return ResultMessage.Fail(errorMessage);
                }
                                
                if (response.IsSuccessStatusCode)
                {
                    ApiStatus = ApiStatusCode.Good;
                    // Read tokens         
                    var msg = await response.Content.ReadAsStringAsync();
                    // The body is read as a flat string map and only access_token is stored; any
                    // other fields in the reply are ignored.
                    var token = JsonConvert.DeserializeObject<Dictionary<string,string>>(msg);                    
                    await SetToken(token["access_token"]);                    
                    return ResultMessage.Succeed("Login successful");
                } else
                {
                    // Some bad mojo happened, work out the API status and then inform the user of the problem
                    if(response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // A 401 maps to Unauthorised; any other non-success status, including
                        // other 4xx codes, counts as ServerError.
                        ApiStatus = ApiStatusCode.Unauthorised;                   
                    } else
                    {
                        ApiStatus = ApiStatusCode.ServerError;                        
                    }
                    // The reason phrase is the fallback message. It is replaced by
                    // error_description when the body parses as a string map containing that key,
                    // and any read or parse failure is swallowed so the fallback stands.
                    string msg = response.ReasonPhrase;
                    try
                    { 
                         var content = await response.Content.ReadAsStringAsync();
                         var d = JsonConvert.DeserializeObject<Dictionary<string, string>>(content);                            
                         if(d != null && d.ContainsKey("error_description"))
                         { 
                            msg = d["error_description"];
                         }                        
                    }catch
                    {                        
                    }
                    logger.Log(msg, Category.Exception, Priority.High);                     
                    // This branch logs only the URI path, whereas the exception branches log the
                    // full URI.
                    var u = request.RequestUri.AbsolutePath;
                    logger.Log(u, Category.Debug, Priority.High);                    
                    return ResultMessage.Fail(msg);
                }                
            }


        }
    }
}
