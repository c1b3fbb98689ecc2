/*
 * Builds a multi-line text report of an exception: its message and stack trace, then each inner
 * exception in turn, with rule lines between them. Any missing value is shown as <NONE>, and a
 * null exception gives <NONE> for both of the top fields.
 */
using System;
using System.Collections.Generic;

namespace Cyvira.Infrastructure
{
    public static class ExceptionHelper
    {
        static readonly string NL = Environment.NewLine;
        static readonly string NONE = "<NONE>";

        private static void Append(ref string message, string header, string content)
        {
            // A null content becomes NONE, so a missing message or trace still produces its
            // labelled line.
            message += header + (content ?? NONE) + NL;
        }

        public static string InfoString(Exception e)
        {
            string allInfo = "";
            allInfo += "================================================================================" + NL;
            Append(ref allInfo, "Exception: ", e?.Message);
            allInfo += "================================================================================" + NL;
            Append(ref allInfo,"Stack Trace: ", e?.StackTrace?.ToString());
            allInfo += "================================================================================" + NL;
            // Depth counts from 0 at the first inner exception. For example, A wrapping B wrapping
            // C reports B at depth 0 and C at depth 1.
            int depth = 0;
            var ie = e?.InnerException;
            while (ie != null)
            {
                Append(ref allInfo, "Inner Exception (Depth " + depth + "): ", ie?.Message);
                allInfo += "================================================================================" + NL;
                Append(ref allInfo, "Stack Trace: ", ie?.StackTrace?.ToString());
                allInfo += "================================================================================" + NL;
                depth++;
                ie = ie?.InnerException;
            }
            return allInfo;
        }
    }
}
