/*
 * Wraps HTTP access to the server API: every call builds a fresh HttpClient from the current base
 * address and bearer token, sends the request and turns the response into a value, a ResultMessage
 * or a file. Request bodies are JSON via Newtonsoft; responses are JSON, or byte payloads decoded
 * by a serializer picked with Utils.GetSerializer. Tokens come from UserTokenService, with one
 * retry on 401 for plain GETs and an up-front token request in GetResultMessageAsync. Large
 * results go through DownloadFile to a temp file, which ProcessFromDownload and GetFromDownload
 * then decode item by item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Yummy.Central;
using GalviVan.App;
using Yummy.Logging;
using Yummy.Serialisation;
using Yummy.Types;

namespace GalviVan;

public class YummyWebApiClient
{
    /// <summary>
    /// Replaced by UpdateBaseAddress; each request reads it when building its HttpClient, so a
    /// change applies from the next call on.
    /// </summary>
    private Uri baseAddress;
    private readonly ILoggerFacade logger;
    private readonly IMessageStream messageStream;
    private readonly UserTokenService tokenService;
    /// <summary>
    /// Only PostWithoutFluff pushes onto this; the other methods report connection trouble by
    /// throwing, logging, sending InternetStateMessage on the message stream or returning a failed
    /// result.
    /// </summary>
    private Subject<ApiStateMessage> stateSubject=new();
    private const int DefaultGetTimeout = 30; // seconds
    private const int DefaultPostTimeout = 10; // seconds
    // Tuple results (such as a command's status) travel as fields.
    private static readonly System.Text.Json.JsonSerializerOptions StjOptions = new(System.Text.Json.JsonSerializerDefaults.Web) { IncludeFields = true };

    /// <summary>
    /// All four dependencies are required; a null throws ArgumentNullException at construction
    /// rather than at the first request.
    /// </summary>
    public YummyWebApiClient(Uri baseAddress, ILoggerFacade logger, IMessageStream messageStream, UserTokenService tokenService )
    {
        this.baseAddress = baseAddress ?? throw new ArgumentNullException(nameof(baseAddress));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        this.messageStream = messageStream?? throw new ArgumentNullException(nameof(messageStream));
        this.tokenService = tokenService?? throw new ArgumentNullException(nameof(tokenService));
    }
        
    /// <summary>
    /// Read-only view of the subject, so subscribers can observe states but not publish them.
    /// </summary>
    public IObservable<ApiStateMessage> StateChanged => stateSubject.AsObservable(); 
 

     /// <summary>
     /// Posts JSON and reduces the outcome to a bool, publishing the reason on StateChanged: a
     /// transport failure gives NetworkError, a cancelled task Timeout, a non-success status
     /// ServerError with the reason phrase, and success Good. No timeout is set here, so the
     /// HttpClient default applies, and the response body is ignored.
     /// </summary>
     public async Task<bool> PostWithoutFluff<T>(T subject, string path)
    {
        using var client = CreateHttpClient(baseAddress, tokenService.GetToken);
        var content = new StringContent(JsonConvert.SerializeObject(subject, Utils.JsonSettings), Encoding.UTF8, "application/json");
        HttpResponseMessage response = null;
        try
        {
            response = await client.PostAsync(path,content);
        }
        catch (HttpRequestException exception)
        {
            stateSubject.OnNext(new ApiStateMessage(ApiStatusCode.NetworkError, exception.Message));
            return false;
        }
        catch (TaskCanceledException exception)
        {
            stateSubject.OnNext(new ApiStateMessage(ApiStatusCode.Timeout, exception.Message));
            return false;
        }
        

        if (response.IsSuccessStatusCode)
        {
            stateSubject.OnNext(new ApiStateMessage(ApiStatusCode.Good,""));
            return true;
        }
        stateSubject.OnNext(new ApiStateMessage(ApiStatusCode.ServerError, response.ReasonPhrase));
        return false;
    }

    /// <summary>
    /// Fetches a new token, puts it on the same client's Authorization header and repeats the GET.
    /// If the service still has no token, the first response is handed back unchanged, so the
    /// caller falls through to its normal failure handling.
    /// </summary>
    private static async Task<HttpResponseMessage?> RetryWithFreshTokenAsync(HttpResponseMessage firstResponse, HttpClient client, string path, UserTokenService tokenService)
    {
        await tokenService.RequestTokenAsync();
        HttpResponseMessage? response;
        var newToken = tokenService.GetToken();
        if (newToken != null)
        {
            client.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Bearer", newToken);
            response = await client.GetAsync(path);
        }
        else
        {
            response = firstResponse;
        }
        return response;
    }
    /// <summary>
    /// Plain GET with Newtonsoft JSON decoding. The token is read before the request so that a 400
    /// sent without any token is treated like a 401: both trigger one retry with a fresh token. A
    /// decode error is logged and yields default(T); a non-success status is logged with the full
    /// URL and then thrown as HttpRequestException by EnsureSuccessStatusCode.
    /// </summary>
    public async Task<T?> GetAsync<T>(string path, int timeoutSeconds=DefaultGetTimeout)
    {
        using var client = CreateHttpClient(baseAddress, tokenService.GetToken);
        client.Timeout = TimeSpan.FromSeconds(timeoutSeconds);
        var token= tokenService.GetToken();
        HttpResponseMessage response;

        try
        {
            response = await client.GetAsync(path);
        }
        catch (Exception exception)
        {
            logger.Error(exception);
            throw exception;
        }

        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized || (token==null && response.StatusCode == System.Net.HttpStatusCode.BadRequest))
        {
            var r=await RetryWithFreshTokenAsync(response, client, path, tokenService);
            if (r != null)
                response = r;
        }

        if (response.IsSuccessStatusCode)
        {
            var content = await response.Content.ReadAsStringAsync(); 
            if (content != null)
            { 
                T? result;
                try
                {
                    result = JsonConvert.DeserializeObject<T>(content, Utils.JsonSettings);
                }
                catch (Exception exception)
                {
                    logger.LogError("Problem deserialising at {0}. Content={1}. Error={2}", path, content, exception);
                    return default;
                }

                return result;
            }
        }
        logger.Log(response.ReasonPhrase, Category.Exception, Priority.High);
        var debugPath = client.BaseAddress.AbsoluteUri + path;
        logger.Log(debugPath, Category.Debug, Priority.High);
        response.EnsureSuccessStatusCode();
        // Reached only when the status was a success but the content read as null.
        throw new Exception();
    }
    
    /// <summary>
    /// Non-default methods fetch the body through the JSON overload as a byte array and hand those
    /// bytes to the serializer from Utils.GetSerializer; Default skips that second step.
    /// </summary>
    public async Task<T?> GetAsync<T>(string path, SerializationMethod serializationMethod, int timeoutSeconds=DefaultGetTimeout)
    {
        if (serializationMethod == SerializationMethod.Default)
        {
            return await GetAsync<T>(path, timeoutSeconds);
        }

        var bytes = await GetAsync<byte[]>(path, timeoutSeconds);
        var serializer = Utils.GetSerializer(serializationMethod);
        return serializer.Deserialize<T>(bytes);
    }

    /// <summary>
    /// Shorthand for the JSON-only form of the overload below.
    /// </summary>
    public Task<ResultMessage<T>> GetExpectResultMessageAsync<T>(string path, int timeoutSeconds=DefaultGetTimeout) =>
        GetExpectResultMessageAsync<T>(path, SerializationMethod.Default, timeoutSeconds);

    /// <summary>
    /// Like GetAsync but turns every exception into a failed ResultMessage instead of throwing. In
    /// the byte path, a success with a null payload becomes an empty array with message "no
    /// records", so the serializer gets empty input rather than null.
    /// </summary>
    public async Task<ResultMessage<T>> GetExpectResultMessageAsync<T>(string path, SerializationMethod serializationMethod, int timeoutSeconds=DefaultGetTimeout)
    {
        try
        {
            if (serializationMethod==SerializationMethod.Default)
                return await GetAsync<ResultMessage<T>>(path, timeoutSeconds);
            
            var result = await GetAsync<ResultMessage<byte[]>>(path, timeoutSeconds);
            if (result.Success && result.Result == null)
            {
                result = ResultMessage<byte[]>.Succeed(Array.Empty<byte>(),"no records");
            }
            if (result.Success && result.Result != null)
            {
                var serializer = Utils.GetSerializer(serializationMethod);
                return ResultMessage<T>.Succeed(serializer.Deserialize<T>(result.Result), result.Message);    
            }
            return ResultMessage<T>.Fail(result.Message);
        }
        catch (HttpRequestException e)
        {
            logger.Info($"API: {path} HTTP ERROR: {e.Message}; INNER: {e.InnerException?.Message}");
            return ResultMessage<T>.Fail("Could not connect");
        }
        catch (Exception e) when (e.GetType().FullName=="Java.Net.UnknownHostException")
        {
            logger.Info($"API: {path} HTTP ERROR: {e.Message}; INNER: {e.InnerException?.Message}");
            return ResultMessage<T>.Fail("Could not connect");
        }
        catch (Exception exception)
        {
            return ResultMessage<T>.Fail(exception.Message);
        }      
    }
    /// <summary>
    /// Byte-based counterpart of the JSON overload: the server's ResultMessage carries a byte array
    /// that is decoded with the chosen serializer. Unlike GetExpectResultMessageAsync, a success
    /// with a null array is passed to the serializer as it is.
    /// </summary>
    public async Task<ResultMessage<T>> GetResultMessageAsync<T>(string path, SerializationMethod serializationMethod, int timeoutSeconds=DefaultGetTimeout)
    {
        if (serializationMethod == SerializationMethod.Default)
        {
            return await GetResultMessageAsync<T>(path, timeoutSeconds);
        }

        var result=await GetResultMessageAsync<byte[]>(path,timeoutSeconds);
        if (result.Success)
        {
            var serializer = Utils.GetSerializer(serializationMethod);
            return ResultMessage<T>.Succeed(serializer.Deserialize<T>(result.Result), result.Message);    
        }
        return ResultMessage<T>.Fail(result.Message);

    }
        
    /// <summary>
    /// Makes sure a token is held before sending: if none is, one is requested, and if that still
    /// yields none the thrown exception is caught below and returned as a failed result with its
    /// text. The body is decoded with System.Text.Json using StjOptions, not Newtonsoft as
    /// elsewhere.
    /// </summary>
    public async Task<ResultMessage<T>> GetResultMessageAsync<T>(string path, int timeoutSeconds=DefaultGetTimeout)
    {
        try
        {
            using var client = CreateHttpClient(baseAddress,tokenService.GetToken );
            {
                client.Timeout = TimeSpan.FromSeconds(timeoutSeconds);
                var token = tokenService.GetToken();
                if (string.IsNullOrEmpty(token))
                {
                    await tokenService.RequestTokenAsync();
                    var newToken = tokenService.GetToken();
                    
                    if (!string.IsNullOrEmpty(newToken))
                    {
                        client.DefaultRequestHeaders.Authorization =
                            new AuthenticationHeaderValue("Bearer", newToken);
                    }
                    else
                    {
                        throw new Exception("Could not get authentication token, cannot send messages to server.");
                    }
                }

                // The first timed span covers the request including buffering the body, the second
                // only the JSON decoding; both go to the debug log.
                var startTime = DateTime.Now;
                var response = await client.GetAsync(path);
                var timeToGetContent = DateTime.Now;
                if (response.IsSuccessStatusCode)
                {

                    var content = await response.Content.ReadFromJsonAsync<ResultMessage<T>>(StjOptions);
                    var timeToDeserialise=DateTime.Now;
                    var getContentTime=timeToGetContent-startTime;
                    var deserTime = timeToDeserialise - timeToGetContent;
                    logger.Debug($"http get took {getContentTime.TotalMilliseconds} ms to get content and {deserTime.TotalMilliseconds} ms to deserialize");
                    return content;

                }

                logger.Log(response.ReasonPhrase, Category.Exception, Priority.High);
                var debugPath = client.BaseAddress.AbsoluteUri + path;
                logger.Log(debugPath, Category.Debug, Priority.High);
                // A non-success status becomes a failure carrying the reason phrase, after the
                // phrase and the full URL are logged.
                return ResultMessage<T>.Fail(response.ReasonPhrase);

            }
        }
        catch (HttpRequestException e)
        {
            logger.Info($"API: {path} HTTP ERROR: {e.Message}; INNER: {e.InnerException?.Message}");
            return ResultMessage<T>.Fail("Could not connect");
        }
        catch (Exception e) when (e.GetType().FullName=="Java.Net.UnknownHostException")
        {
            logger.Info($"API: {path} HTTP ERROR: {e.Message}; INNER: {e.InnerException?.Message}");
            return ResultMessage<T>.Fail("Could not connect");
        }
        catch (Exception e1)
        {
            logger.Error(e1);
            return ResultMessage<T>.Fail(e1.Message);
        }
    }
    /// <summary>
    /// Same as the overload below with no cancellation token.
    /// </summary>
    public Task<ResultMessage> PostAsync<T>(string path, T content, int timeoutSeconds=DefaultPostTimeout)
    {
        return PostAsync<T>(path, content, CancellationToken.None, timeoutSeconds);
    }
    /// <summary>
    /// Sends content as Newtonsoft JSON. Any exception from the send, including a timeout or
    /// cancellation, is announced as InternetStateMessage(false) on the message stream, logged, and
    /// returned as a failure. On success the raw response body becomes the result's message.
    /// </summary>
    public async Task<ResultMessage> PostAsync<T>(string path, T content, CancellationToken cancellationToken, int timeoutSeconds=DefaultPostTimeout)
    {
        using var client = CreateHttpClient(baseAddress, tokenService.GetToken);
        client.Timeout = TimeSpan.FromSeconds(timeoutSeconds);
        var stringContent = new StringContent(JsonConvert.SerializeObject(content, Utils.JsonSettings), Encoding.UTF8, "application/json");
        HttpResponseMessage response;
        try
        {
            response = await client.PostAsync(path, stringContent,cancellationToken);
        }
        catch (Exception ex)
        {
            await messageStream.SendAsync(new InternetStateMessage(false,ex.Message));
            logger.Error(ex);
            return new ResultMessage(false, ex.Message);
        }
        if (response.IsSuccessStatusCode)
        {
            logger.Debug("wepapiclient success info");
            var content1 = await response.Content.ReadAsStringAsync();
            return new ResultMessage(true, content1);
        }
        // The error body is tried as a serialised Exception to extract its message; if that parse
        // fails the message stays null and the result reads, for example, "Internal Server Error:
        // " with nothing after the colon.
        string? message = null;
        try
        {
            var innerException = JsonConvert.DeserializeObject<System.Exception>(await response.Content.ReadAsStringAsync());
            message = innerException.Message;
        }
        catch {}

        logger.Warn("{0} {1}", response.ReasonPhrase, message);
        
        
        var debugPath = client.BaseAddress.AbsoluteUri + path;
        logger.Log(debugPath, Category.Debug, Priority.High);
        return new ResultMessage(false, response.ReasonPhrase+": " + message);
    }

    /// <summary>
    /// Like PostAsync but expects the server to reply with a ResultMessage in JSON and returns that
    /// object itself; a transport error is announced on the message stream but not logged.
    /// </summary>
    public async Task<ResultMessage> PostExpectResultMessageAsync<T>(string path, T content,  int timeoutSeconds=DefaultPostTimeout)
    {
        using var client = CreateHttpClient(baseAddress,tokenService.GetToken );
        client.Timeout = TimeSpan.FromSeconds(timeoutSeconds);
        var stringContent = new StringContent(JsonConvert.SerializeObject(content, Utils.JsonSettings), Encoding.UTF8, "application/json");
        HttpResponseMessage response;
        try
        {
            response = await client.PostAsync(path, stringContent);
        }
        catch (Exception ex)
        {
            await messageStream.SendAsync(new InternetStateMessage(false,ex.Message));
            return ResultMessage.Fail(ex.Message);
        }
        if (response.IsSuccessStatusCode)
        {
            var result = await response.Content.ReadAsStringAsync();
            if (result != null)
            { 
                return JsonConvert.DeserializeObject<ResultMessage>(result, Utils.JsonSettings);
            }
            return ResultMessage.Fail(result);
        }

        logger.Log(response.ReasonPhrase, Category.Info, Priority.High);
        var debugPath = client.BaseAddress.AbsoluteUri + path;
        logger.Log(debugPath, Category.Debug, Priority.High);

        return ResultMessage.Fail(response.ReasonPhrase);
    }
    /// <summary>
    /// Post that expects a ResultMessage&lt;TResult&gt; back. Default decodes it straight from
    /// JSON; Binary decodes a ResultMessage&lt;byte[]&gt; and runs the bytes through the
    /// serializer, mapping a successful null payload to an empty array first. Any other method
    /// falls through to the failure return below with the response's reason phrase.
    /// </summary>
    public async Task<ResultMessage<TResult>> PostAsync<T,TResult>(string path, T content, SerializationMethod serializationMethod=SerializationMethod.Default, int timeoutSeconds=DefaultPostTimeout)
    {
        using var client = CreateHttpClient(baseAddress, tokenService.GetToken);
        client.Timeout = TimeSpan.FromSeconds(timeoutSeconds);
        var stringContent = new StringContent(JsonConvert.SerializeObject(content, Utils.JsonSettings), Encoding.UTF8, "application/json");
        HttpResponseMessage response;
        try
        {
            response = await client.PostAsync(path, stringContent);
        }
        catch (Exception ex)
        {
            await messageStream.SendAsync(new InternetStateMessage(false,ex.Message));
            return ResultMessage<TResult>.Fail(ex.Message);
        }
        if (response.IsSuccessStatusCode)
        {
            var result = await response.Content.ReadAsStringAsync();
            if (result == null)
            { 
                return ResultMessage<TResult>.Fail("no response");
            }

            if (serializationMethod == SerializationMethod.Default)
            {
                return JsonConvert.DeserializeObject<ResultMessage<TResult>>(result, Utils.JsonSettings);
            }

            if (serializationMethod == SerializationMethod.Binary)
            {
                var serialised=JsonConvert.DeserializeObject<ResultMessage<byte[]>>(result, Utils.JsonSettings);

                if (serialised.Success && serialised.Result == null)
                {
                    serialised = ResultMessage<byte[]>.Succeed(Array.Empty<byte>(), "no records");
                }
                if (serialised.Success && serialised.Result!=null)
                {
                    var serializer = Utils.GetSerializer(serializationMethod);
                    return ResultMessage<TResult>.Succeed(serializer.Deserialize<TResult>(serialised.Result), serialised.Message);
                }
                return ResultMessage<TResult>.Fail(serialised.Message);
            }
        }

        logger.Error(path + " " + response.ReasonPhrase);
        return ResultMessage<TResult>.Fail(response.ReasonPhrase);
    }

    /// <summary>
    /// Streams a GET response body into a new temp file and returns the file's path as the success
    /// message, leaving the file for the caller. ResponseHeadersRead makes the call return once
    /// headers arrive, so the body is copied in 8 KB chunks with progress instead of being buffered
    /// in memory first.
    /// </summary>
    public async Task<ResultMessage> DownloadFile(string path, CancellationToken token, IProgress<double> progress)
    {
        using var client = CreateHttpClient(baseAddress, tokenService.GetToken );

        var response = await client.GetAsync(path, HttpCompletionOption.ResponseHeadersRead, token);
        // Only the path part of the base address is used, so the failure message shows no host.
        var debugPath = Path.Combine(client.BaseAddress.AbsolutePath, path);

        if (!response.IsSuccessStatusCode)
        {
            return ResultMessage.Fail("Failed at url: " + debugPath + ", "+response.ReasonPhrase);
        }

        // 204 is checked after the success test because it counts as a success status;
        // ProcessFromDownload and GetFromDownload turn this "No content" failure into an empty
        // success.
        if (response.StatusCode == System.Net.HttpStatusCode.NoContent)
        {
            return ResultMessage.Fail("No content");
        }

        long? contentLength = response.Content.Headers.ContentLength;

        // Without a Content-Length header total is -1 and progress is never reported.
        var total = contentLength.HasValue ? contentLength.Value : -1;
        var canReportProgress = total != -1 && progress != null;

        using var contentStream = await response.Content.ReadAsStreamAsync();
        var tempFileName = Path.GetTempFileName();
        using Stream fileStream = new FileStream(tempFileName, FileMode.Create, FileAccess.Write, FileShare.None, 8192,
            useAsync: true);
        {
            try
            {
                var totalRead = 0L;
                var totalReads = 0L;
                var buffer = new byte[8192];
                var isMoreToRead = true;

                do
                {
                    // Cancellation thrown here or by ReadAsync is caught below and returned as a
                    // failure rather than propagated; the partly written temp file remains on
                    // disk.
                    token.ThrowIfCancellationRequested();

                    var read = await contentStream.ReadAsync(buffer, 0, buffer.Length, token);

                    if (read == 0)
                    {
                        isMoreToRead = false;
                    }
                    else
                    {
                        await fileStream.WriteAsync(buffer, 0, read);

                        totalRead += read;
                        totalReads += 1;

                        // With full 8192-byte reads, 2000 reads is about 16.4 MB between log
                        // lines.
                        if (totalReads % 2000 == 0)
                        {
                            logger.Debug(string.Format("total bytes downloaded so far: {0:n0}", totalRead));
                        }

                        if (canReportProgress)
                        {
                            // Percent of the declared length, e.g. 16384 of 65536 bytes reports
                            // 25.
                            progress.Report((totalRead * 1d) / (total * 1d) * 100);
                        }
                    }
                } while (isMoreToRead);
            }
            catch (Exception exception)
            {
                logger.Error(exception);
                return ResultMessage.Fail(exception.Message);
            }
        }

        return ResultMessage.Succeed(tempFileName);
    }

    /// <summary>
    /// Downloads to a temp file, then reads consecutive serialised items from it and feeds them to
    /// processor in batches of batchSize. An item that fails to deserialise is logged and skipped,
    /// the overall result becomes a failure naming the last such item, and later items are still
    /// processed. A 204 response counts as success.
    /// </summary>
    public async Task<ResultMessage> ProcessFromDownload<T>(string path, SerializationMethod method, Func<IEnumerable<T>, Task> processor , CancellationToken token, IProgress<double>? progress = null, int batchSize=10)
    {
        var startTime = DateTime.Now;
        /* in this first method we'll download the whole thing to a flat file. this will give
         * clock time for the server to finish processing and for us to download to file
         * at this point, we'll have some transfer time via the network
         */
        var r = await DownloadFile(path, token, progress);
        var tsNetwork = DateTime.Now - startTime;
        logger.Debug("took {0:N3} seconds to download {1} to file",tsNetwork.TotalSeconds,typeof(T).Name);
        if (!r.Success && r.Message == "No content")
        {
            return ResultMessage.Succeed(r.Message);
        }
        if (!r.Success)
        {
            return ResultMessage.Fail(r.Message);
        }
        var serializer = Utils.GetSerializer(method);
        // Item numbers in error messages are 1-based and count failed items too.
        var itemCount = 1;
        var message = "OK";

        // DeleteOnClose removes the temp file written by DownloadFile once this stream is
        // disposed, whether processing succeeded or not.
        using (var stream = new FileStream(r.Message, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.DeleteOnClose))
        {
            var position = 0L;
                try
                {
                    // batch updates and posts; thus, the new IEnumerable
                    var batch = new List<T>();
                    // Reading stops once at most one byte remains, so a single trailing byte is
                    // never read as an item.
                    while (stream.Position < stream.Length-1)
                    {
                        token.ThrowIfCancellationRequested();
                        position = stream.Position;
                        try
                        {
                            var item = serializer.Deserialize<T>(stream);
                            batch.Add(item);
                        }
                        catch (Exception e)
                        {
                            message=
                                $"sz error for {typeof(T).Name} item {itemCount} position {position}";
                            logger.Error(message);
                            logger.Error(e);
                        }

                        // The same list instance is passed each time and cleared after the
                        // processor returns, so a processor must copy anything it wants to keep.
                        if (batch.Count == batchSize)
                        {
                            await processor.Invoke(batch);
                            batch.Clear();
                        }

                        itemCount++;
                    }

                    // Flushes the remaining items; this call also happens when the batch is empty,
                    // e.g. 20 items with batchSize 10 end with an empty final call.
                    await processor.Invoke(batch);
                }
                catch (Exception e)
                {
                    logger.Error(e);
                    return ResultMessage.Fail(e.Message);
                }            
        }
        if (message == "OK")
        {
            return ResultMessage.Succeed(message);
        }
        return ResultMessage.Fail(message);
    }
    
    /// <summary>
    /// Same download and decode as ProcessFromDownload but collects every item into one list; any
    /// decode error or cancellation fails the whole call and discards what was read, while a 204
    /// yields an empty success.
    /// </summary>
    public async Task<ResultMessage<IEnumerable<T>>> GetFromDownload<T>(string path, SerializationMethod method, IProgress<double> progress, CancellationToken token)
    {
        var r = await DownloadFile(path, token, progress);
        if (!r.Success && r.Message == "No content")
        {
            return ResultMessage<IEnumerable<T>>.Succeed(Array.Empty<T>(), r.Message);
        }
        if (!r.Success)
        {
            return ResultMessage<IEnumerable<T>>.Fail(r.Message);
        }
        var serializer = Utils.GetSerializer(method);
        var newRows = new List<T>();
        using (var stream = new FileStream(r.Message, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.DeleteOnClose))
        {
                try
                {
                    while (stream.Position < stream.Length-1)
                    {
                        token.ThrowIfCancellationRequested();
                        var item = serializer.Deserialize<T>(stream);
                        newRows.Add(item);
                    }
                }
                catch (Exception e)
                {
                    logger.Error(e);
                    return ResultMessage<IEnumerable<T>>.Fail( e.Message);
                }            
        }

        return ResultMessage<IEnumerable<T>>.Succeed(newRows,"");
    }

    /// <summary>
    /// Clearing all default headers also drops the bearer token the inner call added, so this
    /// client sends only the given Accept header.
    /// </summary>
    public HttpClient CreateHttpClient(MediaTypeWithQualityHeaderValue accept)
    {
        var client = CreateHttpClient(baseAddress, tokenService.GetToken);
        client.DefaultRequestHeaders.Clear();
        client.DefaultRequestHeaders.Accept.Add(accept);
        return client;
    }

    /// <summary>
    /// Compares against the original string of the current address and does nothing if it matches;
    /// an unparseable address returns a failure and keeps the old one.
    /// </summary>
    public async Task<ResultMessage> UpdateBaseAddress(Connections connections)
    {
        if (connections.ApiFarm== baseAddress.OriginalString)
            return ResultMessage.EmptySuccess;
        try
        {
            baseAddress =new Uri(connections.ApiFarm);
        }
        catch (Exception e)
        { 
            return ResultMessage.Fail(e.Message); 
        }
                
        return ResultMessage.EmptySuccess; 
    }

    /// <summary>
    /// Every call returns a new HttpClient that the caller must dispose; the token is read once at
    /// creation, and a null token leaves out the Authorization header.
    /// </summary>
    public static HttpClient CreateHttpClient(Uri baseAddress, Func<string> tokenRetriever)
    {
        var mediaTypeWithQualityHeaderValue = new MediaTypeWithQualityHeaderValue("application/json");
        return CreateHttpClient(baseAddress, tokenRetriever, mediaTypeWithQualityHeaderValue);
    }
    public static HttpClient CreateHttpClient(Uri baseAddress, Func<string> tokenRetriever, MediaTypeWithQualityHeaderValue acceptHeader)
    {
        var client = new HttpClient();
        client.BaseAddress = baseAddress;
        client.DefaultRequestHeaders.Accept.Clear();
        client.DefaultRequestHeaders.Accept.Add(acceptHeader);
        var token = tokenRetriever();
        if (token != null)
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return client;
    }

    /// <summary>
    /// Returns the pair in form encoding, e.g. key "q" and value "a b&amp;c" give "q=a+b%26c".
    /// Blocks the calling thread on the async read.
    /// </summary>
    public static string UrlEncode(string key, string value)
    {
        string result;
        using (var content = new FormUrlEncodedContent(new[]
               {
                   new KeyValuePair<string, string>(key, value)
               }))
        {
            result = content.ReadAsStringAsync().Result;
        }

        return result;
    }
}
