using System;
using System.Threading;
using System.Windows.Forms;
using RCallTypes;

namespace RCallConfig
{
    static class Program
    {
        /// <summary>
        /// One instance only: the named mutex also tells InstEx07 that the configuration runs.
        /// </summary>
        [STAThread]
        static void Main()
        {
            bool bCreated = false;

            using (Mutex m = new Mutex(true, rcalldefs.MSGRCFG_MUTEX_NAME, out bCreated))
            {
                if (!bCreated)
                    return;

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new Form1());
            }
        }
    }
}
