using System;
using System.Threading.Tasks;
using Framework.Engine;
using Framework.Engine.Models;
using Framework.Logging;
using ST.Common.ToolsHelper;
using ST.Models.Score;

namespace ST.Common.ScoreX
{
    /// <summary>
    /// 评分前端：在后台线程用评分引擎给录音评分，回调解析后的 ScoreRoot。
    /// </summary>
    public class ScoreHelper
    {
        private static readonly ScoreHelper _instance = new ScoreHelper();

        public static ScoreHelper Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// 评分 wavPath；失败时回调 result 为 null 的 ScoreRoot（表示没有分数）
        /// </summary>
        public void StartScore(EngineStartUpSingleParameter parameter, string wavPath, Action<ScoreRoot> callback)
        {
            Task.Factory.StartNew(() =>
            {
                ScoreRoot scoreRoot;
                try
                {
                    scoreRoot = SpeechEngine.Score(parameter, wavPath).FromJson<ScoreRoot>();
                }
                catch (Exception ex)
                {
                    Log4NetHelper.Error("评分异常：" + wavPath, ex);
                    scoreRoot = new ScoreRoot();
                }
                callback?.Invoke(scoreRoot);
            });
        }
    }
}
