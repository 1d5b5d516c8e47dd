using UnityEngine.Networking;

internal static class DedicatedMatchInternalApi
{
    public static UnityWebRequest BuildRequest(string baseUrl, int matchId, string secret, string jsonBody)
    {
        return BuildPatchJson(
            $"{baseUrl.TrimEnd('/')}/internal/match/{matchId}",
            secret,
            jsonBody);
    }

    public static UnityWebRequest BuildWinnerRequest(string baseUrl, int matchId, string secret, string jsonBody)
    {
        return BuildPatchJson(
            $"{baseUrl.TrimEnd('/')}/internal/match/{matchId}/winner",
            secret,
            jsonBody);
    }

    private static UnityWebRequest BuildPatchJson(string url, string secret, string jsonBody)
    {
        // The body is sent as raw UTF-8 bytes and the Content-Type header below marks them as
        // JSON.
        var bodyRaw = System.Text.Encoding.UTF8.GetBytes(jsonBody);
        var req = new UnityWebRequest(url, "PATCH")
        {
            uploadHandler = new UploadHandlerRaw(bodyRaw),
            downloadHandler = new DownloadHandlerBuffer()
        };
        req.SetRequestHeader("Content-Type", "application/json");
        // The server is expected to check this header against its secret, so every request built
        // here carries it.
        req.SetRequestHeader("X-Dedicated-Server-Secret", secret);
        return req;
    }

    public static void LogIfFailed(UnityWebRequest req)
    {
        // Success is logged as well as failure, with the response code and body text, so each
        // completed PATCH leaves a log line.
        if (req.result == UnityWebRequest.Result.Success)
        {
            Logger.Log(
                $"Dedicated match PATCH success: {req.responseCode} {(req.downloadHandler != null ? req.downloadHandler.text : "")}");
        }
        else
        {
            Logger.Log(
                $"Dedicated match PATCH failed: {req.responseCode} {req.error} {(req.downloadHandler != null ? req.downloadHandler.text : "")}");
            // The second line adds the URL, method and upload data for a failed call.
            Logger.Log(
                $"More details : {req.url} {req.method} {req.uploadHandler.data} {req.downloadHandler.text}");
        }
    }
}
