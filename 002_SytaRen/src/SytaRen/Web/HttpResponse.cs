/*
 * Takes a snapshot of a finished UnityWebRequest: its status code, its response headers, and its
 * body bytes, gunzipped when Content-Encoding is exactly "gzip". Body text is decoded from those
 * bytes as UTF-8 on first use and then cached. The JSON helpers deserialize that text with type
 * names honoured for objects and arrays; one variant rethrows on failure and the other falls back
 * to a default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using SytaRen.Utilities.Extensions;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace SytaRen.Web
{
public class HttpResponse
{
    private const string HEADER_CONTENT_TYPE = "Content-Type";
    /// <summary>
    /// With these settings Json.NET reads "$type" metadata to pick concrete types for objects and
    /// arrays.
    /// </summary>
    private static readonly JsonSerializerSettings JSON_SETTINGS = new JsonSerializerSettings()
            {TypeNameHandling = TypeNameHandling.Objects | TypeNameHandling.Arrays};

    private UnityWebRequest www;
    private int responseCode;
    private Dictionary<string, string> headers;
    private byte[] bytes;
    private string body = null;
    
    public HttpResponse(UnityWebRequest www)
    {
        this.www = www;

        // The long response code is cast to int and read once here, so GetResponseCode never
        // consults the request again.
        responseCode = (int) www.responseCode;
        headers = www.GetResponseHeaders();
        // Decompression happens once, in the constructor, so GetBodyBytes, GetBody and the logged
        // sizes all see decompressed data.
        bytes = ExtractBodyBytes(www);
    }

    private byte[] ExtractBodyBytes(UnityWebRequest www)
    {
        var bytes = www.downloadHandler.data;
        // The comparison is exact and case-sensitive, so any other value leaves the bytes as
        // received.
        if (www.GetResponseHeader("Content-Encoding") == "gzip")
        {
            using (var compressedStream = new GZipStream(new MemoryStream(www.downloadHandler.data), CompressionMode.Decompress))
            {
                using (var decompressedStream = new MemoryStream())
                {
                    compressedStream.CopyTo(decompressedStream);
                    var decompressedBytes = decompressedStream.ToArray();
                    return decompressedBytes;
                }
            }
        }
        else
        {
            return bytes;
        }
    }

    public UnityWebRequest GetUnityWebRequest()
    {
        return www;
    }

    public byte[] GetBodyBytes()
    {
        return bytes;
    }

    public string GetBody()
    {
        // Decodes once and caches the result; the return is null when no bytes were captured.
        if (body == null && bytes != null)
        {
            body = Encoding.UTF8.GetString(bytes);
        }
        return body;
    }

    /// <summary>
    /// Unlike GetBody, an empty array counts as no body here.
    /// </summary>
    public bool HasBody()
    {
        return bytes != null && bytes.Length > 0;
    }

    /// <summary>
    /// Returns default(T) when there are no bytes; on a parse error it logs the raw text and
    /// rethrows.
    /// </summary>
    public T GetJsonBody<T>()
    {
        var body = "[None]";
        try
        {
            body = GetBody();
            if (body == null) return default(T);
            return JsonConvert.DeserializeObject<T>(body, JSON_SETTINGS);
        }
        catch (Exception e)
        {
            Debug.LogWarning("Error in WWWResponse.GetJsonBody: " + e + "\nRawData: " + body);
            throw e;
        }
    }

    /// <summary>
    /// Returns defaultObject for an empty or whitespace body and for any exception, so callers
    /// never see a parse failure.
    /// </summary>
    public T GetJsonBody<T>(T defaultObject)
    {
        try
        {
            var body = GetBody();
            if (string.IsNullOrWhiteSpace(body))
            {
                return defaultObject;
            }
            
            return JsonConvert.DeserializeObject<T>(body, JSON_SETTINGS);
        }
        catch (Exception)
        {
            return defaultObject;
        }
    }

    public int GetResponseCode()
    {
        return responseCode;
    }

    /// <summary>
    /// Returns null for a missing header rather than throwing.
    /// </summary>
    public string GetHeader(string key)
    {
        if (headers.ContainsKey(key))
        {
            return headers[key];
        }
        else return null;
    }

    public Dictionary<string, string> GetHeaders()
    {
        return headers;
    }

    public string GetContentType()
    {
        return GetHeader(HEADER_CONTENT_TYPE);
    }

    public override string ToString()
    {
        
        var builder = new StringBuilder();
        builder.Append("WWWResponse: Code=");
        builder.Append(www.responseCode);

        builder.Append("\nHeaders=");
        builder.Append(GetHeaders().BuildString(kv => $"\t{kv.Key}={kv.Value}", "\n"));

        var body = GetBody();
        // Bodies of 5000 or more characters are replaced by a placeholder to keep log output
        // short.
        builder.Append($"\nBody({body.Length})=");
        builder.Append(body.Length < 5000 ? body : "<TOO DAMN LONG>");

        return builder.ToString();
    }

    /// <summary>
    /// Reads the second space-separated token, so "HTTP/1.1 200 OK" gives 200; fewer than three
    /// tokens, a non-numeric code or a null line return 0.
    /// </summary>
    private int parseResponseCode(string statusLine)
    {
        var code = 0;
        if (statusLine != null)
        {
            var parts = statusLine.Split(' ');
            if (parts.Length < 3)
            {
                Debug.LogError("invalid response status: " + statusLine);
            }
            else
            {
                if (!int.TryParse(parts[1], out code))
                {
                    Debug.LogError("invalid response code: " + parts[1]);
                }
            }
        }

        return code;
    }
}
}
