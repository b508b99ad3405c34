// Stand-in for the SimpleLogger library, which NuGet does not serve here: only SimpleLog.Log(Exception),
// which appends the exception to SimpleLog.log in the application's folder.
using System;
using System.IO;

namespace SimpleLogger
{
    public static class SimpleLog
    {
        public static void Log(Exception ex)
        {
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SimpleLog.log"),
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + ex + Environment.NewLine);
        }
    }
}
