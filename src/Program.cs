/*
 * Runs ServicoLms in one of two ways. As a console program it starts the service and stops it when
 * Enter is pressed. Otherwise it hands the service to the Windows service control manager through
 * ServiceBase.Run.
 */
using br.ixvanor.produto.servicos;

namespace br.ixvanor.produto.servicos
{
    using System.Runtime.InteropServices;
    using System.ServiceProcess;

    internal static class Program
    {
        private const int SW_HIDE = 0;
        private const int SW_SHOW = 5;

        [DllImport("kernel32.dll")]
        private static extern System.IntPtr GetConsoleWindow();
        [DllImport("user32.dll")]
        private static extern bool ShowWindow(System.IntPtr hWnd, int nCmdShow);
        
        private static void Main(string[] args)
        {
            // UserInteractive is true when launched from a console or debugger and false when
            // started by the service control manager.
            if (System.Environment.UserInteractive)
            {
                var servico = new ServicoLms();
                servico.TestStartupAndStop(args);
            }
            else
            {
                var ServicesToRun = new ServiceBase[]
                {
                    new ServicoLms()
                };

                ServiceBase.Run(ServicesToRun);
            }
        }
    }
}
