namespace ST.Common.Config
{
    /// <summary>
    /// 客户端应用配置
    /// </summary>
    public class AppConfig
    {
        private static readonly SyncQsTypeConfig _syncQsType = new SyncQsTypeConfig();

        /// <summary>
        /// 同步练习题型的消息标识
        /// </summary>
        public static SyncQsTypeConfig SyncQsType
        {
            get { return _syncQsType; }
        }
    }

    /// <summary>
    /// 同步练习各题型的消息标识（Messenger token）
    /// </summary>
    public class SyncQsTypeConfig
    {
        /// <summary>
        /// 单词拼写：键盘输入（string 消息，"BackUp" 为退格）
        /// </summary>
        public object SyncWordWriteQsTypeValue
        {
            get { return "SyncWordWriteQsTypeValue"; }
        }
    }
}
