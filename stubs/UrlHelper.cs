// Stands in for the host's own URL helper: the host is not on this machine.
using System;
using System.Text.RegularExpressions;

namespace Finkit.ManicTime.Shared.Helpers;

public static class UrlHelper
{
    private static readonly Regex AbsoluteUrl = new(@"[A-Za-z][A-Za-z0-9+.-]*://\S+");

    public static Uri ExtractUrl(string text)
    {
        Match match = AbsoluteUrl.Match(text ?? "");
        return match.Success && Uri.TryCreate(match.Value, UriKind.Absolute, out Uri url) ? url : null;
    }
}
