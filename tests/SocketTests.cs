/*
 * Tests that register the plug-in once into a shared registry, send JSON messages to it over a
 * WebSocket client, and read back what it made of them through the registered IDocumentRetreiver
 * and IApplicationStatusProvider. Send connects, pauses 200 ms, sends one text message, then polls
 * a condition for up to five seconds. Every test uses its own process names and ids, so entries
 * left by one test do not answer another's lookups.
 */
using System;
using System.Diagnostics;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.Plugins;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Xunit;

namespace Plugins.Socket.Tests;

public class SocketTests
{
    // Created once for the run, as the host does: a second server would fight over the port.
    private static readonly ServiceRegistry Registry = new();

    /// <summary>
    /// Constructing PluginRegistrator does the registering; the instance itself is not kept.
    /// </summary>
    static SocketTests()
    {
        new PluginRegistrator(Registry);
    }

    /// <summary>
    /// A null result means the plug-in knows no document for that name and id.
    /// </summary>
    private static DocumentInfo GetDocument(string processName, int processId)
    {
        return Registry.Get<IDocumentRetreiver>().GetDocument(new ApplicationInfo { ProcessName = processName, ProcessId = processId });
    }

    /// <summary>
    /// The window handle is always 0 here; the lookup goes by process name and id.
    /// </summary>
    private static ApplicationStatus? GetStatus(string processName, int processId)
    {
        return Registry.Get<IApplicationStatusProvider>().GetApplicationStatus(new ActiveProcess { ProcessName = processName, ProcessId = processId }, 0);
    }

    // Sends once the server has opened the session, and keeps the socket open until the message is seen.
    private static async Task Send(string json, Func<bool> seen, string origin = null)
    {
        // Disposal closes the connection when Send returns, after the condition holds or the wait
        // runs out.
        using var client = new ClientWebSocket();
        if (origin != null)
        {
            client.Options.SetRequestHeader("Origin", origin);
        }
        // The web-page origin test expects Send to throw WebSocketException, so a refused client
        // must fail here or at SendAsync.
        await client.ConnectAsync(new Uri("ws://127.0.0.1:50123/socket"), CancellationToken.None);
        await Task.Delay(200);
        await client.SendAsync(Encoding.UTF8.GetBytes(json), WebSocketMessageType.Text, true, CancellationToken.None);
        var waited = Stopwatch.StartNew();
        // A timeout is not an error; the assertions that follow report it.
        while (!seen() && waited.Elapsed < TimeSpan.FromSeconds(5))
        {
            await Task.Delay(20);
        }
    }

    [Fact]
    public async Task UrlMessageGivesLinkOfActiveProcess()
    {
        // The extension origin is accepted, and Send waits until firefox 1001 has a document.
        await Send("{\"ProcessName\":\"firefox\",\"ProcessId\":1001,\"Url\":\"https://example.org/a/b\",\"Title\":\"B\"}", () => GetDocument("firefox", 1001) != null, "moz-extension://4b1d");
        // A web page on the same machine may connect too; its message must not reach the tracker.
        await Assert.ThrowsAsync<WebSocketException>(() => Send("{\"ProcessName\":\"firefox\",\"ProcessId\":1009,\"Url\":\"https://example.net\"}", () => GetDocument("firefox", 1009) != null, "https://example.net"));
        // The rejected message left nothing behind for id 1009.
        Assert.Null(GetDocument("firefox", 1009));

        DocumentInfo document = GetDocument("firefox", 1001);
        Assert.NotNull(document);
        Assert.Equal(("link", "https://example.org/a/b", "example.org", "B"), (document.DocumentType, document.DocumentName, document.DocumentGroupName, document.Title));
    }

    [Fact]
    public async Task PrivateWindowGivesPrivateStatus()
    {
        // No Origin header is sent here, and the message is still accepted.
        await Send("{\"ProcessName\":\"opera\",\"ProcessId\":1002,\"Url\":\"https://example.org\",\"IsPrivate\":true}", () => GetStatus("opera", 1002) == ApplicationStatus.Private);

        Assert.Equal(ApplicationStatus.Private, GetStatus("opera", 1002));
        // A process that never sent a message gives Default rather than null.
        Assert.Equal(ApplicationStatus.Default, GetStatus("unknown", 1003));
    }

    [Fact]
    public async Task MessageWithoutProcessIdIsFoundByMappedProcessName()
    {
        // The message names Chrome and has no ProcessId, yet the lookup for msedge 1004 is
        // expected to find it.
        await Send("{\"ProcessName\":\"Chrome\",\"Url\":\"https://example.com/x\"}", () => GetDocument("msedge", 1004) != null);

        Assert.Equal("https://example.com/x", GetDocument("msedge", 1004)?.DocumentName);
    }

    [Fact]
    public async Task DocumentTypesAreNamedAndGrouped()
    {
        // Without DocumentName, the name is the Document path and the group is its file name,
        // plan.txt.
        await Send("{\"ProcessName\":\"notes\",\"ProcessId\":1005,\"DocumentType\":\"document\",\"Document\":\"/home/a/plan.txt\"}", () => GetDocument("notes", 1005) != null);
        await Send("{\"ProcessName\":\"mail\",\"ProcessId\":1006,\"DocumentType\":\"mail\",\"Document\":\"inbox\",\"DocumentName\":\"Inbox\",\"DocumentGroup\":\"Work\"}", () => GetDocument("mail", 1006) != null);

        DocumentInfo document = GetDocument("notes", 1005);
        Assert.Equal(("document", "/home/a/plan.txt", "plan.txt"), (document?.DocumentType, document?.DocumentName, document?.DocumentGroupName));
        DocumentInfo mail = GetDocument("mail", 1006);
        // Given DocumentName and DocumentGroup, these are used as they stand.
        Assert.Equal(("mail", "Inbox", "Work"), (mail?.DocumentType, mail?.DocumentName, mail?.DocumentGroupName));
    }

    [Fact]
    public async Task UnreadableUrlAndUnknownProcessGiveNoDocument()
    {
        // The wait is on the status, because "not a url" never yields a document while IsPrivate
        // still sets Private.
        await Send("{\"ProcessName\":\"safari\",\"ProcessId\":1007,\"Url\":\"not a url\",\"IsPrivate\":true}", () => GetStatus("safari", 1007) == ApplicationStatus.Private);

        Assert.Equal(ApplicationStatus.Private, GetStatus("safari", 1007));
        Assert.Null(GetDocument("safari", 1007));
        Assert.Null(GetDocument("nobody", 1008));
    }
}
