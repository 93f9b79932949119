/*
 * Runs a helper process that hosts the SYSMACGatewayProxy server side for as long as a parent
 * process is alive. The first argument is the parent's process id and the second is passed to
 * InitInServer. After checking the proxy instance, the argument count and that the parent exists,
 * it initializes the server, polls until the parent exits, and always calls DeInitInServer at the
 * end.
 */
using Garretor.Comm.SYSMACGateway.EmMemoryProxyLib;
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace Garretor.Comm.SYSMACGateway.Agent
{
    static class Program
    {

        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (SYSMACGatewayProxy.Instance == null)
            {
                string error_msg = "Omron 32位代理服务启动异常：SYSMACGatewayProxy实例为空。";
                MessageBox.Show(error_msg, "Garretor.Comm.SYSMACGateway.Agent", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            // Fewer than two arguments ends startup before args[0] or args[1] is read.
            if (args != null && args.Length < 2)
            {
                string error_msg = "Omron 32位代理服务启动异常：参数不能为空。";
                MessageBox.Show(error_msg, "Garretor.Comm.SYSMACGateway.Agent", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            int pid;
            int.TryParse(args[0], out pid);
            Process process;
            try
            {
                process = Process.GetProcessById(pid);
            }
            catch (ArgumentException)
            {
                // GetProcessById throws ArgumentException when no process has that id, so it falls
                // through to the same not-found message.
                process = null;
            }
            if (process == null)
            {
                string error_msg = "Omron 32位代理服务所属进程不存在！";
                MessageBox.Show(error_msg, "Garretor.Comm.SYSMACGateway.Agent", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            try
            {
                //进程外部署真实驱动，部署Agent应用程序常驻内存
                SYSMACGatewayProxy.InitInServer(args[1]);
                Debug.WriteLine($"Garretor.Comm.SYSMACGateway.Agent WaitForExit{pid}");
                // Polling every 500 ms keeps this process alive until the parent exits.
                while (!process.HasExited)
                {
                    Thread.Sleep(500);      //主进程关闭，自动结束
                }
            }
            catch (Exception eapp)
            {
                string error_msg = $"Omron 32位代理服务异常：{eapp.Message}{Environment.NewLine}{eapp.StackTrace}";
                MessageBox.Show(error_msg, "Garretor.Comm.SYSMACGateway.Agent", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                // Runs whether InitInServer succeeded, threw, or the parent exited normally.
                SYSMACGatewayProxy.DeInitInServer();
            }
        }
    }
}
