/*
 * Holds the latest browser messages from a local WebSocket and turns them into document info and a
 * private flag for a tracked process. Messages sit in two static caches, keyed by process id or by
 * lowercased process name; lookups try the id first, then the name. Each new instance replaces
 * both caches, starts the server and arms a timer that recreates it every 60 seconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Timers;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using WebSocketSharp.Server;
using Timer = System.Timers.Timer;

namespace Plugins.Socket;

public class DocumentSocketServer
{
    #region Cache
    
    public static LruCache<int?, BrowserMessage> DocumentCacheById { get; private set; }
    public static LruCache<string, BrowserMessage> DocumentCacheByProcessName { get; private set; }

    #endregion
    #region Socket

    /// <summary>
    /// Keys must stay lowercase because lookups lowercase the name first; msedge, for example,
    /// reads the entry stored under chrome.
    /// </summary>
    public static Dictionary<string, string> _mapProcessNames = new()
    {
        ["chrome"]            = "chrome",
        ["googlecrashhandler"] = "chrome",
        ["electron"] = "chrome",
        ["msedge"]  = "chrome",
    };

    private int _port;
    private WebSocketServer _server;

    public DocumentSocketServer()
    {
        #region DocumentCacheById

        int? maxDocuments = null;
        _port = 50123;
        TimeSpan? maxAge = TimeSpan.FromMinutes(2);
        
        // Both caches get a two-minute maxAge and no maxDocuments.
        DocumentCacheById = new LruCache<int?, BrowserMessage>(maxDocuments, maxAge, null, null, null, false);

        #endregion

        #region DocumentCacheByProcessName

        maxDocuments = null;
        maxAge = TimeSpan.FromMinutes(2);
        
        var timer = new Timer
        {
            AutoReset = true, // The timer will raise the event each time the interval elapses
            Interval = 60000 // 60 seconds
        };
        // Each tick stops the running server and binds a fresh one on the same port.
        timer.Elapsed += StartServer;
        timer.Start();

        #endregion

        DocumentCacheByProcessName = new LruCache<string, BrowserMessage>(maxDocuments, maxAge, null, null, null, false);

        // Caches are assigned before this first start so early messages find them; the timer first
        // fires after 60 seconds.
        StartServer();
    }

    public static DocumentInfo GetDocument(string processName, int? processId)
    {
        BrowserMessage message = FindMessage(processName, processId);

        if (message == null)
        {
            return null;
        }

        return ConvertMessage(message);
    }

    private static DocumentInfo ConvertMessage(BrowserMessage message)
    {
        // Without DocumentType the message becomes a link from its Url; a null name drops the
        // result, while a null group is kept.
        if (message.DocumentType == null)
        {
            return CreateFromUrl(message);
        }

        string name = message.DocumentName ?? GetDocumentName(message.Document, message.DocumentType);
        if (name == null)
        {
            return null;
        }

        string group = message.DocumentGroup ?? GetGroupName(name, message.DocumentType);

        return new DocumentInfo()
        {
            DocumentGroupName = group,
            DocumentName = name,
            DocumentType = message.DocumentType,
            Title = message.Title
        };
    }
    private static DocumentInfo CreateFromUrl(BrowserMessage message)
    {
        // Writes onto the passed message itself; with DocumentType now set, the recursive call
        // reaches the name and group logic.
        message.DocumentType = "link";
        message.Document = message.Url;
        return ConvertMessage(message);
    }

    private static string GetDocumentName(string document, string documentType)
    {
        if (documentType == "link")
        {
            Uri url = UrlHelper.ExtractUrl(document);
            if (url == null)
            {
                return null;
            }

            return url.ToString();
        }

        return document;
    }

    private static string GetGroupName(string name, string documentType)
    {
        if (documentType == "link")
        {
            Uri url = UrlHelper.ExtractUrl(name);
            if (url == null)
            {
                return null;
            }

            return url.Host;
        }

        // A path like C:\docs\report.txt gets the group report.txt; other types use the name as
        // group.
        if (documentType == "document")
        {
            return Path.GetFileName(name);
        }

        return name;
    }

    public static bool IsPrivate(string processName, int? processId)
    {
        BrowserMessage? document = FindMessage(processName, processId);
        
        // A missing message or unset IsPrivate counts as not private.
        return document?.IsPrivate ?? false;
    }

    private static BrowserMessage? FindMessage(string processName, int? processId)
    {
        if (DocumentCacheById.GetValueOrDefault(processId) is { } documentById)
        {
            return documentById;
        }

        // Example: MSEdge becomes msedge, maps to chrome; firefox has no entry and is searched as
        // firefox.
        var name = _mapProcessNames.GetValueOrDefault(processName.ToLower())?.ToLower() ?? processName.ToLower();
        if (DocumentCacheByProcessName.GetValueOrDefault(name) is { } documentByName)
        {
            return documentByName;
        }

        return null;
    }

    private void StartServer(object sender, ElapsedEventArgs e)
    {
        StartServer();
    }

    private void StartServer()
    {
        // Stopping first avoids leaving the previous server listening on the port.
        _server?.Stop();
        
        _server = new WebSocketServer($"ws://127.0.0.1:{_port}");
        // Library log text is wrapped in an Exception and written to the debug log.
        _server.Log.Output = (data, _) =>
        {
            ApplicationLog.WriteDebug(new Exception(data.ToString()));
        };
        // Web pages send their http(s) Origin; the browser extension sends its own, and local programs none.
        _server.AddWebSocketService<DocumentExtension>("/socket", extension => extension.OriginValidator = origin => origin == null || origin.Split("://")[0].EndsWith("-extension"));
        
        _server.Start();
    }

    #endregion
}
