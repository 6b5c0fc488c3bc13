using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;
using BrisaNex.Infrastructure;
using Caliburn.Micro;

namespace BrisaNex
{
    /// <summary>
    /// The application; one runs for each user. A later launch (the Explorer menu starts one per
    /// command) hands its command line to the running one through a named pipe and ends, before
    /// its bootstrapper shows anything. The bootstrapper of the running one calls HandleArguments
    /// once the shell is shown.
    /// </summary>
    public partial class App : Application
    {
        private static readonly string InstanceName = "BrisaNex-" + Environment.UserName;

        private Mutex _instance;

        protected override void OnStartup(StartupEventArgs e)
        {
            bool isFirst;
            _instance = new Mutex(true, InstanceName, out isFirst);
            if (!isFirst)
            {
                SendToRunningInstance(Environment.GetCommandLineArgs());
                Shutdown();
                return;
            }

            base.OnStartup(e);
        }

        /// <summary>
        /// Gives the shell this launch's command line, and from now on that of every later launch.
        /// </summary>
        public void HandleArguments(string[] args)
        {
            new Thread(ListenForLaunches) { IsBackground = true }.Start();
            ToShell(args);
        }

        private static void ToShell(string[] args)
        {
            var shell = IoC.GetInstance(typeof(IShellViewModel), null) as IShellViewModel;
            if (shell != null)
                shell.ProcessArguments(args);
        }

        private void ListenForLaunches()
        {
            while (true)
            {
                using (var pipe = new NamedPipeServerStream(InstanceName, PipeDirection.In))
                {
                    pipe.WaitForConnection();
                    var args = new List<string>();
                    using (var reader = new StreamReader(pipe))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                            args.Add(line);
                    }

                    Dispatcher.BeginInvoke(new Action(() => ToShell(args.ToArray())));
                }
            }
        }

        /// <summary>
        /// One argument a line (a path holds no line break). A running instance that does not
        /// answer within a few seconds gets nothing.
        /// </summary>
        private static void SendToRunningInstance(string[] args)
        {
            try
            {
                using (var pipe = new NamedPipeClientStream(".", InstanceName, PipeDirection.Out))
                {
                    pipe.Connect(5000);
                    using (var writer = new StreamWriter(pipe))
                        foreach (var arg in args)
                            writer.WriteLine(arg);
                }
            }
            catch (TimeoutException)
            {
            }
            catch (IOException)
            {
            }
        }
    }
}
