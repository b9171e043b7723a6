/*
 * Downloads text files through ServerHelper.Get and wraps the result. A 2xx reply becomes a
 * DownloadFileResponse with the status and raw bytes. Anything else becomes an ErrorData whose
 * State is the HTTP status, or 0 when no reply came.
 */
using System;
using Core.Server.http.impl;
using Core.Server.Response;

namespace Slots.Server
{
    /// <summary>
    /// Plain file downloads from the static domain.
    /// </summary>
    public class SlotsServerClient
    {
        private static SlotsServerClient instance;

        public static SlotsServerClient Instance
        {
            get { return instance ?? (instance = new SlotsServerClient()); }
        }

        public void DownloadSettings(DownloadFileRequest request, Action<DownloadFileResponse> onSuccess, Action<ErrorData> onError)
        {
            SendDownloadTextFileRequest(request, onSuccess, onError);
        }

        public void SendDownloadTextFileRequest(DownloadFileRequest request, Action<DownloadFileResponse> onSuccess, Action<ErrorData> onError)
        {
            // Both callbacks are called without a null check, so callers must pass both.
            ServerHelper.Get(request.Url,
                response => onSuccess(new DownloadFileResponse(response.StatusCode, response.Data)),
                response => onError(new ErrorData { State = response == null ? 0 : response.StatusCode }));
        }
    }
}
