/*
 * Runs the ipmiutil and ipmitool command-line programs against one selected address from a WPF
 * window and shows their output. LoadIni reads setting.ini beside the executable, and the update
 * methods copy its values into the controls. GenerateParameter then bakes the address, user and
 * password into one argument string per command, so it must rerun after any of them change. Button
 * handlers disable the buttons, run a command on a worker through Task.Run and re-enable them.
 * Output handlers append lines to text blocks and set the shared mIsSuccess flag that StartProcess
 * retries on. The mShouldRun, mForceStop and mIsBurningIn flags end the retry, polling and burn-in
 * loops.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace IPMIAdmin
{
    /// <summary>
    /// Window_Main.xaml 的互動邏輯
    /// </summary>
    public partial class Window_Main : Window
    {
        /// <summary>
        /// Stays false until Init has finished, so TextChanged and Checked events raised while Init
        /// fills the controls do not rewrite fields or the ini file.
        /// </summary>
        private bool mIsWindowLoaded = false;

        /// <summary>
        /// Open state of the setting, command list and download pages. Each page handler flips its
        /// own flag after showing or hiding the page, so true means the page is currently shown.
        /// </summary>
        private bool mIsSettingPage = false;
        private bool mIsCommandListPage = false;
        private bool mIsDownloadPage = false;
        /// <summary>
        /// Created by Init_IniPath and null until then, so LoadIni and SaveIni depend on Init
        /// having run.
        /// </summary>
        private Tools.IniManager mIniManager;

        private bool mIsClosingWindow = false;

        /// <summary>
        /// Appended to the window title in Init.
        /// </summary>
        private string mVersion = "_V0.8.2.4";

        public static object mFileIOLock = new object();

        /// <summary>
        /// Directory of the running executable, so setting.ini and the Log folder resolve next to
        /// the program whatever the current directory is.
        /// </summary>
        private static string mWorkingFolder = System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
        /// <summary>
        /// Ends with a separator so that file names can be appended directly; InitLog creates the
        /// folder.
        /// </summary>
        private static string mLogFolder = mWorkingFolder + "\\" + "Log" + "\\";
        /// <summary>
        /// Replaced with a BurnIn_ name at the start of every StartBurnIn run; burn-in progress
        /// lines go to this file inside mLogFolder.
        /// </summary>
        private string mLogFilename = "Log";

        /// <summary>
        /// Selects which download page and start button are used: true picks the ipmitool hpm
        /// upgrade page, false the ipmiutil HTTPS page.
        /// </summary>
        private bool mIsDownload_V2 = true;

        private string mPath_IPMI_UTIL;
        private string mPath_IPMI_TOOL;
        /// <summary>
        /// Batch file that Command_IPMI_TOOL_DownloadFile overwrites and then runs; LoadIni reads
        /// it, but SaveIni does not write it back.
        /// </summary>
        private string mPath_IPMI_TOOL_with_Pause;

        /// <summary>
        /// Start and end of the address range passed to the discover command; LoadIni replaces
        /// both.
        /// </summary>
        private string mPara_IP_Discovery_Start = "192.168.1.100";
        private string mPara_IP_Discovery_Stop = "192.168.1.110";

        /// <summary>
        /// Complete argument strings for each command, built by GenerateParameter from the selected
        /// address and credentials. They keep old values until GenerateParameter runs again.
        /// </summary>
        private string mPara_Connect;
        private string mPara_Discovery;
        private string mPara_CheckMCInfo;
        private string mPara_GetSensorInfo;
        private string mPara_Reset;
        private string mPara_Reboot;
        private string mPara_PowerDown;
        private string mPara_PowerUp;
        private string mPara_SEL_Info;
        private string mPara_SEL_List;
        private string mPara_SEL_Save;
        private string mPara_SEL_Clear;
        private string mPara_SEL_Add;
        private string mPara_SOL_Info;
        private string mPara_SOL;

        /// <summary>
        /// One process object shared by the connect and disconnect buttons, so disconnect can close
        /// what connect started.
        /// </summary>
        private static Process mProcess = new Process();
        public static string mPath_Terminal;
        public static string mPath_TeraTerm;

        /// <summary>
        /// Passed to every text-block helper call; Window_Closing sets it to false before stopping
        /// the tasks.
        /// </summary>
        private static bool mShowDetail = true;

        /// <summary>
        /// Address that every command targets, kept in step with tbx_selected by UpdateParameter.
        /// </summary>
        private string mPara_IP_Selected;
        private string mPara_USER = "admin";
        private string mPara_PW = "YOUR_PASSWORD";
        /// <summary>
        /// Rebuilt by GenerateParameter from mPara_USER and mPara_PW. The ipmiutil download reads
        /// it directly, so it also needs GenerateParameter to run after a credential change.
        /// </summary>
        private string mStr_UserAndPW = " -U admin -P YOUR_PASSWORD";

        /// <summary>
        /// Chosen in the SEL save and add dialogs and baked into the SEL arguments; a cancelled
        /// dialog sets it to an empty string.
        /// </summary>
        private string mPara_SEL_Filename_Save;
        private string mPara_SEL_Filename_Add;

        /// <summary>
        /// Passed to ipmitool as the -z value of the hpm upgrade. Text that does not parse as an
        /// integer leaves it at 0, because TryParse writes 0 on failure.
        /// </summary>
        private int mPktSize = 1000;

        /// <summary>
        /// Server address and remote path sent by the ipmiutil download, and the name the file is
        /// stored under. Two sets of text boxes edit these same three fields.
        /// </summary>
        private string mPara_HTTPS_Server_IP = "192.168.1.102";
        private string mPara_HTTPS_Remote_Server_Filepath = "/123/test.txt";
        private string mPara_HTTPS_Local_SD_Filename = "https.txt";

        /// <summary>
        /// File handed to the ipmitool hpm upgrade command.
        /// </summary>
        private string mPara_Download_V2_Local_Filename = "zephyr.hpm";

        private string mRemoteName = "";

        /// <summary>
        /// Cleared only by StopAllTask when the window closes. The retry loop, the download status
        /// loop and the burn-in waits all test it, so they end during shutdown.
        /// </summary>
        private bool mShouldRun = true;
        /// <summary>
        /// Outcome of the current StartProcess attempt. StartProcess seeds it, and the output
        /// handlers, which run on the process reader threads, overwrite it while the tool runs.
        /// </summary>
        private bool mIsSuccess = true;
        /// <summary>
        /// Set by the stop buttons and cleared at the start of each multi-step command. While it is
        /// set, StartProcess skips new attempts and the download status loop ends. It starts out
        /// true.
        /// </summary>
        private bool mForceStop = true;

        /// <summary>
        /// Fixed to true, so StartProcess keeps retrying a failing attempt until it succeeds, a
        /// stop is requested or the window closes.
        /// </summary>
        private readonly bool SHOULD_RETRY = true;
        private readonly int RETRY_TIMEOUT_MS = 10000;

        /// <summary>
        /// mDownloadStatus_Raw are original data from client. (Hex format)
        /// </summary>
        private string mDownloadStatus_Raw = "N/A";
        /// <summary>
        /// Two hex digits copied from the status reply; TranslatePercentage turns 64 into 100.
        /// </summary>
        private string mDownloadPercentage_Raw = "N/A";
        /// <summary>
        /// mDownloadStatus and mDownloadPercentage are for UI Display
        /// </summary>
        private string mDownloadStatus = "N/A";
        private string mDownloadPercentage = "N/A";

        /// <summary>
        /// Both switches are false, so the SOL button and the SEL commands run through ipmitool
        /// with lanplus arguments.
        /// </summary>
        private readonly bool IS_IPMI_UTIL = false;
        private readonly bool IS_SEL_USING_IPMI_UTIL = false;

        /// <summary>
        /// Collects the output lines of the current ipmiutil command so that, with HideDetail on,
        /// the result can be shown in one block after the command ends. The lock guards it because
        /// output and error lines arrive on separate reader threads.
        /// </summary>
        private string mLog_IPMI_UTIL_General = "";
        private object mLog_IPMI_UTIL_GeneralLock = new object();

        /// <summary>
        /// Mirror the AutoLog and HideDetail check boxes. With HideDetail on, per-line output is
        /// replaced by dots during retries and polls.
        /// </summary>
        private bool mSetting_AutoLogEnabled = false;
        private bool mSetting_HideDetailEnabled = true;
        /// <summary>
        /// Seconds to wait between retries and between download status polls. Both are multiplied
        /// by 1000 before Thread.Sleep, so 1 gives one second and 0 means no pause.
        /// </summary>
        private int mRetryDelayTime = 1;
        private int mGetStatusDelayTime = 1;

        /// <summary>
        /// Follows mSetting_AutoLogEnabled; it is passed as the log flag only for the retry lines
        /// in StartProcess.
        /// </summary>
        private bool mShouldLogDetail;

        /// <summary>
        /// Per-session log path set by InitLog. It is empty before then, so the constructor's log
        /// call receives an empty name.
        /// </summary>
        private string mDetailLogFileName = "";

        public Window_Main()
        {
            Tools.Utility_General.LogLineWithTime(mSetting_AutoLogEnabled, mDetailLogFileName, "Window_Main");
            InitializeComponent();
        }

        /// <summary>
        /// Init runs before the loaded flag is set, so the control events raised while values are
        /// written into the text boxes and check boxes are ignored.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Tools.Utility_General.LogLineWithTime(mSetting_AutoLogEnabled, mDetailLogFileName, "Window_Loaded (Main)");
            Init();
            mIsWindowLoaded = true;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Tools.Utility_General.LogLineWithTime(mSetting_AutoLogEnabled, mDetailLogFileName, "Window_Closed (Main)");
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Tools.Utility_General.LogLineWithTime(mSetting_AutoLogEnabled, mDetailLogFileName, "Window_Closing (Main)");
            // The steps run in order: mShouldRun is cleared through StopAllTask so worker loops
            // stop, then the current control values are saved, then the whole application shuts
            // down.
            mIsClosingWindow = true;
            mShowDetail = false;
            StopAllTask();
            SaveIni();
            Application.Current.Shutdown();
        }

        private void StopAllTask()
        {
            // StartProcess, the download status loop and the burn-in waits all test this flag, and
            // nothing sets it back to true.
            mShouldRun = false;
        }

        /// <summary>
        /// Static helper used by the disconnect button on the shared mProcess; a null process is
        /// ignored.
        /// </summary>
        private static void StopProcess(Process process)
        {
            if (process != null)
                process.Close();
        }

        private void Init()
        {
            // The log folder and file are set up before InitGeneral so that the LoadIni log line
            // has a file name.
            Title += mVersion;
            InitLog();
            InitGeneral();
        }

        private void InitGeneral()
        {
            // The ini manager must exist before LoadIniRelated reads from it. GenerateParameter
            // comes last because it bakes in the address and credentials that were just loaded.
            Init_IniPath();
            LoadIniRelated();
            GenerateParameter();
        }

        private void GenerateParameter()
        {
            mStr_UserAndPW = " -U " + mPara_USER + " -P " + mPara_PW;
            mPara_Connect = " health -N " + mPara_IP_Selected + mStr_UserAndPW + " -F lan2";
            mPara_Discovery = " discover -g " + " -b " + mPara_IP_Discovery_Start + " -e " + mPara_IP_Discovery_Stop;
            mPara_CheckMCInfo = " health -c -N " + mPara_IP_Selected + mStr_UserAndPW + " -F lan2";
            mPara_GetSensorInfo = " sensor -c -N " + mPara_IP_Selected + mStr_UserAndPW + " -F lan2";
            mPara_Reset = " reset -r -N " + mPara_IP_Selected + mStr_UserAndPW + " -F lan2";
            mPara_Reboot = " reset -c -N " + mPara_IP_Selected + mStr_UserAndPW + " -F lan2";
            mPara_PowerDown = " reset -d -N " + mPara_IP_Selected + mStr_UserAndPW + " -F lan2";
            mPara_PowerUp = " reset -u -N " + mPara_IP_Selected + mStr_UserAndPW + " -F lan2";
            // The switch is false, so the ipmitool branch is taken; only that branch sets the
            // clear and add arguments.
            if (IS_SEL_USING_IPMI_UTIL)
            {
                mPara_SEL_Info = " sel -v -N " + mPara_IP_Selected + mStr_UserAndPW + " -F lan2";
                mPara_SEL_List = " sel -N " + mPara_IP_Selected + mStr_UserAndPW + " -F lan2";
                mPara_SEL_Save = " sel -b " + mPara_SEL_Filename_Save + " -N " + mPara_IP_Selected + mStr_UserAndPW + " -F lan2";
            }
            else
            {
                mPara_SEL_Info = " -I lanplus -H " + mPara_IP_Selected + mStr_UserAndPW + " sel info";
                mPara_SEL_List = " -I lanplus -H " + mPara_IP_Selected + mStr_UserAndPW + " sel list";
                mPara_SEL_Save = " -I lanplus -H " + mPara_IP_Selected + mStr_UserAndPW + " sel save " + mPara_SEL_Filename_Save;
                mPara_SEL_Clear = " -I lanplus -H " + mPara_IP_Selected + mStr_UserAndPW + " raw 0x0a 0x47 0x69 0x98 0x43 0x4c 0x52 0xaa";
                mPara_SEL_Add = " -I lanplus -H " + mPara_IP_Selected + mStr_UserAndPW + " sel add " + mPara_SEL_Filename_Add;
            }
            mPara_SOL_Info = " -I lanplus -H " + mPara_IP_Selected + mStr_UserAndPW + " sol info";
            // This also sets the SOL button tooltip, so the method has to run on the UI thread.
            if (IS_IPMI_UTIL)
            {
                btn_sol.ToolTip = "SOL (IPMIUTIL)";
                mPara_SOL = " sol -a -N " + mPara_IP_Selected + mStr_UserAndPW + " -F lan2";
            }
            else
            {
                btn_sol.ToolTip = "SOL (IPMITOOL)";
                mPara_SOL = " -I lanplus -H " + mPara_IP_Selected + mStr_UserAndPW + " sol activate";
            }
        }

        private void InitLog()
        {
            // CreateDirectory does nothing when the folder already exists, so later starts reuse
            // the same folder.
            Directory.CreateDirectory(mLogFolder);
            mDetailLogFileName = GenerateNewLogName();
        }

        private string GenerateNewLogName()
        {
            // The name is built from the local time down to milliseconds, with underscores between
            // the parts, so each session writes to its own file.
            return mLogFolder + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fff") + ".txt";
        }

        private void Init_IniPath()
        {
            mIniManager = new Tools.IniManager(mWorkingFolder + "\\setting.ini");
        }

        private void LoadIniRelated()
        {
            LoadIni();
            UpdateTextBox();
            // LoadIni must come first because the two update methods copy its fields into the
            // controls.
            UpdateCheckBox();
        }

        private void EnableButtons(bool enable)
        {
            // The body runs on the UI thread through Dispatcher.Invoke, which waits until the
            // change has been applied.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // The four page brushes are window resources, so changing their colour greys out
                // or restores every element that uses them.
                SolidColorBrush scb_general = (SolidColorBrush)Resources["FillBrush_General"];
                if (enable)
                {
                    scb_general.Color = Colors.Black;
                }
                else
                {
                    scb_general.Color = Colors.DarkGray;
                }
                SolidColorBrush scb_commandlist = (SolidColorBrush)Resources["FillBrush_Page_CmdList"];
                if (enable)
                {
                    scb_commandlist.Color = Colors.Black;
                }
                else
                {
                    scb_commandlist.Color = Colors.DarkGray;
                }
                SolidColorBrush scb_setting = (SolidColorBrush)Resources["FillBrush_Page_Setting"];
                if (enable)
                {
                    scb_setting.Color = Colors.Black;
                }
                else
                {
                    scb_setting.Color = Colors.DarkGray;
                }
                SolidColorBrush scb_download = (SolidColorBrush)Resources["FillBrush_Page_Download"];
                if (enable)
                {
                    scb_download.Color = Colors.Black;
                }
                else
                {
                    scb_download.Color = Colors.DarkGray;
                }
                // The toolbar buttons are switched together; page handlers re-enable their own
                // button afterwards so the page can be closed again.
                btn_discovery.IsEnabled = enable;
                btn_mc.IsEnabled = enable;
                btn_reset.IsEnabled = enable;
                btn_powerdown.IsEnabled = enable;
                btn_powerup.IsEnabled = enable;
                btn_sensor.IsEnabled = enable;
                btn_download_file.IsEnabled = enable;
                btn_sel_clear.IsEnabled = enable;
                btn_sel_add.IsEnabled = enable;
                btn_sel_info.IsEnabled = enable;
                btn_sel_list.IsEnabled = enable;
                btn_sel_save.IsEnabled = enable;
                btn_sol.IsEnabled = enable;
                btn_setting.IsEnabled = enable;
                btn_save_ini.IsEnabled = enable;
                btn_load_ini.IsEnabled = enable;
                btn_cmd_list.IsEnabled = enable;
                btn_open_commandlist.IsEnabled = enable;
            }));
        }

        /// <summary>
        /// Only the start button of the active download page is switched, together with that page's
        /// open and close button and its brush.
        /// </summary>
        private void EnableDownloadStart(bool enable)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                SolidColorBrush scb_download = (SolidColorBrush)Resources["FillBrush_Page_Download"];
                if (enable)
                {
                    scb_download.Color = Colors.Black;
                }
                else
                {
                    scb_download.Color = Colors.DarkGray;
                }
                if (mIsDownload_V2)
                {
                    btn_download_v2_file_start.IsEnabled = enable;
                } else
                {
                    btn_download_file_start.IsEnabled = enable;
                }
                btn_download_file.IsEnabled = enable;
            }));
        }

        private void btn_connect_Click(object sender, RoutedEventArgs e)
        {
            Tools.Utility_TextBlockInline.TbkInlinesAdd_Highlight("btn_connect_Click" + "\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
            // Shell execution gives ipmiutil its own console window; nothing is redirected, so
            // there is no output to read here.
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.UseShellExecute = true;
            startInfo.CreateNoWindow = false;
            startInfo.RedirectStandardOutput = false;
            startInfo.RedirectStandardError = false;
            startInfo.RedirectStandardInput = false;
            startInfo.FileName = mPath_IPMI_UTIL;
            startInfo.Arguments = mPara_Connect;
            Tools.Utility_General.LogLineWithTime(mSetting_AutoLogEnabled, mDetailLogFileName, HidePassword(startInfo.FileName + startInfo.Arguments));
            startInfo.WindowStyle = ProcessWindowStyle.Normal;
            mProcess.StartInfo = startInfo;
            mProcess.Start();
            // WaitForExit runs on the UI thread here, so the window stops responding until the
            // health command exits.
            mProcess.WaitForExit();
        }

        private void btn_disconnect_Click(object sender, RoutedEventArgs e)
        {
            Tools.Utility_TextBlockInline.TbkInlinesAdd_Highlight("btn_disconnect_Click" + "\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
            // Closes the shared process object that the connect button started.
            StopProcess(mProcess);
        }

        async private void btn_power_reboot_Click(object sender, RoutedEventArgs e)
        {
            Tools.Utility_TextBlockInline.TbkInlinesAdd_Highlight("btn_power_reboot_Click" + "\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
            // Buttons stay disabled for the whole awaited command; the returned bool is not
            // examined.
            EnableButtons(false);
            await RebootAsync();
            EnableButtons(true);
        }

        private async void btn_discovery_Click(object sender, RoutedEventArgs e)
        {
            Tools.Utility_TextBlockInline.TbkInlinesAdd_Highlight("btn_discovery_Click" + "\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
            EnableButtons(false);
            await DiscoveryAsync();
            EnableButtons(true);
        }

        async private void btn_mc_Click(object sender, RoutedEventArgs e)
        {
            Tools.Utility_TextBlockInline.TbkInlinesAdd_Highlight("btn_mc_Click" + "\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
            EnableButtons(false);
            await CheckMCInfoAsync();
            EnableButtons(true);
        }

        async private void btn_sensor_Click(object sender, RoutedEventArgs e)
        {
            Tools.Utility_TextBlockInline.TbkInlinesAdd_Highlight("btn_sensor_Click" + "\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
            EnableButtons(false);
            await GetSensorInfoAsync();
            EnableButtons(true);
        }

        async private void btn_reset_Click(object sender, RoutedEventArgs e)
        {
            Tools.Utility_TextBlockInline.TbkInlinesAdd_Highlight("btn_reset_Click" + "\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
            EnableButtons(false);
            await ResetAsync();
            EnableButtons(true);
        }

        async private void btn_powerdown_Click(object sender, RoutedEventArgs e)
        {
            Tools.Utility_TextBlockInline.TbkInlinesAdd_Highlight("btn_powerdown_Click" + "\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
            EnableButtons(false);
            await PowerDownAsync();
            EnableButtons(true);
        }

        async private void btn_powerup_Click(object sender, RoutedEventArgs e)
        {
            Tools.Utility_TextBlockInline.TbkInlinesAdd_Highlight("btn_powerup_Click" + "\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
            EnableButtons(false);
            await PowerUpAsync();
            EnableButtons(true);
        }

        async private void btn_sel_info_Click(object sender, RoutedEventArgs e)
        {
            Tools.Utility_TextBlockInline.TbkInlinesAdd_Highlight("btn_sel_info_Click" + "\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
            EnableButtons(false);
            await SELInfoAsync();
            EnableButtons(true);
        }

        async private void btn_sel_list_Click(object sender, RoutedEventArgs e)
        {
            Tools.Utility_TextBlockInline.TbkInlinesAdd_Highlight("btn_sel_list_Click" + "\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
            EnableButtons(false);
            await SELListAsync();
            EnableButtons(true);
        }

        async private void btn_sel_clear_Click(object sender, RoutedEventArgs e)
        {
            Tools.Utility_TextBlockInline.TbkInlinesAdd_Highlight("btn_sel_clear_Click" + "\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
            EnableButtons(false);
            await SELClearAsync();
            EnableButtons(true);
        }

        async private void btn_sel_add_Click(object sender, RoutedEventArgs e)
        {
            Tools.Utility_TextBlockInline.TbkInlinesAdd_Highlight("btn_sel_add_Click" + "\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            // The default name and filter are set only on the ipmitool SEL route, which is the one
            // taken since the switch is false.
            if (!IS_SEL_USING_IPMI_UTIL)
            {
                openFileDialog.FileName = "sellistadd.txt";
                openFileDialog.Filter = "Add SEL Entry(*.txt)|*.txt";
            }
            Nullable<bool> result = openFileDialog.ShowDialog();
            // ShowDialog returns true only when a file was chosen; GenerateParameter bakes the
            // name into the add arguments before the command runs.
            if (result.Value)
            {
                mPara_SEL_Filename_Add = openFileDialog.FileName;
                GenerateParameter();
                EnableButtons(false);
                await SELAddAsync();
                EnableButtons(true);
            }
            else
            {
                mPara_SEL_Filename_Add = "";
            }
        }

        async private void btn_sel_save_Click(object sender, RoutedEventArgs e)
        {
            Tools.Utility_TextBlockInline.TbkInlinesAdd_Highlight("btn_sel_save_Click" + "\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            // The ipmiutil route saves a binary .bin file, and the ipmitool route saves a .txt
            // file.
            if (IS_SEL_USING_IPMI_UTIL)
            {
                saveFileDialog.FileName = "sellistsave.bin";
                saveFileDialog.Filter = "Save SEL to File (*.bin)|*.bin";
            }
            else
            {
                saveFileDialog.FileName = "sellistsave.txt";
                saveFileDialog.Filter = "Save SEL to File (*.txt)|*.txt";
            }
            Nullable<bool> result = saveFileDialog.ShowDialog();
            if (result.Value)
            {
                mPara_SEL_Filename_Save = saveFileDialog.FileName;
                GenerateParameter();
                EnableButtons(false);
                await SELSaveAsync();
                EnableButtons(true);
            }
            else
            {
                mPara_SEL_Filename_Save = "";
            }
        }

        async private void btn_sol_Click(object sender, RoutedEventArgs e)
        {
            Tools.Utility_TextBlockInline.TbkInlinesAdd_Highlight("btn_sol_Click" + "\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
            if (!IS_IPMI_UTIL) // As ipmitool, need to check information before start SOL
            {
                EnableButtons(false);
                await SOLInfoAsync();
                EnableButtons(true);
            }
            // SOL blocks its worker until the console window closes, so the buttons stay disabled
            // for the whole session.
            EnableButtons(false);
            await SOLAsync();
            EnableButtons(true);
        }

        private void btn_clear_log_Click(object sender, RoutedEventArgs e)
        {
            Tools.Utility_TextBlockInline.TbkInlinesAdd_Highlight("btn_clear_log_Click" + "\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
            tbk_detail.Text = "";
        }

        private void btn_cmd_list_Click(object sender, RoutedEventArgs e)
        {
            // Opening the page disables every toolbar button and then re-enables only the one
            // clicked, so that it can close the page. Reloading the ini and running
            // GenerateParameter make the listed commands use the stored values.
            if (mIsCommandListPage == false)
            {
                EnableButtons(false);
                Button buttonObject = sender as Button;
                buttonObject.IsEnabled = true;
                SolidColorBrush scb = (SolidColorBrush)Resources["FillBrush_Page_CmdList"];
                scb.Color = Colors.Black;
                g_page_commandlist.Visibility = Visibility.Visible;
                LoadIni();
                GenerateParameter();
                UpdateCommandList();
            }
            else
            {
                g_page_commandlist.Visibility = Visibility.Hidden;
                EnableButtons(true);
            }
            // Toggled after the branch, so the next click takes the other path.
            mIsCommandListPage = !mIsCommandListPage;
        }

        private void UpdateCommandList()
        {
            List<IPMI_CMD> commands = new List<IPMI_CMD>();
            // Retry delay in milliseconds, so 1 second gives 1000. With the ipmitool route the SEL
            // rows show 0, because those commands run once through Command_IPMI_TOOL without
            // retries.
            int delay_General = mRetryDelayTime * 1000;
            string path_SEL = IS_SEL_USING_IPMI_UTIL ? mPath_IPMI_UTIL : mPath_IPMI_TOOL;
            int delay_SEL = IS_SEL_USING_IPMI_UTIL ? delay_General : 0;
            AddCommand(commands, "Connect", mPath_IPMI_UTIL + mPara_Connect, 0);
            AddCommand(commands, "Discovery", mPath_IPMI_UTIL + mPara_Discovery, 0);
            AddCommand(commands, "CheckMCInfo", mPath_IPMI_UTIL + mPara_CheckMCInfo, delay_General);
            AddCommand(commands, "GetSensorInfo", mPath_IPMI_UTIL + mPara_GetSensorInfo, delay_General);
            AddCommand(commands, "Reset", mPath_IPMI_UTIL + mPara_Reset, delay_General);
            AddCommand(commands, "Reboot", mPath_IPMI_UTIL + mPara_Reboot, delay_General);
            AddCommand(commands, "PowerDown", mPath_IPMI_UTIL + mPara_PowerDown, delay_General);
            AddCommand(commands, "PowerUp", mPath_IPMI_UTIL + mPara_PowerUp, delay_General);
            AddCommand(commands, "SOL Info", mPath_IPMI_TOOL + mPara_SOL_Info, 0);
            AddCommand(commands, "SOL", (IS_IPMI_UTIL ? mPath_IPMI_UTIL : mPath_IPMI_TOOL) + mPara_SOL, 0);
            AddCommand(commands, "SEL Info", path_SEL + mPara_SEL_Info, delay_SEL);
            AddCommand(commands, "SEL List", path_SEL + mPara_SEL_List, delay_SEL);
            AddCommand(commands, "SEL Clear", path_SEL + mPara_SEL_Clear, delay_SEL);
            dg_commandlist.ItemsSource = commands;
        }

        private void AddCommand(List<IPMI_CMD> commands, string description, string command, int delay_MS)
        {
            // Index is one-based, so the first row gets 1; the command text is shown with the
            // password masked.
            commands.Add(new IPMI_CMD { Index = commands.Count + 1, Delay_MS = delay_MS, Description = description, Command = HidePassword(command) });
        }

        /// <summary>
        /// Same page toggle as the command list, but closing the page also writes every setting
        /// back to the ini file before the buttons return.
        /// </summary>
        private void btn_setting_Click(object sender, RoutedEventArgs e)
        {
            if (mIsSettingPage == false)
            {
                EnableButtons(false);
                Button buttonObject = sender as Button;
                buttonObject.IsEnabled = true;
                SolidColorBrush scb = (SolidColorBrush)Resources["FillBrush_Page_Setting"];
                scb.Color = Colors.Black;
                g_page_setting.Visibility = Visibility.Visible;
                LoadIni();
            }
            else
            {
                g_page_setting.Visibility = Visibility.Hidden;
                SaveIni();
                EnableButtons(true);
            }
            mIsSettingPage = !mIsSettingPage;
        }
        private void btn_load_ini_Click(object sender, RoutedEventArgs e)
        {
            LoadIniRelated();
        }

        private void btn_save_ini_Click(object sender, RoutedEventArgs e)
        {
            SaveIni();
        }

        /// <summary>
        /// The third argument of each read is the default handed to the ini manager. Numbers and
        /// flags go through TryParse, which leaves 0 or false when the stored text does not parse,
        /// so a PktSize of abc gives 0.
        /// </summary>
        private void LoadIni()
        {
            Tools.Utility_General.LogLineWithTime(mSetting_AutoLogEnabled, mDetailLogFileName, "LoadIni");
            mPara_IP_Selected           = mIniManager.ReadIniFile("IPMI", "IP_Selected", "192.168.1.103");
            mPara_IP_Discovery_Start    = mIniManager.ReadIniFile("IPMI", "IP_Discovery_Start", "192.168.1.100");
            mPara_IP_Discovery_Stop     = mIniManager.ReadIniFile("IPMI", "IP_Discovery_Stop", "192.168.1.110");
            mPath_IPMI_UTIL             = mIniManager.ReadIniFile("IPMI", "UTIL", ".\\ipmiutil.exe");
            mPath_IPMI_TOOL             = mIniManager.ReadIniFile("IPMI", "TOOL", ".\\ipmitool.exe");
            mPara_USER                  = mIniManager.ReadIniFile("IPMI", "USER", mPara_USER);
            // The user and password defaults are the current field values, so a missing key keeps
            // what is already in memory.
            mPara_PW                    = mIniManager.ReadIniFile("IPMI", "PW", mPara_PW);
            mPath_IPMI_TOOL_with_Pause   = mIniManager.ReadIniFile("IPMI", "TOOL_WITH_PAUSE", ".\\ipmitool_with_pause.bat");

            mPara_HTTPS_Server_IP               = mIniManager.ReadIniFile("HTTPS", "IP", "192.168.1.102");
            mPara_HTTPS_Remote_Server_Filepath  = mIniManager.ReadIniFile("HTTPS", "FilePath", "/123/test.txt");
            mPara_HTTPS_Local_SD_Filename       = mIniManager.ReadIniFile("HTTPS", "FileName", "https.txt");

            mPara_Download_V2_Local_Filename = mIniManager.ReadIniFile("Download_V2", "FileName", "zephyr.hpm");
            int.TryParse(mIniManager.ReadIniFile("Download_V2", "PktSize", string.Format("{0}", mPktSize)), out mPktSize);

            bool.TryParse(mIniManager.ReadIniFile("Setting", "AutoLog", "False"), out mSetting_AutoLogEnabled);
            bool.TryParse(mIniManager.ReadIniFile("Setting", "HideDetail", "True"), out mSetting_HideDetailEnabled);
            // The detail-log flag follows the AutoLog setting.
            mShouldLogDetail = mSetting_AutoLogEnabled;
            int.TryParse(mIniManager.ReadIniFile("Setting", "RetryDelayTime(Sec)", string.Format("{0}", mRetryDelayTime)), out mRetryDelayTime);
            int.TryParse(mIniManager.ReadIniFile("Setting", "GetStatusDelayTime(Sec)", string.Format("{0}", mGetStatusDelayTime)), out mGetStatusDelayTime);
            // This key is only read here; SaveIni does not write it.
            int.TryParse(mIniManager.ReadIniFile("BurnIn", "DelayMs", "1000"), out mBurnInDelayMs);
        }

        /// <summary>
        /// Several values come from text boxes rather than fields, so the controls must already
        /// hold the loaded values. The loaded flag keeps TextChanged from calling this method while
        /// Init is still filling them.
        /// </summary>
        private void SaveIni()
        {
            mIniManager.WriteIniFile("IPMI", "UTIL", mPath_IPMI_UTIL);
            mIniManager.WriteIniFile("IPMI", "TOOL", mPath_IPMI_TOOL);

            mIniManager.WriteIniFile("IPMI", "IP_Selected", tbx_selected.Text);
            mIniManager.WriteIniFile("IPMI", "IP_Discovery_Start", tbx_discovery_start.Text);
            mIniManager.WriteIniFile("IPMI", "IP_Discovery_Stop", tbx_discovery_stop.Text);
            mIniManager.WriteIniFile("IPMI", "USER", mPara_USER);
            mIniManager.WriteIniFile("IPMI", "PW", mPara_PW);

            mIniManager.WriteIniFile("HTTPS", "IP", mPara_HTTPS_Server_IP);
            mIniManager.WriteIniFile("HTTPS", "FilePath", mPara_HTTPS_Remote_Server_Filepath);
            mIniManager.WriteIniFile("HTTPS", "FileName", mPara_HTTPS_Local_SD_Filename);

            mIniManager.WriteIniFile("Download_V2", "FileName", tbx_download_v2_local_file_name.Text);
            mIniManager.WriteIniFile("Download_V2", "PktSize", tbx_download_v2_pktsize.Text);

            // IsChecked is a nullable bool and is passed through as it is.
            mIniManager.WriteIniFile("Setting", "AutoLog", cbx_autolog.IsChecked);
            mIniManager.WriteIniFile("Setting", "HideDetail", cbx_hidedetail.IsChecked);
            mIniManager.WriteIniFile("Setting", "RetryDelayTime(Sec)", tbx_retrydelay_sec.Text);
            mIniManager.WriteIniFile("Setting", "GetStatusDelayTime(Sec)", tbx_getstatusdelay_sec.Text);
        }

        private void btn_download_file_Click(object sender, RoutedEventArgs e)
        {
            if (mIsDownloadPage == false)
            {
                EnableButtons(false);

                Button buttonObject = sender as Button;
                buttonObject.IsEnabled = true;
                SolidColorBrush scb = (SolidColorBrush)Resources["FillBrush_Page_Download"];
                scb.Color = Colors.Black;
                // Only the page that matches mIsDownload_V2 is shown or hidden.
                if (mIsDownload_V2)
                {
                    g_page_download_v2.Visibility = Visibility.Visible;
                } else
                {
                    g_page_download.Visibility = Visibility.Visible;
                }
                LoadIni();
            }
            else
            {
                if (mIsDownload_V2)
                {
                    g_page_download_v2.Visibility = Visibility.Hidden;
                }
                else
                {
                    g_page_download.Visibility = Visibility.Hidden;
                }
                SaveIni();
                EnableButtons(true);
            }
            mIsDownloadPage = !mIsDownloadPage;
        }

        async private void btn_download_file_start_Click(object sender, RoutedEventArgs e)
        {
            // One handler serves both start buttons; the sender decides which download runs, and
            // only that page's controls are disabled meanwhile.
            if (sender.Equals(btn_download_v2_file_start))
            {
                Tools.Utility_TextBlockInline.TbkInlinesAdd_Highlight("btn_download_v2_file_start_Click" + "\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
                EnableDownloadStart(false);
                await DownloadFileV2Async();
                EnableDownloadStart(true);
            }
            else if (sender.Equals(btn_download_file_start))
            {
                Tools.Utility_TextBlockInline.TbkInlinesAdd_Highlight("btn_download_file_start_Click" + "\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
                EnableDownloadStart(false);
                await DownloadFileAsync();
                EnableDownloadStart(true);
            }

        }

        private void btn_retry_stop_Click(object sender, RoutedEventArgs e)
        {
            // Read by StartProcess and the download status loop; a tool that is already running is
            // not interrupted, and the flag takes effect at their next check.
            mForceStop = true;
        }

        private void btn_download_file_stop_Click(object sender, RoutedEventArgs e)
        {
            mForceStop = true;
        }

        private void btn_clear_log_download_Click(object sender, RoutedEventArgs e)
        {
            Tools.Utility_TextBlockInline.TbkInlinesAdd_Highlight("btn_clear_log_download_Click" + "\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
            tbk_detail_download.Text = "";
        }

        private void btn_stop_burn_in_Click(object sender, RoutedEventArgs e)
        {
            // Ends burn-in after the current round: mForceStop makes the running download skip its
            // remaining steps, and clearing mIsBurningIn ends the while test.
            mForceStop = true;
            mIsBurningIn = false;
            SetBurnInMask(false);
        }

        private void btn_Click_ForBurnIn(object sender, RoutedEventArgs e)
        {
            mForceStop = false;
            StartBurnIn();
        }

        private void cbx_Checked(object sender, RoutedEventArgs e)
        {
            // Ignored until loading is done, because UpdateCheckBox changes IsChecked during Init
            // and raises this event.
            if (mIsWindowLoaded)
            {
                if (sender.Equals(cbx_autolog))
                {
                    mSetting_AutoLogEnabled = (sender as CheckBox).IsChecked.Value;
                    mShouldLogDetail = mSetting_AutoLogEnabled;
                }
                else if (sender.Equals(cbx_hidedetail))
                {
                    mSetting_HideDetailEnabled = (sender as CheckBox).IsChecked.Value;
                }
            }
        }

        private void tbx_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (mIsWindowLoaded)
            {
                // Every keystroke updates the matching field, rebuilds the argument strings and
                // writes the whole ini file.
                UpdateParameter(sender);
                SaveIni();
            }
        }

        /// <summary>
        /// The server address, path and file name each go to two text boxes, because the settings
        /// area and the download page both edit them.
        /// </summary>
        private void UpdateTextBox()
        {
            Tools.Utility_General.LogLineWithTime(mSetting_AutoLogEnabled, mDetailLogFileName, "UpdateTextBox");
            // command list
            tbx_discovery_start.Text    = mPara_IP_Discovery_Start;
            tbx_discovery_stop.Text     = mPara_IP_Discovery_Stop;
            tbx_selected.Text           = mPara_IP_Selected;
            tbx_user.Text               = mPara_USER;
            tbx_pw.Text                 = mPara_PW;

            // HTTPS
            tbx_Server_IP.Text      = mPara_HTTPS_Server_IP;
            tbx_file_path.Text      = mPara_HTTPS_Remote_Server_Filepath;
            tbx_file_name.Text      = mPara_HTTPS_Local_SD_Filename;
            tbx_download_v2_local_file_name.Text = mPara_Download_V2_Local_Filename;
            tbx_download_v2_pktsize.Text         = mPktSize.ToString();

            // download file page
            tbx_https_ip.Text = mPara_HTTPS_Server_IP;
            tbx_https_remote_file_path.Text     = mPara_HTTPS_Remote_Server_Filepath;
            tbx_https_local_file_name.Text      = mPara_HTTPS_Local_SD_Filename;

            // setting
            tbx_retrydelay_sec.Text         = mRetryDelayTime.ToString();
            tbx_getstatusdelay_sec.Text     = mGetStatusDelayTime.ToString();
        }

        private void UpdateCheckBox()
        {
            cbx_autolog.IsChecked       = mSetting_AutoLogEnabled;
            cbx_hidedetail.IsChecked    = mSetting_HideDetailEnabled;
        }

        private string GetMPara_IP()
        {
            return mPara_IP_Selected;
        }

        /// <summary>
        /// Compares the sender with each text box. The two sets of HTTPS boxes write the same
        /// fields, so the box edited last wins. Integer boxes use TryParse, so text that is not a
        /// number sets the field to 0.
        /// </summary>
        private void UpdateParameter(object sender)
        {
            Tools.Utility_General.LogLineWithTime(mSetting_AutoLogEnabled, mDetailLogFileName, "UpdateParameter");
            if (sender.Equals(tbx_discovery_start))
            {
                mPara_IP_Discovery_Start = tbx_discovery_start.Text;
            }
            if (sender.Equals(tbx_discovery_stop))
            {
                mPara_IP_Discovery_Stop = tbx_discovery_stop.Text;
            }
            if (sender.Equals(tbx_selected))
            {
                mPara_IP_Selected = tbx_selected.Text;
            }

            if (sender.Equals(tbx_Server_IP))
            {
                mPara_HTTPS_Server_IP = tbx_Server_IP.Text;
            }
            if (sender.Equals(tbx_file_path))
            {
                mPara_HTTPS_Remote_Server_Filepath = tbx_file_path.Text;
            }
            if (sender.Equals(tbx_file_name))
            {
                mPara_HTTPS_Local_SD_Filename = tbx_file_name.Text;
            }
            if (sender.Equals(tbx_https_ip))
            {
                mPara_HTTPS_Server_IP = tbx_https_ip.Text;
            }
            if (sender.Equals(tbx_https_remote_file_path))
            {
                mPara_HTTPS_Remote_Server_Filepath = tbx_https_remote_file_path.Text;
            }
            if (sender.Equals(tbx_https_local_file_name))
            {
                mPara_HTTPS_Local_SD_Filename = tbx_https_local_file_name.Text;
            }
            if (sender.Equals(tbx_download_v2_local_file_name))
            {
                mPara_Download_V2_Local_Filename = tbx_download_v2_local_file_name.Text;
            }
            if (sender.Equals(tbx_download_v2_pktsize))
            {
                int.TryParse(tbx_download_v2_pktsize.Text, out mPktSize);
            }
            if (sender.Equals(tbx_getstatusdelay_sec))
            {
                int.TryParse(tbx_getstatusdelay_sec.Text, out mGetStatusDelayTime);
            }
            if (sender.Equals(tbx_retrydelay_sec))
            {
                int.TryParse(tbx_retrydelay_sec.Text, out mRetryDelayTime);
            }
            if (sender.Equals(tbx_user))
            {
                mPara_USER = tbx_user.Text;
            }
            if (sender.Equals(tbx_pw))
            {
                mPara_PW = tbx_pw.Text;
            }
            // Rebuilt after every edit so that the next command uses the new value.
            GenerateParameter();
        }

        /// <summary>
        /// Tag remembers whether the view sits at the bottom. A scroll with no content growth
        /// recomputes it, and content growth while it is true scrolls to the end. Example: the user
        /// scrolls up, ScrollableHeight exceeds VerticalOffset, Tag becomes false, and new output
        /// no longer pulls the view down.
        /// </summary>
        private void sv_log_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var scrollViewer = sender as ScrollViewer;

            bool autoScroll = true;
            if (scrollViewer.Tag != null)
            {
                autoScroll = (bool)scrollViewer.Tag;
            }

            if (e.ExtentHeightChange == 0)
            {
                autoScroll = scrollViewer.ScrollableHeight == scrollViewer.VerticalOffset;
            }
            else if (autoScroll == true)
            {
                scrollViewer.ScrollToEnd();
            }
            scrollViewer.Tag = autoScroll;

            e.Handled = true;
        }

        /// <summary>
        /// Same follow-the-bottom logic as sv_log_ScrollChanged, kept separately in this viewer's
        /// own Tag.
        /// </summary>
        private void sv_command_list_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var scrollViewer = sender as ScrollViewer;

            bool autoScroll = true;
            if (scrollViewer.Tag != null)
            {
                autoScroll = (bool)scrollViewer.Tag;
            }

            if (e.ExtentHeightChange == 0)
            {
                autoScroll = scrollViewer.ScrollableHeight == scrollViewer.VerticalOffset;
            }
            else if (autoScroll == true)
            {
                scrollViewer.ScrollToEnd();
            }
            scrollViewer.Tag = autoScroll;

            e.Handled = true;
        }

        /// <summary>
        /// Same follow-the-bottom logic again, for the download page log.
        /// </summary>
        private void sv_log_download_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var scrollViewer = sender as ScrollViewer;

            bool autoScroll = true;
            if (scrollViewer.Tag != null)
            {
                autoScroll = (bool)scrollViewer.Tag;
            }

            if (e.ExtentHeightChange == 0)
            {
                autoScroll = scrollViewer.ScrollableHeight == scrollViewer.VerticalOffset;
            }
            else if (autoScroll == true)
            {
                scrollViewer.ScrollToEnd();
            }
            scrollViewer.Tag = autoScroll;

            e.Handled = true;
        }

        /// <summary>
        /// Discovery uses Command_IPMI_UTIL, which runs once without retries; the other ipmiutil
        /// commands go through Command_IPMI_UTIL_General and its retry loop.
        /// </summary>
        private Task<bool> DiscoveryAsync()
        {
            return Task.Run(() =>
            {
                return Command_IPMI_UTIL(mPara_Discovery, "Discovery");
            });
        }

        private Task<bool> CheckMCInfoAsync()
        {
            return Task.Run(() =>
            {
                return Command_IPMI_UTIL_General(mPara_CheckMCInfo, "CheckMCInfo");
            });
        }

        private Task<bool> GetSensorInfoAsync()
        {
            return Task.Run(() =>
            {
                return Command_IPMI_UTIL_General(mPara_GetSensorInfo, "GetSensorInfo");
            });
        }

        private Task<bool> ResetAsync()
        {
            return Task.Run(() =>
            {
                return Command_IPMI_UTIL_General(mPara_Reset, "Reset");
            });
        }

        private Task<bool> RebootAsync()
        {
            return Task.Run(() =>
            {
                return Command_IPMI_UTIL_General(mPara_Reboot, "Reboot");
            });
        }

        private Task<bool> PowerDownAsync()
        {
            return Task.Run(() =>
            {
                return Command_IPMI_UTIL_General(mPara_PowerDown, "PowerDown");
            });
        }

        private Task<bool> PowerUpAsync()
        {
            return Task.Run(() =>
            {
                return Command_IPMI_UTIL_General(mPara_PowerUp, "PowerUp");
            });
        }

        /// <summary>
        /// The branch is fixed by IS_SEL_USING_IPMI_UTIL; because it is false, the SEL commands run
        /// once through ipmitool.
        /// </summary>
        private Task<bool> SELInfoAsync()
        {
            if (IS_SEL_USING_IPMI_UTIL)
            {
                return Task.Run(() =>
                {
                    return Command_IPMI_UTIL_General(mPara_SEL_Info, "SEL Info");
                });
            }
            else
            {
                return Task.Run(() =>
                {
                    return Command_IPMI_TOOL(mPara_SEL_Info, "SEL Info");
                });
            }
        }

        private Task<bool> SELListAsync()
        {
            if (IS_SEL_USING_IPMI_UTIL)
            {
                return Task.Run(() =>
                {
                    return Command_IPMI_UTIL_General(mPara_SEL_List, "SEL List");
                });
            }
            else
            {
                return Task.Run(() =>
                {
                    return Command_IPMI_TOOL(mPara_SEL_List, "SEL List");
                });
            }
        }

        private Task<bool> SELSaveAsync()
        {
            if (IS_SEL_USING_IPMI_UTIL)
            {
                return Task.Run(() =>
                {
                    return Command_IPMI_UTIL_General(mPara_SEL_Save, "SEL Save");
                });
            }
            else
            {
                return Task.Run(() =>
                {
                    return Command_IPMI_TOOL(mPara_SEL_Save, "SEL Save");
                });
            }
        }

        private Task<bool> SELClearAsync()
        {
            if (IS_SEL_USING_IPMI_UTIL)
            {
                return Task.Run(() =>
                {
                    return Command_IPMI_UTIL_General(mPara_SEL_Clear, "SEL Clear");
                });
            }
            else
            {
                return Task.Run(() =>
                {
                    return Command_IPMI_TOOL(mPara_SEL_Clear, "SEL Clear");
                });
            }
        }

        private Task<bool> SELAddAsync()
        {
            if (IS_SEL_USING_IPMI_UTIL)
            {
                return Task.Run(() =>
                {
                    return Command_IPMI_UTIL_General(mPara_SEL_Add, "SEL Add");
                });
            }
            else
            {
                return Task.Run(() =>
                {
                    return Command_IPMI_TOOL(mPara_SEL_Add, "SEL Add");
                });
            }
        }

        /// <summary>
        /// The fields are read on the worker thread when the task starts.
        /// </summary>
        private Task<bool> DownloadFileAsync()
        {
            return Task.Run(() =>
            {
                return Command_IPMI_UTIL_DownloadFile(mPara_IP_Selected, mPara_HTTPS_Server_IP, mPara_HTTPS_Remote_Server_Filepath, mPara_HTTPS_Local_SD_Filename);
            });
        }

        private Task<bool> DownloadFileV2Async()
        {
            return Task.Run(() =>
            {
                return Command_IPMI_TOOL_DownloadFile(mPara_IP_Selected, mPara_Download_V2_Local_Filename);
            });
        }

        private Task<bool> SOLInfoAsync()
        {
            return Task.Run(() =>
            {
                return Command_IPMI_TOOL(mPara_SOL_Info, "SOL Info");
            });
        }

        private Task<bool> SOLAsync()
        {
            return Task.Run(() =>
            {
                return SOL();
            });
        }

        /// <summary>
        /// Shell execution opens ipmiutil or ipmitool in its own console window, where the serial
        /// session runs. The worker thread waits until that window closes.
        /// </summary>
        private bool SOL()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.UseShellExecute = true;
            startInfo.CreateNoWindow = false;
            startInfo.RedirectStandardOutput = false;
            startInfo.RedirectStandardError = false;
            startInfo.RedirectStandardInput = false;
            if (IS_IPMI_UTIL)
            {
                startInfo.FileName = mPath_IPMI_UTIL;
            }
            else
            {
                startInfo.FileName = mPath_IPMI_TOOL;
            }
            startInfo.Arguments = mPara_SOL;
            startInfo.WindowStyle = ProcessWindowStyle.Normal;
            string tmp = HidePassword(startInfo.FileName + startInfo.Arguments);
            Tools.Utility_General.LogLineWithTime(mSetting_AutoLogEnabled, mDetailLogFileName, tmp);
            try
            {
                // Text-block updates go through the dispatcher because this method runs on a
                // worker thread.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Tools.Utility_TextBlockInline.TbkInlinesAdd_Highlight("SOL In" + "\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
                    Tools.Utility_TextBlockInline.TbkInlinesAdd_Command(tmp + "\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
                }));

                using (Process process = Process.Start(startInfo))
                {
                    process.WaitForExit();

                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        Tools.Utility_TextBlockInline.TbkInlinesAdd_Highlight("SOL Out" + "\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
                    }));
                    Tools.Utility_General.LogLineWithTime(mSetting_AutoLogEnabled, mDetailLogFileName, "Process End");
                }
                return true;
            }
            catch (Exception e)
            {
                Tools.Utility_General.LogLineWithTime(mSetting_AutoLogEnabled, mDetailLogFileName, "Process NG:\n" + e.Message);
                // Reached when starting the process throws, for example when the configured path
                // does not exist.
                return false;
            }
        }

        /// <summary>
        /// Sends four ipmiutil raw commands: set the server address, the remote path and the local
        /// name, then start the transfer. It then polls status until the raw reply reads 02 and 64.
        /// Each step goes through StartProcess with defaultSuccess false, so it is retried until
        /// OutputHandler_IPMI_UTIL_Download sees the success line. It returns true unless an
        /// exception is thrown, including after a stop.
        /// </summary>
        private bool Command_IPMI_UTIL_DownloadFile(string para_IP_Selected, string para_Server_IP, string para_Server_Filepath, string para_Server_Filename)
        {
            string description = "[FW upgrade] ";
            // Resets the page text, the displayed status values and the progress bar on the UI
            // thread before the first command.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                tbk_detail_download.Text = "";
                Tools.Utility_General.LogLineWithTime(mSetting_AutoLogEnabled, mDetailLogFileName, description + " In");
                Tools.Utility_TextBlockInline.TbkInlinesAdd_Highlight(description + " In" + "\n", tbk_detail_download, mShowDetail, false, mDetailLogFileName);

                //Status
                mDownloadStatus = "N/A";
                mDownloadPercentage = "N/A";
                tbk_download_status.Text = mDownloadStatus;
                tbk_download_percentage.Text = mDownloadPercentage;
                pb_download_percentage.Value = 0;
            }));
            ProcessStartInfo startInfo = new ProcessStartInfo();
            // Output is redirected so that the handler can read the success lines and the status
            // reply. The same start-info object is reused for every step, and StartProcess sets
            // its Arguments each time.
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.RedirectStandardInput = true;
            startInfo.FileName = mPath_IPMI_UTIL;
            startInfo.Arguments = "";
            startInfo.WindowStyle = ProcessWindowStyle.Normal;
            string tmp = startInfo.FileName + startInfo.Arguments;
            Tools.Utility_General.LogLineWithTime(mSetting_AutoLogEnabled, mDetailLogFileName, tmp);
            // Common prefix of every step, to which StartProcess appends the step bytes. It uses
            // mStr_UserAndPW, so GenerateParameter must already have run with the current
            // credentials.
            string para_Prefix = " cmd -N " + mPara_IP_Selected + mStr_UserAndPW + " -F lan2 00 20 28 12 ";
            try
            {
                // Cleared so that a stop left over from earlier does not skip these steps; a stop
                // pressed from here on makes StartProcess return at once.
                mForceStop = false;

                // Set IP address
                StartProcess(para_Prefix, description, "Set IP Address", string.Format("12 04 00{0}", GetHexIP_X2(mPara_HTTPS_Server_IP)), startInfo, OutputHandler_IPMI_UTIL_Download, tbk_detail_download, false);
                // Send file path
                StartProcess(para_Prefix, description, "Set File Path", string.Format("15 {0:X2} 00{1}", Encoding.UTF8.GetByteCount(mPara_HTTPS_Remote_Server_Filepath) % 256, GetHex_X2(mPara_HTTPS_Remote_Server_Filepath)), startInfo, OutputHandler_IPMI_UTIL_Download, tbk_detail_download, false);
                // Send file name
                StartProcess(para_Prefix, description, "Set File Name", string.Format("13 {0:X2} 00{1}", Encoding.UTF8.GetByteCount(mPara_HTTPS_Local_SD_Filename) % 256, GetHex_X2(mPara_HTTPS_Local_SD_Filename)), startInfo, OutputHandler_IPMI_UTIL_Download, tbk_detail_download, false);
                // Start file download
                StartProcess(para_Prefix, description, "Upgrade Start", "11 03 00 00 aa bb", startInfo, OutputHandler_IPMI_UTIL_Download, tbk_detail_download, false);

                int index = 0;
                // Polling stops on shutdown, on a stop request, or when the raw-value check below
                // breaks out.
                while (mShouldRun && SHOULD_RETRY && !mForceStop && !(mDownloadStatus.Equals("02") && mDownloadPercentage.Equals("64")))
                {
                    // Waits mGetStatusDelayTime seconds before each poll, so a setting of 1 reads
                    // the status about once a second plus the time the command itself takes.
                    Thread.Sleep(mGetStatusDelayTime * 1000);
                    Tools.Utility_General.LogLineWithTime(mSetting_AutoLogEnabled, mDetailLogFileName, string.Format("Get Status... {0}", index));
                    // With HideDetail on, each poll adds a single dot instead of a numbered line.
                    if (!mSetting_HideDetailEnabled)
                    {
                        Tools.Utility_TextBlockInline.TbkInlinesAdd_Command(string.Format("Get Status... {0}", index) + "\n", tbk_detail_download, mShowDetail, false, mDetailLogFileName);
                    }
                    else
                    {
                        Tools.Utility_TextBlockInline.TbkInlinesAdd_Command(".", tbk_detail_download, mShowDetail, false, mDetailLogFileName);
                    }
                    // Get Hex Status / Hex Percentage
                    StartProcess(para_Prefix, description, "Get Status/Percentage", "21 00 00", startInfo, OutputHandler_IPMI_UTIL_Download, tbk_detail_download, false);

                    // OutputHandler_IPMI_UTIL_Download sets these from the reply to the poll just
                    // made; 64 is hex, which TranslatePercentage reads as 100.
                    if (mDownloadStatus_Raw.Equals("02") && mDownloadPercentage_Raw.Equals("64"))
                    {
                        break;
                    }

                    index++;
                }

                Tools.Utility_General.LogLineWithTime(mSetting_AutoLogEnabled, mDetailLogFileName, description + " Out");
                Tools.Utility_TextBlockInline.TbkInlinesAdd_Highlight(description + " Out" + "\n", tbk_detail_download, mShowDetail, false, mDetailLogFileName);
                return true;
            }
            catch (Exception e)
            {
                Tools.Utility_General.LogLineWithTime(mSetting_AutoLogEnabled, mDetailLogFileName, "Process NG:\n" + e.Message);
                Tools.Utility_TextBlockInline.TbkInlinesAdd_Highlight(description + " NG" + "\n", tbk_detail_download, mShowDetail, false, mDetailLogFileName);
                return false;
            }
        }

        /// <summary>
        /// Writes a batch file that runs ipmitool hpm upgrade with the packet size, the file and
        /// the activate option, followed by pause so the console stays open after ipmitool ends.
        /// The batch file is then run through the shell and waited on. Each user-supplied value
        /// passes through QuoteBatchArg.
        /// </summary>
        private bool Command_IPMI_TOOL_DownloadFile(string para_IP_Selected, string para_Server_Filename)
        {
            string file_path = mPath_IPMI_TOOL_with_Pause;
            string para_Prefix = " -I lanplus -H " + QuoteBatchArg(para_IP_Selected) + string.Format(" -U {0} -P {1} -z {2} hpm upgrade ", QuoteBatchArg(mPara_USER), QuoteBatchArg(mPara_PW), mPktSize);
            string para_Suffix = QuoteBatchArg(para_Server_Filename) + " activate";
            string text =   "@echo off\n" + QuoteBatchArg(mPath_IPMI_TOOL) + " " + para_Prefix + para_Suffix + "\n" +  "pause";
            // File.WriteAllText replaces any existing file at this path.
            File.WriteAllText(file_path, text);

            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = file_path;
            startInfo.UseShellExecute = true;
            startInfo.CreateNoWindow = false;
            startInfo.RedirectStandardOutput = false;
            startInfo.RedirectStandardError = false;
            startInfo.RedirectStandardInput = false;
            startInfo.WindowStyle = ProcessWindowStyle.Normal;
            // The logged line still masks the password even though it is quoted here, because
            // HidePassword also matches a quoted value after -P.
            string tmp = HidePassword(startInfo.FileName + " " + para_Prefix + para_Suffix);
            Tools.Utility_General.LogLineWithTime(mSetting_AutoLogEnabled, mDetailLogFileName, tmp);
            try
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Tools.Utility_TextBlockInline.TbkInlinesAdd_Highlight("FW upgrade In" + "\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
                    Tools.Utility_TextBlockInline.TbkInlinesAdd_Command(tmp + "\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
                }));

                using (Process process = Process.Start(startInfo))
                {
                    process.WaitForExit();

                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        Tools.Utility_TextBlockInline.TbkInlinesAdd_Highlight("FW upgrade Out" + "\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
                    }));
                    Tools.Utility_General.LogLineWithTime(mSetting_AutoLogEnabled, mDetailLogFileName, "Process End");
                }

                return true;
            }
            catch (Exception e)
            {
                Tools.Utility_General.LogLineWithTime(mSetting_AutoLogEnabled, mDetailLogFileName, "Process NG:\n" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Removes double quotes, carriage returns and line feeds, doubles each percent sign so cmd
        /// keeps it literal instead of expanding a variable, and wraps the result in quotes. Null
        /// becomes an empty pair of quotes. Example: 50%"x becomes "50%%x".
        /// </summary>
        private static string QuoteBatchArg(string value)
        {
            return "\"" + (value ?? "").Replace("\"", "").Replace("\r", "").Replace("\n", "").Replace("%", "%%") + "\"";
        }

        /// <summary>
        /// Replaces every value that follows " -P " with four asterisks, whether it is quoted or a
        /// run of non-space characters. " -U admin -P abc sel info" becomes " -U admin -P **** sel
        /// info", and -P "a b" becomes -P ****. Null or empty input is returned unchanged.
        /// </summary>
        private static string HidePassword(string command)
        {
            if (string.IsNullOrEmpty(command))
            {
                return command;
            }
            return Regex.Replace(command, " -P (\"[^\"]*\"|\\S*)", " -P ****");
        }

        /// <summary>
        /// Runs one command with retries. It sets Arguments on the shared start info, then starts
        /// the process, passes output and error lines to the given handler and waits for exit. It
        /// repeats until mIsSuccess is true, mForceStop is set or mShouldRun is cleared, sleeping
        /// mRetryDelayTime seconds between failed attempts. defaultSuccess is the starting value of
        /// each attempt: true means success unless the handler sees an error, false means failure
        /// unless it sees a success line.
        /// </summary>
        private void StartProcess(string prefix, string description, string title,  string command, ProcessStartInfo startInfo, Action<object, DataReceivedEventArgs> outputHandler_Download, System.Windows.Controls.TextBlock textBlock, bool defaultSuccess)
        {
            startInfo.Arguments = prefix + command;
            // From here on, the parameter holds the masked full command line that is used for
            // display and logging.
            command = HidePassword(startInfo.FileName + startInfo.Arguments);
            // A pending stop skips the step before anything is logged or started.
            if (mForceStop)
            {
                return;
            }
            Tools.Utility_General.LogLineWithTime(mSetting_AutoLogEnabled, mDetailLogFileName, description + title + " ...");
            Tools.Utility_General.LogLineWithTime(mSetting_AutoLogEnabled, mDetailLogFileName, command);
            Tools.Utility_TextBlockInline.TbkInlinesAdd_Highlight(description + title + " ...\n", textBlock, mShowDetail, false, mDetailLogFileName);
            Tools.Utility_TextBlockInline.TbkInlinesAdd_Command(command + "\n", textBlock, mShowDetail, false, mDetailLogFileName);
            // Forced to false so that the first pass of the loop takes the attempt path.
            mIsSuccess = false;
            int index = 0;
            Tools.Utility_General.LogLineWithTime(mSetting_AutoLogEnabled, mDetailLogFileName, string.Format("A {0}, {1}, {2}, {3}", mShouldRun, SHOULD_RETRY, mIsSuccess, mForceStop));
            while (mShouldRun)
            {
                Tools.Utility_General.LogLineWithTime(mSetting_AutoLogEnabled, mDetailLogFileName, string.Format("B {0}, {1}, {2}, {3}", mShouldRun, SHOULD_RETRY, mIsSuccess, mForceStop));
                if (SHOULD_RETRY)
                {
                    if (mIsSuccess == false)
                    {
                        if (!mForceStop)
                        {
                            // Reset before each attempt. The handlers may overwrite it while the
                            // process runs, and its value after WaitForExit decides between break
                            // and retry.
                            mIsSuccess = defaultSuccess;
                            using (Process process = Process.Start(startInfo))
                            {
                                process.OutputDataReceived += new DataReceivedEventHandler((sender, e) =>
                                {
                                    outputHandler_Download(sender, e);
                                });
                                process.ErrorDataReceived += new DataReceivedEventHandler((sender, e) =>
                                {
                                    outputHandler_Download(sender, e);
                                });

                                // Reading starts before WaitForExit so that the redirected pipes
                                // are drained while the tool runs.
                                process.BeginOutputReadLine();
                                process.BeginErrorReadLine();
                                process.WaitForExit();
                            }
                            if (mIsSuccess)
                            {
                                break;
                            }
                            else
                            {
                                // Retry
                                // Wait for x seconds
                                index++;
                                // Example: with a retry delay of 1, the next attempt starts one
                                // second after the failed one; with HideDetail on, each retry adds
                                // only a dot.
                                Thread.Sleep(mRetryDelayTime * 1000);
                                Tools.Utility_General.LogLineWithTime(mSetting_AutoLogEnabled, mDetailLogFileName, string.Format("Retry... " + index));
                                if (!mSetting_HideDetailEnabled)
                                {
                                    Tools.Utility_TextBlockInline.TbkInlinesAdd_Command(string.Format("Retry... " + index) + "\n", textBlock, mShowDetail, mShouldLogDetail, mDetailLogFileName);
                                }
                                else
                                {
                                    Tools.Utility_TextBlockInline.TbkInlinesAdd_Command(".", textBlock, mShowDetail, mShouldLogDetail, mDetailLogFileName);
                                }
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Runs ipmiutil once, without retries, and shows each output and error line through
        /// OutputHandler. Any exception inside the try block makes it return false and print an NG
        /// line.
        /// </summary>
        private bool Command_IPMI_UTIL(string parameter, string description)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.RedirectStandardInput = true;
            startInfo.FileName = mPath_IPMI_UTIL;
            startInfo.Arguments = parameter;
            startInfo.WindowStyle = ProcessWindowStyle.Normal;
            string tmp = startInfo.FileName + startInfo.Arguments;
            Tools.Utility_General.LogLineWithTime(mSetting_AutoLogEnabled, mDetailLogFileName, tmp);
            try
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Tools.Utility_TextBlockInline.TbkInlinesAdd_Highlight(description + " In" + "\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
                    Tools.Utility_TextBlockInline.TbkInlinesAdd_Command(tmp  + "\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
                }));

                using (Process process = Process.Start(startInfo))
                {
                    process.OutputDataReceived += new DataReceivedEventHandler((sender, e) =>
                    {
                        OutputHandler(sender, e);
                    });
                    process.ErrorDataReceived += new DataReceivedEventHandler((sender, e) =>
                    {
                        OutputHandler(sender, e);
                    });

                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();

                    process.WaitForExit();
                    Tools.Utility_TextBlockInline.TbkInlinesAdd_Highlight(description + " Out" + "\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
                    Tools.Utility_General.LogLineWithTime(mSetting_AutoLogEnabled, mDetailLogFileName, "Process End");
                }
                return true;
            }
            catch (Exception e)
            {
                Tools.Utility_General.LogLineWithTime(mSetting_AutoLogEnabled, mDetailLogFileName, "Process NG:\n" + e.Message);
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Tools.Utility_TextBlockInline.TbkInlinesAdd_Highlight(description + " NG" + "\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
                }));
                return false;
            }
        }

        /// <summary>
        /// Runs an ipmiutil command through StartProcess with defaultSuccess true, so it is retried
        /// whenever OutputHandler_IPMI_UTIL_General reports an error line. With HideDetail on, the
        /// lines gathered in mLog_IPMI_UTIL_General are printed in one block after the last
        /// attempt.
        /// </summary>
        private bool Command_IPMI_UTIL_General(string parameter, string description)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.RedirectStandardInput = true;
            startInfo.FileName = mPath_IPMI_UTIL;
            startInfo.Arguments = parameter;
            startInfo.WindowStyle = ProcessWindowStyle.Normal;
            Tools.Utility_General.LogLineWithTime(mSetting_AutoLogEnabled, mDetailLogFileName, HidePassword(parameter));
            try
            {
                // The buffer and the stop flag are reset first so that output and stop requests
                // from an earlier command do not carry over.
                mLog_IPMI_UTIL_General = "";
                mForceStop = false;
                // The prefix is empty, so StartProcess sets Arguments to the full parameter
                // unchanged.
                StartProcess("", description, "", parameter, startInfo, OutputHandler_IPMI_UTIL_General, tbk_detail, true);

                if (mSetting_HideDetailEnabled)
                {
                    Tools.Utility_TextBlockInline.TbkInlinesAdd_Default(mLog_IPMI_UTIL_General + "\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
                }

                Tools.Utility_General.LogLineWithTime(mSetting_AutoLogEnabled, mDetailLogFileName, description + " Out");
                Tools.Utility_TextBlockInline.TbkInlinesAdd_Highlight(description + " Out" + "\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
                return true;
            }
            catch (Exception e)
            {
                Tools.Utility_General.LogLineWithTime(mSetting_AutoLogEnabled, mDetailLogFileName, "Process NG:\n" + e.Message);
                Tools.Utility_TextBlockInline.TbkInlinesAdd_Highlight(description + " NG" + "\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
                return false;
            }
        }

        /// <summary>
        /// Same single-run pattern as Command_IPMI_UTIL, but with ipmitool and a masked command
        /// line; OutputHandler adds a hint when the output shows a login error.
        /// </summary>
        private bool Command_IPMI_TOOL(string parameter, string description)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.RedirectStandardInput = true;
            startInfo.FileName = mPath_IPMI_TOOL; // PATH + EXE
            startInfo.Arguments = parameter;
            startInfo.WindowStyle = ProcessWindowStyle.Normal;
            string tmp = HidePassword(startInfo.FileName + startInfo.Arguments);
            Tools.Utility_General.LogLineWithTime(mSetting_AutoLogEnabled, mDetailLogFileName, tmp);
            try
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Tools.Utility_TextBlockInline.TbkInlinesAdd_Highlight(description + " In" + "\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
                    Tools.Utility_TextBlockInline.TbkInlinesAdd_Command(tmp + "\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
                }));

                using (Process process = Process.Start(startInfo))
                {
                    process.OutputDataReceived += new DataReceivedEventHandler((sender, e) =>
                    {
                        OutputHandler(sender, e);
                    });

                    process.ErrorDataReceived += new DataReceivedEventHandler((sender, e) =>
                    {
                        OutputHandler(sender, e);
                    });

                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();

                    process.WaitForExit();
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        Tools.Utility_TextBlockInline.TbkInlinesAdd_Highlight(description + " Out" + "\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
                    }));
                    Tools.Utility_General.LogLineWithTime(mSetting_AutoLogEnabled, mDetailLogFileName, "Process End");
                }
                return true;
            }
            catch (Exception e)
            {
                Tools.Utility_General.LogLineWithTime(mSetting_AutoLogEnabled, mDetailLogFileName, "Process NG:\n" + e.Message);
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Tools.Utility_TextBlockInline.TbkInlinesAdd_Highlight(description + " NG" + "\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
                }));
                return false;
            }
        }

        /// <summary>
        /// Called on the reader threads for each line; a null Data marks the end of a stream and is
        /// only logged. Lines that mention the RAKP1 error or the failed RMCP+ session add a red
        /// hint to check the user name and password.
        /// </summary>
        private void OutputHandler(object sendingProcess, DataReceivedEventArgs outLine)
        {
            Tools.Utility_General.LogLineWithTime(mSetting_AutoLogEnabled, mDetailLogFileName, outLine.Data);
            if (outLine.Data != null)
            {
                Tools.Utility_TextBlockInline.TbkInlinesAdd_Default(outLine.Data + "\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
                if (outLine.Data.Contains("LANPLUS error in RAKP1") || outLine.Data.Contains("Error: Unable to establish IPMI v2 / RMCP+ session"))
                {
                    Tools.Utility_TextBlockInline.TbkInlinesAdd_Red("Oops! Please verify your username and password.\nGo to Settings to make changes.\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
                }
            }
        }

        /// <summary>
        /// A line containing "ipmiutil cmd, completed successfully" marks the step as successful,
        /// and one containing "ipmiutil cmd, error -1" marks it as failed. Any other line that
        /// starts with the respData header is read as a status reply.
        /// </summary>
        private void OutputHandler_IPMI_UTIL_Download(object sendingProcess, DataReceivedEventArgs outLine)
        {
            Tools.Utility_General.LogLineWithTime(mSetting_AutoLogEnabled, mDetailLogFileName, outLine.Data);
            if (outLine.Data != null)
            {
                if (!mSetting_HideDetailEnabled)
                {
                    Tools.Utility_TextBlockInline.TbkInlinesAdd_Default(outLine.Data + "\n", tbk_detail_download, mShowDetail, false, mDetailLogFileName);
                }

                if (outLine.Data.Contains("ipmiutil cmd, completed successfully"))
                {
                    if (mSetting_HideDetailEnabled)
                    {
                        Tools.Utility_TextBlockInline.TbkInlinesAdd_Default("\n", tbk_detail_download, mShowDetail, false, mDetailLogFileName);
                    }
                    mIsSuccess = true;
                }
                else
                {
                    if (outLine.Data.Contains("ipmiutil cmd, error -1"))
                    {
                        if (mSetting_HideDetailEnabled)
                        {
                            Tools.Utility_TextBlockInline.TbkInlinesAdd_Default(".", tbk_detail_download, mShowDetail, false, mDetailLogFileName);
                        }
                        mIsSuccess = false;
                    }
                    else
                    {
                        if (mSetting_HideDetailEnabled)
                        {
                            Tools.Utility_TextBlockInline.TbkInlinesAdd_Default(".", tbk_detail_download, mShowDetail, false, mDetailLogFileName);
                        }
                        // Example: "respData[len=2]: 02 64" gives raw status 02 from the two
                        // characters after the header and raw percentage 64 from the two after the
                        // next space. The displayed percentage becomes 100, and the progress bar
                        // is set to it.
                        string tmp_head = "respData[len=2]: ";
                        if (outLine.Data.StartsWith(tmp_head))
                        {
                            //respData[len=2]: 01 01
                            mDownloadStatus_Raw = outLine.Data.Substring(tmp_head.Length, 2);
                            mDownloadPercentage_Raw = outLine.Data.Substring(tmp_head.Length + 3, 2);
                            mDownloadStatus = TranslateStatus(mDownloadStatus_Raw);
                            mDownloadPercentage = TranslatePercentage(mDownloadPercentage_Raw);

                            // Controls are updated through the dispatcher because this handler
                            // runs on a reader thread; a percentage that does not parse sets the
                            // bar to 0.
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                tbk_download_status.Text = mDownloadStatus;
                                tbk_download_percentage.Text = mDownloadPercentage;
                                int tmp;
                                int.TryParse(tbk_download_percentage.Text, out tmp);
                                pb_download_percentage.Value = tmp;
                            }));

                        }
                        
                    }
                }
            }
        }

        /// <summary>
        /// Buffers every line under the lock. A line with "error -1" or "less than minimum "
        /// empties the buffer and marks the attempt as failed, so Command_IPMI_UTIL_General shows
        /// only the output of the final attempt. With HideDetail on, a failure adds a dot and
        /// "completed successfully" adds a line break.
        /// </summary>
        private void OutputHandler_IPMI_UTIL_General(object sendingProcess, DataReceivedEventArgs outLine)
        {
            Tools.Utility_General.LogLineWithTime(mSetting_AutoLogEnabled, mDetailLogFileName, outLine.Data);
            if (outLine.Data != null)
            {
                lock (mLog_IPMI_UTIL_GeneralLock) mLog_IPMI_UTIL_General += outLine.Data + "\n";
                if (!mSetting_HideDetailEnabled)
                {
                    Tools.Utility_TextBlockInline.TbkInlinesAdd_Default(outLine.Data + "\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
                }
                if(outLine.Data.Contains("error -1") || outLine.Data.Contains("less than minimum "))
                {
                    lock (mLog_IPMI_UTIL_GeneralLock) mLog_IPMI_UTIL_General = "";
                    if (mSetting_HideDetailEnabled)
                    {
                        Tools.Utility_TextBlockInline.TbkInlinesAdd_Default(".", tbk_detail, mShowDetail, false, mDetailLogFileName);
                    }
                    mIsSuccess = false;
                }
                else
                {
                    if (outLine.Data.Contains("completed successfully"))
                    {
                        if (mSetting_HideDetailEnabled)
                        {
                            Tools.Utility_TextBlockInline.TbkInlinesAdd_Default("\n", tbk_detail, mShowDetail, false, mDetailLogFileName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Burn-in state: mIsBurningIn keeps the loop running, mIsBurnInWaiting is set while a
        /// round's result is pending, and mBurnInDelayMs, read from the BurnIn section of the ini,
        /// is the pause between rounds.
        /// </summary>
        private bool mIsBurningIn = false;
        private bool mIsBurnInWaiting = false;
        private int mBurnInDelayMs = 1000;
        private int mLockTimeMs = 15000;
        /// <summary>
        /// Because this is false, SetLock shows and hides the lock overlay.
        /// </summary>
        private bool IS_LOCK_FIX_TIME = false;
        /// <summary>
        /// Poll interval of WaitForThisRoundDone; WaitForNextBurnInRound uses its own 10 ms local
        /// instead.
        /// </summary>
        private int GAP_MS = 100;
        /// <summary>
        /// Shows g_lock and g_unlock when locking and hides them when unlocking, in both cases only
        /// when isLockFixTime is false; when it is true, the call does nothing.
        /// </summary>
        private void SetLock(bool isLockFixTime, bool shouldLock)
        {
            if (!isLockFixTime & shouldLock)
            {
                Application.Current.Dispatcher.Invoke(new Action(async () =>
                {
                    g_lock.Visibility = Visibility.Visible;
                    g_unlock.Visibility = Visibility.Visible;
                }));
            }
            else
            {
                if (!isLockFixTime && !shouldLock)
                {
                    Application.Current.Dispatcher.Invoke(new Action(async () =>
                    {
                        g_lock.Visibility = Visibility.Hidden;
                        g_unlock.Visibility = Visibility.Hidden;
                    }));
                }
            }
        }

        private void btn_unlock_Click(object sender, RoutedEventArgs e)
        {
            SetLock(IS_LOCK_FIX_TIME, false);
        }

        /// <summary>
        /// Runs HTTPS download rounds on a worker until the stop button or a failed round clears
        /// mIsBurningIn. Each round clears the detail text, writes round lines to the BurnIn log
        /// and runs DownloadFileAsync. It then removes the lock overlay, records the result through
        /// SetBurnInWait and waits mBurnInDelayMs before the next round. The mask is shown before
        /// the loop and hidden after it ends.
        /// </summary>
        async private void StartBurnIn()
        {
            SetLock(IS_LOCK_FIX_TIME, true);
            // Each run gets a new BurnIn_ log file named with GetTime_P.
            mLogFilename = "BurnIn_" + Tools.Utility_General.GetTime_P() + ".txt";
            Tools.Utility_General.SaveLogWithTime(mLogFolder, mLogFilename, "StartBurnIn");
            Tools.Utility_General.SaveLogWithTime(mLogFolder, mLogFilename, "SetBurnInMask --> true");
            SetBurnInMask(true);
            await Task.Run(async () =>
            {
                mIsBurningIn = true;
                mIsBurnInWaiting = false;
                int count_Original = 0;
                int count_Actual = 0;
                while (mIsBurningIn)
                {
                    count_Original++;
                    Tools.Utility_General.LogLineWithTime("While A");
                    count_Actual++;

                    Tools.Utility_General.SaveLogWithTime(mLogFolder, mLogFilename, string.Format("BurnIn Round {0}", count_Actual));
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        tbk_detail.Text = "";
                        Tools.Utility_General.SaveLogWithTime(mLogFolder, mLogFilename, string.Format("BurnIn Round {0}: HTTPS GO", count_Actual));
                        tbk_burn_in_test_status.Text = string.Format("BurnIn Round {0}: HTTPS GO", count_Actual);
                    }));

                    if (mIsBurningIn)
                    {
                        Tools.Utility_General.SaveLogWithTime(mLogFolder, mLogFilename, "BurnHTTPS");
                    }

                    // A round counts as failed only when the download method returns false, which
                    // happens when it throws.
                    bool isSuccess = await DownloadFileAsync();

                    SetLock(IS_LOCK_FIX_TIME, false);

                    Tools.Utility_General.SaveLogWithTime(mLogFolder, mLogFilename, string.Format("BurnIn Round {0}: WaitForThisRoundDone", count_Actual));
                    Tools.Utility_General.LogLineWithTime("mIsBurnInWaiting = true;");
                    mIsBurnInWaiting = true;
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        tbk_burn_in_test_status.Text += "\nWaitForThisRoundDone";
                    }));

                    // A failure clears mIsBurningIn, so the while test ends the loop after the
                    // delay below.
                    SetBurnInWait(isSuccess ? "success" : "failure");
                    Tools.Utility_General.SaveLogWithTime(mLogFolder, mLogFilename, string.Format("BurnIn Round {0}: ThisRoundDone", count_Actual));

                    Tools.Utility_General.LogLineWithTime("While B");

                    WaitForNextBurnInRound();
                }
            });
            Tools.Utility_General.SaveLogWithTime(mLogFolder, mLogFilename, "SetBurnInMask --> false");
            SetBurnInMask(false);
        }

        /// <summary>
        /// Polls every GAP_MS, which is 100 ms, until SetBurnInWait clears mIsBurnInWaiting or the
        /// window closes.
        /// </summary>
        private void WaitForThisRoundDone()
        {
            Tools.Utility_General.LogLineWithTime("WaitForThisRoundDone In");
            while (mIsBurnInWaiting && mShouldRun)
            {
                Thread.Sleep(GAP_MS);
            }
            Tools.Utility_General.LogLineWithTime("WaitForThisRoundDone Out");
        }

        private void WaitForNextBurnInRound()
        {
            Tools.Utility_General.LogLineWithTime("WaitForNextBurnInRound In");
            // This local shadows the 100 ms field, so closing the window ends the wait within
            // about 10 ms; with mBurnInDelayMs at 1000, the loop runs about 100 times.
            int GAP_MS = 10;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            while (mShouldRun && stopwatch.ElapsedMilliseconds < mBurnInDelayMs)
            {
                Thread.Sleep(GAP_MS);
            }
            stopwatch.Stop();
            stopwatch = null;
            Tools.Utility_General.LogLineWithTime("WaitForNextBurnInRound Out");
        }

        /// <summary>
        /// Ignored once burn-in has stopped. failure ends the loop, appends Fail and shows a
        /// message; success appends Success; any other text only clears the waiting flag.
        /// </summary>
        private void SetBurnInWait(string value)
        {
            if (mIsBurningIn)
            {
                if (value.Equals("failure"))
                {
                    mIsBurningIn = false;
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        tbk_burn_in_test_status.Text += "\nResult: Fail";
                    }));
                    Tools.Utility_General.MessageWithTitle("failure", "Burn-In");
                }
                else if (value.Equals("success"))
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        tbk_burn_in_test_status.Text += "\nResult: Success";
                    }));
                }
                mIsBurnInWaiting = false;
            }
        }

        /// <summary>
        /// Shows the burn-in overlay and its stop button when true and hides both when false, on
        /// the UI thread.
        /// </summary>
        private void SetBurnInMask(bool shouldBurnIn)
        {
            if (shouldBurnIn)
            {
                Application.Current.Dispatcher.Invoke(new Action(async () =>
                {
                    g_burn_in_test.Visibility = Visibility.Visible;
                    g_stop_burn_in.Visibility = Visibility.Visible;
                }));
            }
            else
            {
                if (!shouldBurnIn)
                {
                    Application.Current.Dispatcher.Invoke(new Action(async () =>
                    {
                        g_burn_in_test.Visibility = Visibility.Hidden;
                        g_stop_burn_in.Visibility = Visibility.Hidden;
                    }));
                }
            }
        }

        /// <summary>
        /// Writes an entry line and an exit line to the general log and does nothing else.
        /// </summary>
        private void BurnHTTPS()
        {
            Tools.Utility_General.LogLineWithTime("BurnHTTPS In");
            Tools.Utility_General.LogLineWithTime("BurnHTTPS Out");
        }

        /// <summary>
        /// Turns each UTF-8 byte into " 0x" plus two lowercase hex digits, so ab gives " 0x61
        /// 0x62".
        /// </summary>
        private string GetHex(string para_Server_Filename)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(para_Server_Filename);
            string hex = "";
            foreach (var e in bytes)
            {
                hex += string.Format(" 0x{0:x2}", e);
            }
            return hex;
        }

        /// <summary>
        /// Splits a port number into a high byte and a low byte: 623 gives " 0x02 0x6f", and text
        /// that does not parse gives " 0x00 0x00".
        /// </summary>
        private object GetHexPort(string para_Server_Port)
        {
            int tmp;
            int.TryParse(para_Server_Port, out tmp);
            return string.Format(" 0x{0:x2} 0x{1:x2}", tmp / 256, tmp % 256);
        }

        private object GetHexIP(string para_Server_IP)
        {
            string[] fields = para_Server_IP.Split('.');
            string hex = "";
            foreach (var e in fields)
            {
                int tmp_i;
                int.TryParse(e, out tmp_i);
                hex += string.Format(" 0x{0:x2}", tmp_i);
            }
            return hex;
        }

        /// <summary>
        /// Like GetHex but without 0x and in uppercase. A non-ASCII character adds one entry per
        /// UTF-8 byte, so é gives " C3 A9", which matches the UTF-8 byte count sent before the
        /// name.
        /// </summary>
        private string GetHex_X2(string para_Server_Filename)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(para_Server_Filename);
            string hex = "";
            foreach (var e in bytes)
            {
                hex += string.Format(" {0:X2}", e);
            }
            return hex;
        }

        private object GetHexIP_X2(string para_Server_IP)
        {
            string[] fields = para_Server_IP.Split('.');
            string hex = "";
            foreach (var e in fields)
            {
                int tmp_i;
                int.TryParse(e, out tmp_i);
                hex += string.Format(" {0:X2}", tmp_i);
            }
            return hex;
        }

        /// <summary>
        /// Reads the text as a hex number: 64 gives 100, 0A gives 10, and text that does not parse
        /// gives 0.
        /// </summary>
        private string TranslatePercentage(string downloadPercentage_Raw)
        {
            int returnValue;
            int.TryParse(downloadPercentage_Raw, System.Globalization.NumberStyles.HexNumber, null, out returnValue);
            return returnValue.ToString();
        }

        /// <summary>
        /// Parses the raw status as a signed hex byte, so 02 becomes 2. It looks up the
        /// OP_Download_Status member with that value and drops the first three characters of its
        /// name for display.
        /// </summary>
        private string TranslateStatus(string downloadStatus_Raw)
        {
            sbyte returnValue;
            sbyte.TryParse(downloadStatus_Raw, System.Globalization.NumberStyles.HexNumber, null, out returnValue);
            string name = Enum.GetName(typeof(OP_Download_Status), returnValue);
            string converted = name.Substring(3, name.Length - 3);
            return converted;
        }

        /// <summary>
        /// Sets the second column's star weight to grow linearly with the page width: 777.6 pixels
        /// gives 1, 1166.4 gives 2 and 583.2 gives 0.5. The weights of the other columns are not
        /// changed.
        /// </summary>
        private void g_page_download_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Tools.Utility_General.LogLineWithTime(mSetting_AutoLogEnabled, mDetailLogFileName, "g_page_download_SizeChanged");
            Tools.Utility_General.LogLineWithTime(mSetting_AutoLogEnabled, mDetailLogFileName, string.Format("g_page_download: {0}, {1}", e.NewSize.Width, e.NewSize.Height));
            ColumnDefinition column_upgrade = g_page_download.ColumnDefinitions[1];
            double width_upgrade = 1 + (e.NewSize.Width - 777.6) / 388.8;
            column_upgrade.Width= new GridLength(width_upgrade, GridUnitType.Star);
        }
    }
}
