/*
 * Keeps one application-wide static logger shared by all callers.
 */
using Microsoft.Extensions.Logging;

namespace App.Logging
{
    public static class LogHost
    {
        private static ILogger all;
    }
}
