// The start: does the host's part and no more. It creates each [Plugin] class of the plug-in with a
// service registry, then asks the registered services about the process that each input line names.
using System;
using System.Linq;
using System.Reflection;
using Finkit.ManicTime.Shared.Plugins;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.Socket;

var registry = new ServiceRegistry();
foreach (Type type in typeof(PluginRegistrator).Assembly.GetTypes().Where(t => t.GetCustomAttribute<PluginAttribute>() != null))
{
    Activator.CreateInstance(type, registry);
}

var documents = registry.Get<IDocumentRetreiver>();
var statuses = registry.Get<IApplicationStatusProvider>();
Console.WriteLine("Browser messages go to ws://127.0.0.1:50123/socket");
Console.WriteLine("Type the active process as: <process name> <process id> (an empty line ends)");

string line;
while (!string.IsNullOrEmpty(line = Console.ReadLine()))
{
    string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (parts.Length != 2 || !int.TryParse(parts[1], out int processId))
    {
        Console.WriteLine("Expected: <process name> <process id>");
        continue;
    }

    DocumentInfo document = documents.GetDocument(new ApplicationInfo { ProcessName = parts[0], ProcessId = processId });
    Console.WriteLine(document == null
        ? "No document is known for it"
        : $"Document: type {document.DocumentType}, name {document.DocumentName}, group {document.DocumentGroupName}, title {document.Title}");
    ApplicationStatus? status = statuses.GetApplicationStatus(new ActiveProcess { ProcessName = parts[0], ProcessId = processId }, 0);
    Console.WriteLine($"Status: {status}");
}
