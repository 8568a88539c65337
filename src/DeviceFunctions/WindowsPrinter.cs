/*
 * Prints a file by launching it with the PrintTo verb and the device's connection string as the
 * quoted printer argument. Print writes the bytes to a file in a temp folder and passes its path
 * to Print_FileName. Print_FileName runs PrintThreadProc on a separate thread, blocks until that
 * thread ends, and rethrows any exception on the caller's thread. On Unix the command is run
 * through xdg-open instead.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using GaldaRex.Gpl;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.DeviceFunctions
{
    public class WindowsPrinter : DeviceFunction
    {
        public WindowsPrinter(Device parent, PosFunctionEnum posFunction, int index, bool simulation)
            : base(DeviceFunctionTypeEnum.Printer, parent, posFunction, index, simulation)
        {
        }

        /// <summary>
        /// Virtual so a subclass can set its own verb and arguments. It runs after FileName is set
        /// and before the Unix rewrite, which prepends the file name to whatever arguments this
        /// leaves.
        /// </summary>
        protected virtual void Initialize(ref Process process)
        {
            process.StartInfo.Verb = "PrintTo";
            process.StartInfo.Arguments = string.Format("\"{0}\"", Device.ConnectionString);
        }

        public void Print_FileName(string fileName)
        {
            Exception printException = null;
            Thread printThread = new Thread(o => { try { PrintThreadProc(o); } catch (Exception ex) { printException = ex; } });
            printThread.Start(fileName);
            printThread.Join();
            // ExceptionDispatchInfo rethrows the worker thread's exception with its original stack
            // trace.
            if (printException != null)
                ExceptionDispatchInfo.Capture(printException).Throw();
        }

        private void PrintThreadProc(object o)
        {
            string fileName = o.ToString();
            Process printProcess = new Process();

            printProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            printProcess.StartInfo.CreateNoWindow = true;

            printProcess.StartInfo.FileName = fileName;
            Initialize(ref printProcess);
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                printProcess.StartInfo.Arguments = string.Format("\"{0}\" {1}", fileName, printProcess.StartInfo.Arguments);
                printProcess.StartInfo.FileName = "xdg-open";
            }

            printProcess.Start();

            // If the process has not exited after five seconds, only names ending in ".pdf"
            // (case-sensitive) lead to killing the most recently started process whose name begins
            // with "acrord32". For any other file the method just continues.
            if(!printProcess.WaitForExit(5000))
            {
                // Probably software is waiting for user input like a save dialog. We will kill it if it is adobe reader
                if (fileName.EndsWith(".pdf"))
                {
                    Process[] processes = Process.GetProcesses();
                    Process process = processes.Where(x => x.ProcessName.ToLower().StartsWith("acrord32")).OrderByDescending(x => x.StartTime).FirstOrDefault();

                    if (process != null)
                    {
                        process.Kill();
                    }
                    foreach (Process p in processes)
                        p.Dispose();
                }
            }
            printProcess.Dispose();
        }

        public void Print(byte[] data, string filename)
        {
            string fileName = Path.Combine(FileSystemHelper.GetTempFolder("GaldaRex10"), filename);

            if (!Directory.Exists(Path.GetDirectoryName(fileName)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            }
            // An existing file of the same name is deleted first, so printing "ticket.pdf" twice
            // reuses the same path.
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }

            using (FileStream fileStream = new FileStream(fileName, FileMode.Create))
            {
                fileStream.Write(data, 0, data.Length);

                fileStream.Close();
            }

            this.Print_FileName(fileName);
        }
    }
}
