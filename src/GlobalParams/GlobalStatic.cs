namespace GlobalParams
{
    /// <summary>
    /// Set both before ConfigInfo.InitalParm, StartService or LogFile.WriteLog run.
    /// </summary>
    public static class GlobalStatic
    {
        /// <summary>程序文件路径</summary>
        public static string AppStartFile;
        /// <summary>应用数据目录</summary>
        public static string AppData;
    }
}
