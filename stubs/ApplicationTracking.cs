// Stands in for the host's own application tracking types: the host is not on this machine.
namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

public interface IDocumentRetreiver
{
    DocumentInfo GetDocument(ApplicationInfo application);
}

public interface IApplicationStatusProvider
{
    ApplicationStatus? GetApplicationStatus(ActiveProcess process, nint windowHandle);
}

public class ApplicationInfo
{
    public string ProcessName { get; set; }

    public int ProcessId { get; set; }
}

public class ActiveProcess
{
    public string ProcessName { get; set; }

    public int ProcessId { get; set; }
}

public class DocumentInfo
{
    public string DocumentGroupName { get; set; }

    public string DocumentName { get; set; }

    public string DocumentType { get; set; }

    public string Title { get; set; }
}

public enum ApplicationStatus
{
    Default,
    Private
}
