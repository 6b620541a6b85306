/*
 * Handles messages on the local /socket endpoint, parsing each JSON text into a BrowserMessage and
 * storing it in the shared caches.
 */
using Newtonsoft.Json;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Plugins.Socket;

public class DocumentExtension: WebSocketBehavior
{
    public DocumentExtension()
    {
        IgnoreExtensions = true;
    }

    protected override void OnMessage(MessageEventArgs e)
    {
        BrowserMessage message = JsonConvert.DeserializeObject<BrowserMessage>(e.Data);

        // Messages without a process id are keyed by their lowercased process name instead,
        // matching how lookups lowercase names.
        if (message.ProcessId is null)
        {
            DocumentSocketServer.DocumentCacheByProcessName[message.ProcessName.ToLower()] = message;
            return;
        }
            
        DocumentSocketServer.DocumentCacheById[message.ProcessId.Value] = message;
    }

    protected override void OnOpen()
    {
    }

    protected override void OnClose(CloseEventArgs e)
    {
    }

    protected override void OnError(ErrorEventArgs e)
    {
    }
}
