using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace BZComponent.BZMethod
{
    public static class MyProcess
    {
        [DllImport("USER32.DLL", CharSet = CharSet.Auto)]
        private static extern int ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("USER32.DLL", CharSet = CharSet.Auto)]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        /// <summary>
        /// ShowWindow value that restores a minimized window to its normal size and position.
        /// </summary>
        private const int SW_NORMAL = 1;
        /// <summary>
        /// Returns the id of the first other process with the same name after restoring and
        /// focusing its main window, or 0 if no other copy is running.
        /// </summary>
        public static int ShowPrevProcess()
        {
            Process currentProcess = Process.GetCurrentProcess();//현재 실행중인 프로세스의 인스턴스를 반환합니다.
            Process[] ChkProcess = Process.GetProcessesByName(currentProcess.ProcessName);//(Process명)(잠재적 프로세스를 스캔하는 귀찮음 줄이는 방법)
            int curPId = currentProcess.Id;

            foreach (Process proc in ChkProcess)
            {
                if (proc.Id != curPId)
                {
                    ShowWindow(proc.MainWindowHandle, SW_NORMAL);
                    SetForegroundWindow(proc.MainWindowHandle);
                    return proc.Id;
                }
            }

            return 0; // 없을시 리턴 0
        }
        public static void ShowPrevProcess(IntPtr handle)
        {
            ShowWindow(handle, SW_NORMAL);
            SetForegroundWindow(handle);
        }
    }
}
