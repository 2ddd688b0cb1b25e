/*
 * Fetches book images asynchronously and picks the source from the id and the layout. The cover
 * tag always goes to the server's cover endpoint. Without a layout, images come from the server by
 * id, or straight from the metadata's ImageLocation base URL plus the id when one is set. With a
 * layout, the page holding the image supplies token bounds for the server request. Server results
 * pass through OnResponse, which reports misses and forwards the sprite, possibly null, to the
 * caller.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using SytaRen.TransferModel.Book;
using UnityEngine;
using SytaRen.Web;
using Zenject;

namespace SytaRen.Books
{
    public class ServerImageResolver : IImageResolver
    {
        /// <summary>
        /// The sentinel id for the cover, also used by InkThinBook as its CoverId.
        /// </summary>
        public static readonly string COVER_TAG = "[cover]";

        [Inject] public IServerAPI Server { private get; set; }
        [Inject] public IErrorLogger ExceptionLogger { private get; set; }

        [Inject] public DRASATORRaygun DRASATORRaygun { private get; set; }
        
        [Inject] public HttpConnection.Factory HttpFactory { private get; set; }
        
        BookInfo info;
        BookLayout layout;

        public ServerImageResolver(BookInfo info, BookLayout layout = null)
        {
            this.info = info;
            this.layout = layout;
        }

        public void GetCoverImageAsync(SpriteDelegate onResponse)
        {
            GetImageAsync(COVER_TAG, onResponse);
        }
        
        private void LoadSpriteURL(string url, System.Action<Sprite> onResult)
        {
            // This path bypasses OnResponse, so a failed direct load is not logged by this class.
            var request = HttpFactory.Create(url);
            request.Send(new HttpBuilder(), resp =>
            {
                onResult.Invoke(DRASATORUtils.SpriteFromBytes(resp.GetBodyBytes(), Path.GetFileName(url)));
            });
        }

        public void GetImageAsync(string id, SpriteDelegate onResponse)
        {
            if (id == COVER_TAG)
            {
                Server.GetBookCover(info.Id, (r, s) => OnResponse(id, r, onResponse, s), null);
            }
            else if(layout == null)
            {
                if (string.IsNullOrEmpty(info.Metadata.ImageLocation))
                {
                    // Without a layout, the token bounds are sent as 0, 0.
                    Server.GetBookImage(info.Id, id, 0, 0, (r, s) => OnResponse(id, r, onResponse, s), (e, s) => OnResponse(id, null, onResponse, s));
                }
                else
                {
                    // Direct load from URL
                    LoadSpriteURL(info.Metadata.ImageLocation + id, (sprite) => onResponse.Invoke(id, sprite));
                }
            }
            else
            {
                // When no page has the image, FirstOrDefault on the dictionary yields a default
                // pair with a null Value, and the bounds stay at -1.
                var page = layout.data.FirstOrDefault(kv => kv.Value.ContainsImageWithKey(id));
                int firstToken = -1;
                int lastToken = -1;

                if (page.Value != null)
                {
                    firstToken = page.Value.TokenBounds.First;
                    lastToken = page.Value.TokenBounds.Second;
                }

                // Page key 0, or no matching page, falls back to the book cover instead of a page
                // image.
                if (page.Value != null && page.Key > 0)
                {
                    if (string.IsNullOrEmpty(info.Metadata.ImageLocation))
                    {
                        Server.GetBookImage(info.Id, id, firstToken, lastToken, (r, s) => OnResponse(id, r, onResponse, s), (e, s) => OnResponse(id, null, onResponse, s));
                    }
                    else
                    {
                        // Direct load from URL
                        LoadSpriteURL(info.Metadata.ImageLocation + id, (sprite) => onResponse.Invoke(id, sprite));
                    }
                }
                else
                {
                    Server.GetBookCover(info.Id, (r, s) => OnResponse(id, r, onResponse, s), null);
                }
            }
        }

        private void OnResponse(string id, Sprite img, SpriteDelegate onResponse, HttpStatusCode status)
        {
            if (img == null)
            {
                // A missing sprite is logged locally and to both error reporters, but onResponse
                // still receives the null image.
                var error = $"Failed to load book (id={info.Id}) image from server with key \"{id}\"";
                Debug.LogWarningFormat(error);
                ExceptionLogger.LogError("BookImageMiss", error, LogType.Error);
                this.DRASATORRaygun.LogErrorToRaygun("Failed to load Image: {2} in {0}({1}) Status: {3}({4})", info.Metadata.Title, info.Id, id, status, (int)status);
            }

            if (onResponse == null)
                return;
            
            onResponse(id, img);
        }

        public class Factory : PlaceholderFactory<BookInfo, BookLayout, ServerImageResolver>{}
    }
}
