/*
 * Lets a second launch of the program pass the file path on its command line to an instance that
 * is already running, and then stop. At startup, ProcessBeforeStartup or
 * ProcessBeforeStartupForPad picks a target process. If there is one, it writes the path to a text
 * file next to the entry assembly and sends that process's main window a WM_COPYDATA message that
 * carries only a marker value. Inside the running instance, WndProc (hooked in by Registry) sees
 * the marker, reads and deletes the file, and hands the text to the open-document callback. The
 * shared file is the only carrier of the path, so both sides must resolve the same directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using PellaRa.BridaRa;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.UI.Common
{
    public class FileAssociationHelper
    {
        /// <summary>
        /// Set by Registry and invoked by WndProc, so Registry has to run before any marked message
        /// arrives.
        /// </summary>
        private Action<string> openDocumentCallback;


        /// <summary>
        /// 注册窗口，处理窗口消息
        /// </summary>
        /// <param name="window"></param>
        /// <param name="openDocumentCallback"></param>
        public void Registry(Window window, Action<string> openDocumentCallback)
        {
            AppHelper.Logger.Debug("Registry");

            this.openDocumentCallback = openDocumentCallback;
            // The window must already be attached to a presentation source (shown or with its
            // handle created), because the hook is added to its HwndSource.
            var source = (PresentationSource.FromVisual(window) as HwndSource);
            
            // From here on, WndProc sees every message of this window before WPF's normal handling
            // does.
            source.AddHook((WndProc));
        }

        /// <summary>
        /// Only a marked WM_COPYDATA is consumed; setting handled stops further processing of it,
        /// and every other message passes on untouched.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            switch (msg)
            {
                case WM_COPYDATA:
                    // Copies the COPYDATASTRUCT that lParam points to; only dwData is read, since
                    // the sender puts no payload in lpData.
                    CopyDataStruct dataStruct = (CopyDataStruct)System.Runtime.InteropServices.Marshal.PtrToStructure(lParam, typeof(CopyDataStruct));
                    // The marker must match the value sent in ProcessBeforeStartup; other
                    // WM_COPYDATA messages pass through unhandled, and so does a message whose
                    // file an earlier message has already read and deleted.
                    if (dataStruct.dwData == 20130920 && File.Exists(FileAssociationHelper.GetOpenFilePath()))
                    {
                        string filePath = FileAssociationHelper.GetOpenFilePath();

                        // Reads with the system default code page, which is the encoding
                        // ProcessBeforeStartup used to write it.
                        string filePaths = File.ReadAllText(filePath, System.Text.Encoding.Default);

                        // Deleting before the callback means the same path is delivered only once,
                        // even if the callback throws.
                        File.Delete(filePath);

                        openDocumentCallback(filePaths);

                        handled = true;
                    }
                    break;
                default:
                    break;
            }
            return hwnd;
        }



        /// <summary>
        /// 获取存储外部打开文件的临时文件路径
        /// </summary>
        /// <returns></returns>
        private static string GetOpenFilePath()
        {
            // Sender and receiver find the same file only when they run from the same directory;
            // FindPrevInstance enforces this by comparing module paths.
            string path = Assembly.GetEntryAssembly().Location;
            return Path.Combine(Path.GetDirectoryName(path), "open_file.txt");
        }

        /// <summary>
        /// 寻找上一个实例。
        /// </summary>
        /// <returns>上一个实例</returns>
        public static Process FindPrevInstance()
        {
            AppHelper.Logger.Debug("FindPrevInstance called.");

            Process currentProcess = Process.GetCurrentProcess();
            Process[] allProcesses = Process.GetProcessesByName(currentProcess.ProcessName);

            // Forward slashes are turned into backslashes so the string can match
            // MainModule.FileName exactly, using an ordinal, case-sensitive comparison.
            string moduleFileName = Assembly.GetEntryAssembly().Location.Replace("/", "\\");
            AppHelper.Logger.Debug("moduleFileName=" + moduleFileName);

            // Newest first, so if several copies of the same executable are running, the most
            // recently started one receives the file.
            foreach (var process in allProcesses.OrderByDescending(x => x.StartTime))
            {
                if (process.Id == currentProcess.Id)
                    continue;

                if (moduleFileName == process.MainModule.FileName)
                    return process;
            }
            return null;
        }


        /// <summary>
        /// 从命令行获取文件路径
        /// </summary>
        /// <returns></returns>
        public static string GetFilePathFromCommandLine()
        {
            // args[0] is the program itself, so exactly one extra argument is accepted: "app.exe
            // C:\d\a.pcr" gives 2 args, while no file or two files gives null.
            string[] args = Environment.GetCommandLineArgs();
            if (args.Length != 2)
                return null;

            // A relative argument resolves against the current directory, and FullName returns it
            // as an absolute path.
            FileInfo info = new FileInfo(args[1]);

            if (info.Exists)
                return info.FullName;
            return null;
        }

        /// <summary>
        /// 处理外部打开的文件
        /// </summary>
        /// <returns></returns>
        public static bool ProcessBeforeStartup()
        {
            // A return of true means continue normal startup; false means the file was handed to
            // another instance.
            AppHelper.Logger.Debug("ProcessBeforeStartup called.");

            string filePath = GetFilePathFromCommandLine();
            AppHelper.Logger.Debug("filePath=" + filePath);
            if (filePath == null)
                return true;

            Process process = FindPrevInstance();

            if (process == null)
            {
                AppHelper.Logger.Debug("not found prev instance");
                return true;
            }


            string openFilePath = GetOpenFilePath();

            // The file is written before the message is sent. SendMessage blocks until the
            // target's window procedure returns, so the target has read the file by the time this
            // call ends.
            File.WriteAllText(openFilePath, filePath, System.Text.Encoding.Default);

            // Every field is assigned because the struct is passed by ref; the null lpData and
            // zero cbData reflect that the path travels only in the file.
            CopyDataStruct data;
            data.lpData = null;
            data.dwData = 20130920;
            data.cbData = 0;

            SendMessage(process.MainWindowHandle, WM_COPYDATA, 0, ref data);

            return false;
        }

        /// <summary>
        /// 处理外部打开的文件
        /// </summary>
        /// <returns></returns>
        public static bool ProcessBeforeStartupForPad()
        {
            // Same hand-off as ProcessBeforeStartup, but the target is chosen from all same-name
            // processes, guided by a command parsed from the argument.
            AppHelper.Logger.Debug("ProcessBeforeStartup called.");

            string filePath = GetFilePathFromCommandLine();
            AppHelper.Logger.Debug("filePath=" + filePath);
            if (filePath == null)
                return true;

            List<Process> listProcess = FindPrevInstances();
            Process process = null;

            // Metro命令
            MetroCommand metroCommand = MetroCommandHelper.ParseMetroCommand(filePath);
            // An argument that does not parse as a command starts this instance normally.
            if(metroCommand == null)
            {
                return true;
            }

            // Metro命令为查看指定实验
            if("SEE".Equals(metroCommand.Command))
            {
                // 返回格式：“进程ID”,“实验名称”
                string[] results = CommunicateWithMetroUIHelper.GetRunningExperInfo();

                string processID = string.Empty;
                // Only a result of exactly two entries is used, and only its first entry (the
                // process id).
                if(results != null && results.Count() == 2)
                {
                    processID = results[0];
                }

                // 如果找到了实验名对应的文件才做相应的处理
                int iProcessID;
                // An empty or non-numeric id leaves process null; so does an id not found in the
                // list.
                if (!string.IsNullOrEmpty(processID) && int.TryParse(processID, out iProcessID))
                {
                    process = listProcess.Find(x => x.Id == iProcessID);
                }
            }

            if (process == null)
            {
                // With no chosen target, the instance starts normally while the list holds five or
                // fewer processes. With six or more, the earliest-started process receives the
                // file instead.
                if(listProcess.Count <= 5)
                {
                    AppHelper.Logger.Debug("not found prev instance");
                    return true;
                }

                process = listProcess.OrderBy(x => x.StartTime).ElementAt(0);
            }

            string openFilePath = GetOpenFilePath();

            File.WriteAllText(openFilePath, filePath, System.Text.Encoding.Default);

            CopyDataStruct data;
            data.lpData = null;
            data.dwData = 20130920;
            data.cbData = 0;

            SendMessage(process.MainWindowHandle, WM_COPYDATA, 0, ref data);

            return false;
        }

        /// <summary>
        /// 寻找所有实例列表。
        /// </summary>
        /// <returns>实例列表</returns>
        public static List<Process> FindPrevInstances()
        {
            AppHelper.Logger.Debug("FindPrevInstance called.");

            Process currentProcess = Process.GetCurrentProcess();
            Process[] allProcesses = Process.GetProcessesByName(currentProcess.ProcessName);

            string moduleFileName = Assembly.GetEntryAssembly().Location.Replace("/", "\\");
            AppHelper.Logger.Debug("moduleFileName=" + moduleFileName);

            // Unlike FindPrevInstance, no module path filter is applied; any process with the same
            // name is kept.
            List<Process> instances = allProcesses.ToList();
            instances.Remove(currentProcess);

            return instances;
        }

        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage(IntPtr hWnd, int msg, int wParam, ref CopyDataStruct lParam);

        /// <summary>
        /// The field order defines the marshalled layout read back in WndProc.
        /// </summary>
        public struct CopyDataStruct 
        {
            public int dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }

        /// <summary>
        /// Standard Windows message id for WM_COPYDATA.
        /// </summary>
        private const int WM_COPYDATA = 0x004A;
        private const int WM_NCLBUTTONDBLCLK = 0x00A3;
        private const int WM_NCLBUTTONDOWN = 0x00A1;
        private const int HTCAPTION = 0x0002;
    }
}
