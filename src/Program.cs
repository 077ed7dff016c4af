/*
 * Starts the application with visual styles and runs the extraction form on the main thread until
 * it is closed.
 */
using System;
using System.Windows.Forms;

namespace QSRClient
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormExtract());
        }
    }
}
