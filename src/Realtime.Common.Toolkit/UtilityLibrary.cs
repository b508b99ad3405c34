using System;

namespace Realtime.Common.Toolkit
{
    public static class UtilityLibrary
    {
        /// <summary>
        /// The text shown when a procedure fails: the procedure, the caller's extra text and the exception's message.
        /// </summary>
        public static string ErrorMessage(Exception ex, string pstrProcedure, string pstrExtra)
        {
            return "Error in " + pstrProcedure + ": " + pstrExtra + Environment.NewLine + ex.Message;
        }
    }
}
