/*
 * Uploads and downloads images over HTTP with UnityWebRequest, each as a coroutine that reports
 * progress every frame until the request is done and then calls exactly one of the success or
 * failure callbacks. The base address is composed in Init from the serialized ip and port, so a
 * request made before Init uses an empty host.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

public class HttpSvc : SvcRoot<HttpSvc>
{
    [SerializeField]
    private string ip = "localhost";
    [SerializeField]
    private int port = 5000;
	private const string uploadImageUrl = "api/file/uploadimage";
	private string host = "";

    public override void Init()
    {
        base.Init();
        host = $"http://{ip}:{port}/";
    }

    public void UploadImage(byte[] bytes, string fileName,
        Action<float> onUploadProgress, Action<string> onSuccess, Action<string> onFailed)
    {
        StartCoroutine(uploadTask(bytes, fileName, onUploadProgress, onSuccess, onFailed));
    }

    private IEnumerator uploadTask(byte[] bytes, string fileName,
        Action<float> onUploadProgress, Action<string> onSuccess, Action<string> onFailed)
    {
        var form = new WWWForm();
        // The server receives the bytes as a multipart form field named file, carrying the given
        // file name.
        form.AddBinaryData("file", bytes, fileName);

        using var request = UnityWebRequest.Post(host + uploadImageUrl, form);
        request.SendWebRequest();

        while (!request.isDone)
        {
            // None of the callbacks is null-checked, so callers must pass non-null delegates or
            // the coroutine throws.
            onUploadProgress.Invoke(request.uploadProgress);
            yield return null;
        }

        if (request.result == UnityWebRequest.Result.Success)
        {
            onSuccess(request.downloadHandler.text);
        }
        else
        {
            onFailed(request.error);
        }

    }

    public void DownloadImage(string fileName, Action<float> onDownloadProgress, Action<Texture2D> onSuccess, Action<string> onFailed)
    {
        StartCoroutine(downloadTask(fileName, onDownloadProgress, onSuccess, onFailed));
    }

    private IEnumerator downloadTask(string fileName, Action<float> onDownloadProgress, Action<Texture2D> onSuccess, Action<string> onFailed)
    {
        using var request = UnityWebRequestTexture.GetTexture(host + "head/" + fileName);

        request.SendWebRequest();

        while (!request.isDone)
        {
            onDownloadProgress(request.downloadProgress);
            yield return null;
        }

        if (request.result == UnityWebRequest.Result.Success)
        {
            onSuccess(DownloadHandlerTexture.GetContent(request));
        }
        else
        {
            onFailed(request.error);
        }
    }
}
