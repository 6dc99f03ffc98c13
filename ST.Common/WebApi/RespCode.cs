namespace ST.Common.WebApi
{
    /// <summary>
    /// 接口返回：retCode 为 0 表示成功；retData 为返回数据的 JSON 文本（字符串值即其本身，null 为 null）。
    /// </summary>
    public class RespCode
    {
        public int retCode { get; set; }

        public string retData { get; set; }
    }
}
