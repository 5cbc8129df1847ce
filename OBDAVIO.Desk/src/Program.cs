using System;
using System.Windows.Forms;
using OBDAVIO.Data.WS;
using OBDAVIO.Desk.UI.Forms;

namespace OBDAVIO.Desk
{
    static class Program
    {
        /// <summary>
        /// Avvio: il primo argomento è il file dati del web service.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            CMDWSXService.Instance = new CMDWSXService(args[0]);
            Application.EnableVisualStyles();
            Application.Run(new FormItemBrowser());
        }
    }
}
