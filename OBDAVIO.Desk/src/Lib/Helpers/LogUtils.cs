using System;
using System.Windows.Forms;

namespace OBDAVIO.Lib.Helpers
{
    /// <summary>
    /// Scrive gli errori sul log (standard error) e li mostra all'utente.
    /// </summary>
    public class LogUtils
    {
        public static readonly LogUtils Instance = new LogUtils();

        public void ReportError(string message, string details = null)
        {
            string text = string.IsNullOrEmpty(details) ? message : message + Environment.NewLine + details;
            Console.Error.WriteLine("ERRORE: " + text);
            MessageBox.Show(text, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
