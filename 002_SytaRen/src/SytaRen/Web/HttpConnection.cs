/*
 * Sends requests against a fixed root URL, either from an HttpBuilder or from a ready
 * UnityWebRequest, and waits for each one on a coroutine started on the runner's MonoBehaviour.
 * Each tracked request adds a fresh key to activeConnections while it runs and removes it when
 * done, firing opened and closed events with the current count. IsActive therefore reports whether
 * any tracked request is still pending. When a request finishes without being aborted,
 * WaitForRequest wraps it in an HttpResponse, logs a summary, and then invokes the callback; the
 * body is logged only in debug configuration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SytaRen.Utilities.Extensions;
using UnityEngine;
using Zenject;
using UnityEngine.Networking;

namespace SytaRen.Web
{
public class HttpConnection : IHttpConnection
{
    /// <summary>
    /// Used when a builder has no root of its own, and as the new base for raw requests.
    /// </summary>
    private string urlRoot;

    /// <summary>
    /// Holds one key per tracked in-flight request; every access is locked, and its count is sent
    /// with the open and close events.
    /// </summary>
    private List<object> activeConnections;

    [Inject] public EventManager EventManager { private get; set; }
    [Inject] public SytaRen.Services.Configuration Configuration { private get; set; }
    [Inject] public Unity.IUnityRunner Runner { private get; set; }
    [Inject] public DRASATORRaygun DRASATORRaygun { private get; set; }


    public HttpConnection(string urlRoot)
    {
        this.urlRoot = urlRoot;
        activeConnections = new List<object>();
    }

    /// <summary>
    /// Zenject factory whose string argument becomes urlRoot.
    /// </summary>
    public class Factory : PlaceholderFactory<string, HttpConnection> { }

    /// <summary>
    /// Returns as soon as the coroutine starts; the caller can poll Status or call Abort on the
    /// result, and onComplete runs later from the coroutine. The root fallback changes the caller's
    /// builder, because SetURLRoot returns the same instance.
    /// </summary>
    public HttpRequest Send(HttpBuilder builder, Action<HttpResponse> onComplete = null)
    {
        if (!builder.HasURLRoot())
        {
            builder = builder.SetURLRoot(urlRoot);
        }
        
        Debug.Log(builder.ToString());
        
        var request = new HttpRequest(builder.Build());
        // Captured at send time so that warnings logged after the response arrives can show where
        // the request was made.
        request.StackTrace = DRASATORRaygun.ObtainStackTrace(true);

        Runner.GetMono().StartCoroutine(WaitForRequest(request, onComplete, DateTime.Now, builder.ToTrack()));
        
        Debug.Log($"HttpConnection Send result.Status: {request.Status}");
        return request;
    }

    public HttpRequest Send(UnityWebRequest request, Action<HttpResponse> onComplete = null)
    {
        if (!request.url.StartsWith("file:///"))
        {
            request.url = $"{urlRoot}/{GetPath(request.url)}";
        }

        if (Configuration.DEBUG) UnityDebug.LogMethod(request.url, onComplete);

        var result = new HttpRequest(request);
        result.StackTrace = DRASATORRaygun.ObtainStackTrace(true);
        // Raw requests are always tracked.
        Runner.GetMono().StartCoroutine(WaitForRequest(result, onComplete, DateTime.Now, true));
        return result;
    }

    public bool IsActive()
    {
        lock (activeConnections)
        {
            return activeConnections.Count > 0;
        }
    }

    private void RegisterConnection(object key)
    {
        lock (activeConnections)
        {
            activeConnections.Add(key);
            // The event fires inside the lock, so the count it carries matches the list at that
            // moment.
            EventManager.TriggerEvent(global::EventManager.Event.OnServerConnOpened, Runner.GetMono(), activeConnections.Count);
        }
    }

    private void RemoveConnection(object key)
    {
        lock (activeConnections)
        {
            activeConnections.Remove(key);
            EventManager.TriggerEvent(global::EventManager.Event.OnServerConnClosed, Runner.GetMono(), activeConnections.Count);
        }
    }

    private object GetPath(string url)
    {
        // After the scheme prefixes are trimmed, the split happens at the first '/'; for example,
        // "h/a/b" gives ["h","a/b"] and returns "a/b", while a remainder with no '/' is returned
        // whole.
        var path = url.TrimStart("http://").TrimStart("https://").Split(new[] {'/'}, 2, StringSplitOptions.RemoveEmptyEntries);
        if (path.Length > 1)
        {
            return path[1];
        }
        else return path[0];
    }

    private HttpBuilder BasicBuilder(string path)
    {
        return new HttpBuilder().SetURLRoot(urlRoot).SetPath(path);
    }

    private Dictionary<string, string> GetJsonHeaders()
    {
        return new Dictionary<string, string>() {{"Content-Type", "application/json"}};
    }

    private IEnumerator WaitForRequest(HttpRequest request, Action<HttpResponse> onComplete, DateTime startTime, bool toTrack)
    {
        // A new object per request gives a unique identity, so RemoveConnection removes exactly
        // this entry even when several requests are active.
        var key = new object();
        if (toTrack)
        {
            RegisterConnection(key);
        }

        yield return request.Web.SendWebRequest();

        // An aborted request gets no response and no callback, but it is still untracked below.
        if (!request.IsAborted)
        {
            // A connection error is only logged; a response is still built and handed to
            // onComplete.
            if (request.Web.result == UnityWebRequest.Result.ConnectionError)
            {
                Debug.LogWarning(request.Web.error);
                Debug.LogWarning(request.StackTrace);
            }
            try
            {
                var response = new HttpResponse(request.Web);
                if (Configuration.DEBUG)
                {
                    var bodyLog = request.Web.isDone ? response.GetBody() : "LOADING...";
                    var duration = (DateTime.Now - startTime).TotalMilliseconds;
                    var msg =
                        $"HTTP RESPONSE {response.GetResponseCode()} (Time={duration:0.}ms Size={bodyLog?.Length.ToString() ?? "?"}):\n" +
                        $"Request: {request.Web.uri}\n" +
                        $"Headers: {response.GetHeaders().BuildString(kv => $"\"{kv.Key}\": \"{kv.Value}\"", ", ")}\n" +
                        $"Body: {bodyLog.Truncate(5000)}";

                    // Status codes 200–299 are logged as info and all others as warnings.
                    if (response.GetResponseCode() >= 200 && response.GetResponseCode() < 300)
                    {
                        Debug.Log(msg + "\n" + request.StackTrace);
                    }
                    else
                    {
                        Debug.LogWarning(msg + "\n" + request.StackTrace);
                    }
                }
                else
                {
                    var duration = (DateTime.Now - startTime).TotalMilliseconds;
                    var code = response.GetResponseCode();
                     // The size comes from HttpResponse's bytes, which are already decompressed;
                     // it is "?" while the request is not done.
                     var size = request.Web.isDone ? response.GetBodyBytes()?.Length.ToString() ?? "0" : "?";
                    var uri = request.Web.uri;
                    var headers = response.GetHeaders().BuildString(kv => $"\"{kv.Key}\": \"{kv.Value}\"", ", ");
                    var msg =$"HTTP RESPONSE {code} (Time={duration:0.}ms Size={size}):\n" +
                        $"Request: {uri}\n" +
                        $"Headers: {headers}";

                    if (response.GetResponseCode() >= 200 && response.GetResponseCode() < 300)
                    {
                        Debug.Log(msg);
                    }
                    else
                    {
                        Debug.LogWarning(msg);
                    }
                }

                Debug.Log($"WaitForRequest onComplete {onComplete}");
                if (onComplete != null)
                {
                    Debug.Log($"WaitForRequest onComplete()");
                    onComplete(response);
                }
            }
            catch (Exception e)
            {
                // Untracks before rethrowing, because the throw ends the coroutine and the removal
                // below would not run.
                Exception wrappedException = new Exception("Exception on: " + request.Web.uri.ToString(), e);
                Debug.LogException(wrappedException);
                if (toTrack) RemoveConnection(key);
                throw wrappedException;
            }
        }
        
        if (toTrack)
        {
            RemoveConnection(key);
        }
        
        yield return 0;
    }
}
}
