namespace ST.Models.Api
{
    /// <summary>
    /// Web API endpoints; the member name is the endpoint's name in the address (api/{name}).
    /// </summary>
    public enum ApiType
    {
        CommitScoreHistory,
        ItemHistory,
        HistoryItems,
        GetHisScoreInfo,
        PaperSynchronize_getItemResult,
        EnglishReportItemDetail,
        ApiGetWWord,
        翻译
    }
}
