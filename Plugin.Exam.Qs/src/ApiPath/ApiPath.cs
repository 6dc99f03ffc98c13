namespace ApiPath
{
    /// <summary>
    /// 评分接口的路径标识，随评分请求带出
    /// </summary>
    public static class ApiPath
    {
        /// <summary>
        /// 朗读（背课文）评分
        /// </summary>
        public const string READ = "read";
    }
}
