// Stands in for the host's own log: the host is not on this machine.
using System;

namespace Finkit.ManicTime.Shared.Logging;

public static class ApplicationLog
{
    public static void WriteDebug(Exception exception)
    {
        Console.Error.WriteLine(exception.Message);
    }
}
