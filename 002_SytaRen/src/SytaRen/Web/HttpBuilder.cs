/*
 * Collects the parts of an HTTP request through chainable setters and turns them into a
 * UnityWebRequest in Build. The parts are a root URL, a path, query parameters, headers, form
 * fields and a raw body. Text bodies and file bytes share one byte array, so SetBody, SetJsonBody
 * and AddFileToBody each replace what was set before. Build sends a form POST when any form field
 * exists, a raw-body request when there is a body or an explicit non-GET method, and a GET
 * otherwise, then copies every header onto the request. The JSON attributes let the builder itself
 * be serialized, and ToString masks Authorization headers and password form fields for logging.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SytaRen.Utilities.Extensions;
using Newtonsoft.Json;
using UnityEngine;
using Zenject;
using UnityEngine.Networking;

namespace SytaRen.Web
{
public class HttpBuilder
{
    /// <summary>
    /// Placeholder that ToString prints instead of Authorization header values and password form
    /// values.
    /// </summary>
    private static readonly string REDACTED = "[***REDACTED***]";

    /// <summary>
    /// Filled by Zenject when the builder comes from Factory; SetJsonBody uses these settings
    /// unless explicitType is requested.
    /// </summary>
    [Inject] public JsonSerializerSettings JsonSettings { private get; set; }

    [JsonProperty(PropertyName = "url_root")] public string UrlRoot { get; set; }
    [JsonProperty(PropertyName = "url_path")] private string Path { get; set; }
    [JsonProperty(PropertyName = "method")] private HttpMethod Method { get; set; }
    [JsonProperty(PropertyName = "headers")] public Dictionary<string, string> Headers { get; set; }
    [JsonProperty(PropertyName = "url_params")] public Dictionary<string, string> UrlParams { get; set; }
    [JsonProperty(PropertyName = "form")] public Dictionary<string, string> FormElements { get; set; }

    [JsonProperty(PropertyName = "filename")] public string Filename { get; set; }

    /// <summary>
    /// Reads and writes bodyBytes as UTF-8; the getter gives an empty string when there is no body,
    /// and setting null clears the bytes.
    /// </summary>
    [JsonProperty(PropertyName = "body")]
    public string Body
    {
        get { return bodyBytes == null ? String.Empty : Encoding.UTF8.GetString(bodyBytes); }
        set { bodyBytes = value == null ? null : Encoding.UTF8.GetBytes(value); }
    }

    /// <summary>
    /// Holds either UTF-8 text or raw file bytes; null means no body, which Build uses to choose
    /// between GET and POST when the method is Implicit.
    /// </summary>
    [JsonIgnore] public byte[] bodyBytes = null;

    /// <summary>
    /// HttpConnection passes this flag to WaitForRequest to decide whether the request is counted
    /// in its active-connection list.
    /// </summary>
    [JsonIgnore] private bool toTrack = true;


    /// <summary>
    /// Creates the collections up front so the Add methods never hit null; Implicit lets Build
    /// infer the verb from the body.
    /// </summary>
    public HttpBuilder()
    {
        Headers = new Dictionary<string, string>();
        FormElements = new Dictionary<string, string>();
        UrlParams = new Dictionary<string, string>();
        Method = HttpMethod.Implicit;
    }
    
    public class Factory : PlaceholderFactory<HttpBuilder> { }

    /// <summary>
    /// Implicit means GET unless bodyBytes is set, in which case Build sends POST.
    /// </summary>
    public enum HttpMethod
    {
        Implicit,
        Get,
        Post
    }

    /// <summary>
    /// HttpConnection.Send checks this and falls back to its own root when it returns false.
    /// </summary>
    public bool HasURLRoot()
    {
        return UrlRoot != null;
    }

    public bool HasBody()
    {
        return bodyBytes != null;
    }

    public string GetURL()
    {
        return BuildURL(UrlRoot, Path, UrlParams);
    }

    public string GetPath()
    {
        return Path;
    }

    public string GetBody(Encoding encoding)
    {
        if (HasBody())
        {
            return encoding.GetString(bodyBytes);
        }
        else return String.Empty;
    }

    public bool ToTrack()
    {
        return toTrack;
    }

    /**
     * Adds the given URL to the internal builder
     * NOTE: This does not reset anything else in the builder including previously set headers.
     */
    public HttpBuilder SetURL(string url)
    {
        UnityDebug.LogMethod(url);
        var urlParts = url.Split(new[] {'?'}, 2);
        SetURLRoot(urlParts[0]);
        if (urlParts.Length > 1)
        {
            // RemoveEmptyEntries skips gaps such as "&&", and a parameter without '=' gets an
            // empty value.
            var paramsList = urlParts[1].Split(new[] {'&'}, StringSplitOptions.RemoveEmptyEntries);
            foreach (var param in paramsList)
            {
                var paramParts = param.Split(new[] {'='}, 2);
                AddURLParameter(paramParts[0], paramParts.Length > 1 ? paramParts[1] : string.Empty);
            }
        }

        return this;
    }

    public HttpBuilder SetPath(string path)
    {
        Path = path;
        return this;
    }

    /// <summary>
    /// Runs String.Format, so any braces in pathFormat are read as placeholders.
    /// </summary>
    public HttpBuilder SetPath(string pathFormat, params object[] formatArguments)
    {
        return SetPath(String.Format(pathFormat, formatArguments));
    }

    public HttpBuilder SetURLRoot(string urlRoot)
    {
        UrlRoot = urlRoot;
        return this;
    }

    public HttpBuilder SetHttpMethod(HttpMethod method)
    {
        Method = method;
        return this;
    }

    public HttpBuilder AddHeader(string key, string value)
    {
        // The indexer replaces an existing value for the same key.
        Headers[key] = value;
        return this;
    }

    public HttpBuilder AddHeaders(IEnumerable<KeyValuePair<string, string>> headers)
    {
        Headers.AddRange(headers);
        return this;
    }

    public HttpBuilder AddURLBoolParameter(string key, bool value)
    {
        // Convert.ToByte maps true to 1 and false to 0, so the query receives "1" or "0".
        return AddURLParameter(key, Convert.ToByte(value));
    }

    /// <summary>
    /// A null value is skipped with a warning, and a repeated key overwrites the earlier value.
    /// </summary>
    public HttpBuilder AddURLParameter(string key, object value)
    {
        if (value != null)
        {
            UrlParams[key] = value.ToString();
        }
        else
        {
            Debug.LogWarning("HttpBuilder: Unable to add URL parameter with null value for key \"" + key + "\"");
        }
        return this;
    }
    

    public HttpBuilder AddURLParams(IEnumerable<KeyValuePair<string, object>> parameters)
    {
        parameters.ForEach(kv => AddURLParameter(kv.Key, kv.Value));
        return this;
    }

    public HttpBuilder AddFormElement(string key, string value)
    {
        if (value == null) value = string.Empty;
        // Dictionary.Add throws on a duplicate key, unlike AddHeader; a null value is stored as an
        // empty string.
        FormElements.Add(key, value);
        return this;
    }

    public HttpBuilder AddFormElements(IEnumerable<KeyValuePair<string, string>> elements)
    {
        FormElements.AddRange(elements);
        return this;
    }

    public HttpBuilder SetBody(string text)
    {
        // Encoding.GetBytes throws on null text, unlike the Body setter, which clears the body
        // instead.
        bodyBytes = Encoding.UTF8.GetBytes(text);
        SetContentType("text/plain");
        return this;
    }

    /// <summary>
    /// Build looks for this key among the form elements to decide whether to attach bodyBytes as
    /// binary data.
    /// </summary>
    private static readonly string FILE_IDENTIFIER = "file";
    private static readonly string FILE_FIELD = "file";

    public HttpBuilder AddFileToBody(byte[] bytes)
    {
        return AddFileToBody(bytes, FILE_FIELD);
    }

    public HttpBuilder AddFileToBody(byte[] bytes, string filename)
    {
        // The marker field sends Build down the form branch; because AddFormElement uses Add, a
        // second call on the same builder throws.
        AddFormElement(FILE_IDENTIFIER, FILE_FIELD);
        bodyBytes = bytes;
        Filename = filename;
        return this;
    }

    /// <summary>
    /// With explicitType the JSON embeds .NET type names for objects; otherwise the injected
    /// settings apply.
    /// </summary>
    public HttpBuilder SetJsonBody(object jsonSerializable, bool explicitType = false)
    {
        JsonSerializerSettings settings;
        if (explicitType)
        {
            settings = new JsonSerializerSettings() {TypeNameHandling = TypeNameHandling.Objects};
        }
        else
        {
            settings = JsonSettings;
        }

        var body = JsonConvert.SerializeObject(jsonSerializable, settings);
        SetBody(body);
        // Must come after SetBody, which sets text/plain; this call replaces it with
        // application/json.
        SetContentType("application/json");
        return this;
    }

    public HttpBuilder SetContentType(string value)
    {
        Headers["Content-Type"] = value;
        return this;
    }

    public HttpBuilder SetToTrack(bool toTrack = true)
    {
        this.toTrack = toTrack;
        return this;
    }

    public UnityWebRequest Build()
    {
        var url = GetURL();
        UnityWebRequest www;
        // The form branch wins over any Method setting and sends the form fields plus an optional
        // file part.
        if (FormElements.Count > 0)
        {
            var form = new WWWForm();
            foreach (var formElement in FormElements)
            {
                form.AddField(formElement.Key, formElement.Value);
            }

            if (FormElements.ContainsKey(FILE_IDENTIFIER))
            {
                form.AddBinaryData(FILE_FIELD, bodyBytes, Filename);
            }

            www = UnityWebRequest.Post(url, form);
        }
        else if ((Method == HttpMethod.Implicit && bodyBytes != null) || (Method != HttpMethod.Implicit && Method != HttpMethod.Get))
        {
            // Reached for Implicit with a body, which gives "POST", or for an explicit Post, which
            // ToUpper turns into "POST"; an explicit Get ignores bodyBytes and falls to the GET
            // branch.
            var method = Method == HttpMethod.Implicit ? "POST" : Method.ToString().ToUpper();
            www = new UnityWebRequest(url, method);
            if (bodyBytes != null)
            {
                www.uploadHandler = new UploadHandlerRaw(bodyBytes);
            }
            // A buffer handler is attached so that HttpResponse can read downloadHandler.data
            // afterwards.
            www.downloadHandler = new DownloadHandlerBuffer();
        }
        else
        {
            www = UnityWebRequest.Get(url);
        }

        // Headers are applied after the request object exists, so every stored header reaches
        // whichever branch was taken.
        SetWWWHeaders(www, Headers);
        return www;
    }

    private void SetWWWHeaders(UnityWebRequest www, Dictionary<string, string> headers)
    {
        headers.ForEach(h => www.SetRequestHeader(h.Key, h.Value));
    }

    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.Append("WWWBuilder: ");
        builder.Append("URL=");
        builder.Append(GetURL());

        builder.Append("\nMethod=");
        builder.Append(Method);

        builder.Append("\nHeaders=[");
        // The Authorization match ignores case, so "authorization" is masked too.
        builder.Append(Headers.BuildString(kv =>
            $"{kv.Key}={(kv.Key.Equals("Authorization", StringComparison.OrdinalIgnoreCase) ? REDACTED : kv.Value)}",
            ","));
        builder.Append("]");

        builder.Append("\nForm Elements=[");
        builder.Append(FormElements.BuildString(kv =>
            $"{kv.Key}={(kv.Key.Equals("password", StringComparison.OrdinalIgnoreCase) ? REDACTED : kv.Value)}",
            "&"));
        builder.Append("]");

        // The count shown is the byte length, which can differ from the character count for
        // non-ASCII text.
        builder.Append($"\nBody({(bodyBytes == null ? 0 : bodyBytes.Length)})=\"");
        builder.Append(bodyBytes == null ? String.Empty : Encoding.UTF8.GetString(bodyBytes));
        builder.Append('"');

        return builder.ToString();
    }

    private string BuildURL(string urlRoot, string path, Dictionary<string, string> urlParams)
    {
        string url;
        if (urlParams.Count == 0)
        {
            url = String.Format("{0}{1}", urlRoot, GetSafePath());
        }
        else
        {
            url = String.Format("{0}{1}?{2}", urlRoot, GetSafePath(),
                urlParams == null
                    ? string.Empty
                    : urlParams.BuildString(kv =>
                        $"{WWW.EscapeURL(kv.Key)}={WWW.EscapeURL(kv.Value)}", "&"));
        }

        return url;
    }

    private string GetSafePath()
    {
        // Strips leading slashes and backslashes and adds a single '/', so both "\\a" and "//a"
        // become "/a", and a null path adds nothing.
        if (Path == null) return String.Empty;
        else return "/" + Path.TrimStart('/', '\\');
    }
}
}
