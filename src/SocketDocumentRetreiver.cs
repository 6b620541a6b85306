/*
 * Supplies document info for the active application from the socket caches.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Socket;

public class SocketDocumentRetreiver : IDocumentRetreiver
{
    public SocketDocumentRetreiver()
    {
        // Constructing the server resets the caches and starts listening; lookups go through
        // static members.
        _documentSocketServer = new DocumentSocketServer();
    }

    public DocumentInfo GetDocument(ApplicationInfo application)
    {
        return DocumentSocketServer.GetDocument(application.ProcessName, application.ProcessId);
    }

    private DocumentSocketServer _documentSocketServer;
}
