/*
 * Downloads a server-provided list of update files into a MelriRio staging folder beside the
 * application, then copies them over the application folder and restarts. The Loaded handler does
 * the work on a background task: it parses the JSON list, streams each file, and sends progress to
 * the controls through the Dispatcher. It then calls ReplaceFile, which walks the staging folder
 * with GetAllFiles and writes the new version to the ini settings. If anything in the task fails,
 * the error is logged, a message is shown and the application shuts down.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;

namespace AutoUpdate
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Version string written to the ini after the files are replaced; ReplaceFile also builds
        /// the display text from its first three characters.
        /// </summary>
        string m_version;
        /// <summary>
        /// Sent as the vfrom query value, so the server decides which file list to return.
        /// </summary>
        string m_VFrom;
        public MainWindow(string version, string vfrom)
        {
            InitializeComponent();
            m_version = version;
            m_VFrom = vfrom;
            // The work starts only after the window has loaded, so the progress controls exist
            // before the task updates them.
            this.Loaded += MainWindow_Loaded;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                txtDownload.Text = "正在获取服务器文件列表";
                // Makes the application folder the working directory, because the staging folder,
                // GetAllFiles and Process.Start below all use relative paths.
                Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
                string dir = "MelriRio";
                if (Directory.Exists(dir))
                {
                    // Removes leftovers from an earlier run, so only files from this download are
                    // copied later.
                    Directory.Delete(dir, true);

                }
                // The download runs off the UI thread, and every control update inside it goes
                // through Dispatcher.Invoke. Exceptions thrown inside the task reach the inner
                // catch, not the outer one.
                Task.Factory.StartNew(() =>
                {
                    string url = string.Format("http://update.example/verify/DoLoadUpdate.php?vfrom={0}", m_VFrom);
                    HttpWebResponse webResponse = null;
                    try
                    {
                        HttpWebRequest webRequest = WebRequest.Create(url) as HttpWebRequest;
                        webResponse = webRequest.GetResponse() as HttpWebResponse;
                        Stream s = webResponse.GetResponseStream();
                        StreamReader reader = new StreamReader(s);
                        string jsonString = reader.ReadToEnd();
                        s.Close();
                        reader.Close();
                        OnLineInfo onLineInfo = JsonConvert.DeserializeObject<OnLineInfo>(jsonString);
                        string[] files = onLineInfo.res.files;
                        foreach (var file in files)
                        {
                            // Each entry is a path relative to host; it builds both the download
                            // URL and the local path under the staging folder.
                            string uriStr = onLineInfo.res.host + file;
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                pb.Maximum = 100;
                                pb.Value = 0;
                                txtDownload.Text = "正在下载:" + file;

                            }));
                            string filePath = Path.Combine(dir, file);
                            // Rejects any entry that would resolve outside the staging folder,
                            // such as "../x.dll". The exception ends the whole download through
                            // the catch below.
                            if (!Path.GetFullPath(filePath).StartsWith(Path.GetFullPath(dir) + Path.DirectorySeparatorChar))
                            {
                                throw new IOException("文件路径不在下载目录内:" + file);
                            }
                            string dirName = Path.GetDirectoryName(filePath);
                            if (!Directory.Exists(dirName))
                            {
                                Directory.CreateDirectory(dirName);
                            }
                            webRequest = WebRequest.Create(uriStr) as HttpWebRequest;
                            webResponse = webRequest.GetResponse() as HttpWebResponse;
                            long cl = webResponse.ContentLength;
                            // The bar's range becomes the byte length the server reports for this
                            // file.
                            this.Dispatcher.Invoke(new Action(() => { pb.Maximum = cl; }));
                            using (s = webResponse.GetResponseStream())
                            using (Stream write = new FileStream(filePath, FileMode.Create))
                            {
                                byte[] bytes = new byte[1024];
                                int count = s.Read(bytes, 0, bytes.Length);
                                long length = 0;
                                while (count > 0)
                                {
                                    length = count + length;
                                    write.Write(bytes, 0, count);
                                    count = s.Read(bytes, 0, bytes.Length);
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        pb.Value = length;
                                        // Sizes are shown in thousands of bytes, rounded. For
                                        // example, 1536 bytes read of 204800 displays as (2/205).
                                        double tl = Math.Round((double)length / 1000, 0);
                                        double tc = Math.Round((double)cl / 1000, 0);
                                        txtJD.Text = string.Format("下载进度({0}/{1})", tl, tc);
                                    }));
                                }
                            }

                        }
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            stkProcess.Visibility = Visibility.Hidden;
                            txtTitle.Visibility = Visibility.Visible;

                        }));
                        System.Threading.Thread.Sleep(1000);
                        //替换文件
                        ReplaceFile();
                        //重新运行
                        Process.Start("FileChannel.exe");
                        // The shutdown runs on the UI thread right after the new process is
                        // started, so the updater does not wait for that process.
                        this.Dispatcher.Invoke(new Action(() => { Application.Current.Shutdown(); }));
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteLog(ex.ToString());
                        MessageBox.Show("文件下载失败,请关掉重试!");
                        this.Dispatcher.Invoke(new Action(() => { Application.Current.Shutdown(); }));
                    }
                });
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.ToString());
            }
        }
        /// <summary>
        /// 替换文件
        /// </summary>
        private void ReplaceFile()
        {
            //替换文件
            string appDir = System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            List<string> filelist = GetAllFiles("MelriRio");
            foreach (var filePath in filelist)
            {
                // filePath is relative, such as MelriRio\sub\a.dll. Removing the folder name from
                // the full path gives the matching target under the application folder.
                string file = appDir + "\\" + filePath;
                string tagPath = file.Replace("MelriRio", "");
                string dir = System.IO.Path.GetDirectoryName(tagPath);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                // Overwrites any existing application file with the staged copy.
                System.IO.File.Copy(file, tagPath, true);
            }
            // Deletes the staging folder after every file has been copied.
            Directory.Delete("MelriRio", true);
            //修改ini
            InIFileHelper.write_ini("ProVer", m_version, "App");
            // Builds the display version from the first three characters, so "123" becomes "V
            // 1.2.3". A version shorter than three characters throws here.
            string tstr = "V " + m_version[0] + "." + m_version[1] + "." + m_version[2];
            InIFileHelper.write_ini("ProVerStr", tstr, "App");
        }

        /// <summary>
        /// Returns the path itself if it is a file, or every file below it if it is a directory,
        /// listing each directory's own files before those of its subdirectories. A missing path
        /// gives an empty list. Results keep the form of the argument, so a relative start gives
        /// relative paths.
        /// </summary>
        public static List<string> GetAllFiles(string filePath)
        {
            List<string> allFilesPath = new List<string>();
            if (File.Exists(filePath))
            {
                allFilesPath.Add(filePath);
            }
            if (Directory.Exists(filePath))
            {
                string[] fileNames = Directory.GetFiles(filePath);
                allFilesPath.AddRange(fileNames);
                string[] allDirs = Directory.GetDirectories(filePath);
                foreach (var Dir in allDirs)
                {
                    List<string> dirFiles = GetAllFiles(Dir);
                    allFilesPath.AddRange(dirFiles);
                }

            }
            return allFilesPath;
        }
    }
}
