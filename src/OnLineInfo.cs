/*
 * Holds the parsed file list: a host string and an array of file names, both under res.
 */
namespace AutoUpdate
{
    /// <summary>
    /// 服务器返回的文件列表
    /// </summary>
    public class OnLineInfo
    {
        public OnLineRes res { get; set; }
    }

    public class OnLineRes
    {
        public string host { get; set; }
        public string[] files { get; set; }
    }
}
