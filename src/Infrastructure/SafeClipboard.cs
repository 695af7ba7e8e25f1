using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace SolsaVels.Profiler.Client.Infrastructure
{
    // http://social.msdn.microsoft.com/Forums/da-DK/clr/thread/aa338a9b-5e7d-4878-9c83-dad2818a6f2d
    // http://social.msdn.microsoft.com/Forums/en/wpf/thread/fe110238-cd58-413a-98b1-68218c83f470
    public static class SafeClipboard
    {
        public static void SetText(string sql)
        {
            //I could wrap that all in a separate method that didnt eat exceptions and tried only once, 
            //but frankly I'll only be calling it from those 2 locations anyway
            for (int i = 0; i < 15; i++)
            {
                try
                {
                    Clipboard.SetText(sql);
                    return;
                }
                catch (COMException)
                {
                    Thread.Sleep(10);
                }
            }
        }
    }
}
