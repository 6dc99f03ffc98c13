/*
 * Registers with the MVVM Light default Messenger for ExamScoreNavigateMessage under every token
 * in Tokens, and handles each request on a background task. A request without a recording, or one
 * with a ModelTarget whose kind is WordWrite or Undefined, reuses the page's exam_score. Any other
 * request waits until its recording file is closed, then goes to ScoreHelper.Instance.StartScore,
 * whose callback is Answer. Answer commits the attempt through WebApiProxy, reports a line through
 * the status delegate given to the constructor, and then replies on the request's ModelTarget
 * token.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Framework.Engine;
using Framework.Engine.Models;
using Framework.Logging;
using GalaSoft.MvvmLight.Messaging;
using Plugin.Exam.Qs.Common;
using ST.Common;
using ST.Common.ScoreX;
using ST.Common.ToolsHelper;
using ST.Common.WebApi;
using ST.Models.Api;
using ST.Models.Score;

namespace ExamHost
{
    /// <summary>
    /// 评分服务：接收题目页面的 ExamScoreNavigateMessage，用评分引擎给录音评分（选择题、拼写题取页面给出的分数），
    /// 把这次作答提交到 Web API 的作答历史，再在请求的 ModelTarget 上回复 SyncScoreCallbckMessage。
    /// </summary>
    internal class ScoreService
    {
        /// <summary>
        /// 各页面发送评分请求的消息标识
        /// </summary>
        private static readonly object[] Tokens =
        {
            "ExamScoreNavigate", AppConfigHelper.MsgToken, PageNavigateMsgToken.PaperDetail, "ReadTheTextViewModel",
            ConstKey.StringKey_ScorePageNavigateMessage, "ExamScoreRootUrl", NavigatorToken.NavigatorTokenWordScore,
            QsCommon.MsgBeginScore, MessageTokens.NavigateToExamViewToken, CustomProductMsgTag.ExamScoreNavigateMsg,
            MessageToken.HomeworkPaperHttpNavigate, "ScoreNavigate", SyncScoreMessage.ModelTarget,
            "ExamScoreNavigateMessage", ConstantsHelper.ExamScoreInfo
        };

        /// <summary>
        /// Called from background tasks, once per handled result: with the unscored answer, or with
        /// the item id, the score and any history error.
        /// </summary>
        private readonly Action<string> _status;

        public ScoreService(Action<string> status)
        {
            _status = status;
            // Distinct keeps a token that appears twice in the list from being registered twice
            // for the same handler.
            foreach (var token in Tokens.Distinct())
            {
                Messenger.Default.Register<ExamScoreNavigateMessage>(this, token, OnScoreRequest);
            }
        }

        private void OnScoreRequest(ExamScoreNavigateMessage msg)
        {
            var model = msg.SubmitModel;
            // 没有录音的作答取页面给出的 exam_score：听力选择题不带录音文件，拼写题的题型为 WordWrite/Undefined
            if (string.IsNullOrEmpty(msg.AccName)
                || msg.ModelTarget != null && (msg.EngineQsType == EngineQsType.WordWrite || msg.EngineQsType == EngineQsType.Undefined))
            {
                // Because && binds tighter than ||, a request with a recording but no ModelTarget
                // is scored from audio even when its kind is WordWrite. This ScoreRoot carries
                // only overall and OverallActual, so sentences stay null and the reply has no
                // details.
                var typed = new ScoreRoot { result = new ScoreResult { overall = model.exam_score, OverallActual = model.exam_score } };
                // The answer is handled off the sender's thread, because Answer blocks on the
                // history request.
                Task.Factory.StartNew(() => Answer(msg, typed, model.user_answer));
                return;
            }
            string wav = msg.AccName;
            // A relative name is taken under the user's temp folder, so "a.wav" becomes
            // Path.GetTempPath() + "a.wav".
            if (!Path.IsPathRooted(wav))
            {
                wav = Path.Combine(Path.GetTempPath(), wav);
            }
            // A null item_answer becomes an empty reference text. Scale 100 and Precision 1 make
            // overall come back in the 0–100 range that Answer passes on unchanged.
            var parameter = new EngineStartUpSingleParameter
            {
                RefText = (model.item_answer ?? "").ToDBC().Zh2En(),
                Scale = 100,
                Precision = 1
            };
            // 练习、作业页面在开始录音之前就发出请求：等录音结束、文件关闭后再评分
            Task.Factory.StartNew(() =>
            {
                // WaitForRecording returns either once the file can be opened or when its deadline
                // passes; StartScore is called in both cases.
                WaitForRecording(wav);
                // For recorded answers the wav path is what Answer submits as user_answer.
                ScoreHelper.Instance.StartScore(parameter, wav, root => Answer(msg, root, wav));
            });
        }

        /// <summary>
        /// 等到录音文件已写完（录音器停止并关闭了文件），最多十分钟
        /// </summary>
        private static void WaitForRecording(string wav)
        {
            var deadline = DateTime.Now.AddMinutes(10);
            while (DateTime.Now < deadline)
            {
                // The recorder is read on every pass, and a null recorder counts as not recording.
                var recorder = GlobalUser.Recorder;
                if (File.Exists(wav) && (recorder == null || recorder.RecordingState != VoiceRecorder.Audio.RecordingState.Recording))
                {
                    try
                    {
                        // Opening with FileShare.None succeeds only when no other handle holds the
                        // file, which is taken as the writer having closed it. The handle is
                        // released at once.
                        using (File.Open(wav, FileMode.Open, FileAccess.Read, FileShare.None))
                        {
                            return;
                        }
                    }
                    catch (IOException)
                    {
                        // 录音器还在关闭文件
                    }
                }
                // At 200 ms per poll, the ten-minute limit allows about 3000 checks.
                System.Threading.Thread.Sleep(200);
            }
        }

        /// <summary>
        /// 提交历史并回复页面（在后台线程运行：页面自己切换到界面线程）
        /// </summary>
        private void Answer(ExamScoreNavigateMessage msg, ScoreRoot root, string userAnswer)
        {
            try
            {
                // With no result there is no history commit and no reply, so the page gets no
                // callback.
                if (root.result == null)
                {
                    _status("未能评分：" + userAnswer);
                    return;
                }
                var model = msg.SubmitModel;
                // 各页面都按 0–100 读总分（Conversion 只是页面自己保存成绩时的满分换算）
                float score = root.result.overall;
                if (msg.EngineQsType == EngineQsType.Realtime)
                {
                    // The grouping is done before ToJson, so the stored JSON, the history and the
                    // reply all carry the merged pieces.
                    GroupDetailsByPiece(root, model.item_answer);
                }
                string json = root.ToJson();
                GlobalUser.LastSpecialScoreJson = json;
                // 先提交，页面收到结果后刷新的历史里已有这一次
                var resp = WebApiProxy.GetHtmlRespInfo(new
                {
                    model.exam_attend_id,
                    model.item_id,
                    token = GlobalUser.USER.Token,
                    exam_score = score,
                    user_answer = userAnswer,
                    score_result = json
                }, ApiType.CommitScoreHistory);
                // A retCode of 0 counts as committed; otherwise retData is appended. The reply
                // below is sent either way.
                _status(string.Format("{0} 得分 {1}{2}", model.item_id, score, resp.retCode == 0 ? "" : "（历史未提交：" + resp.retData + "）"));
                // Without a ModelTarget the attempt is still committed, but nobody is answered.
                if (msg.ModelTarget == null)
                {
                    return;
                }
                // Realtime feedback goes out before the callback message.
                if (msg.OnRealTimeFeedBack > 0 && !string.IsNullOrEmpty(msg.RealtimeFeedbackMessageToken))
                {
                    Messenger.Default.Send(Feedback(root), msg.RealtimeFeedbackMessageToken);
                }
                Messenger.Default.Send(new SyncScoreCallbckMessage { ScoreResult = root, ModelTarget = msg.ModelTarget, EType = msg.EType }, msg.ModelTarget);
            }
            catch (Exception ex)
            {
                // Failures are only logged, and the page receives no reply.
                Log4NetHelper.Error("评分结果处理异常：" + userAnswer, ex);
            }
        }

        /// <summary>
        /// 实时评测的朗读课文页面按标点把课文分成片段着色：句子明细按同样的片段合并，取片段内单词的平均分
        /// </summary>
        private static void GroupDetailsByPiece(ScoreRoot root, string text)
        {
            // The sentences are cast through JSON to SentencesItem, and their word details are
            // flattened in order across sentences.
            var details = root.result.sentences == null ? new List<DetailsItem>()
                : root.result.sentences.ToJson().FromJson<List<SentencesItem>>().SelectMany(s => s.details ?? new List<DetailsItem>()).ToList();
            var pieces = new List<DetailsItem>();
            int taken = 0;
            // The text is split on both ASCII and full-width punctuation.
            foreach (var piece in Regex.Split(text ?? string.Empty, @"[,.!?;，。！？；]"))
            {
                // Words are runs of letters or digits with inner apostrophes, so "don't stop"
                // counts 2.
                int count = Regex.Matches(piece, @"[\p{L}\p{N}]+(?:'[\p{L}\p{N}]+)*").Count;
                if (count == 0) continue;
                // Each piece consumes the next count details. Example: "Hi, good morning." with
                // word scores 80, 60 and 90 gives "Hi" 80 and "good morning" 75. The empty tail
                // after "." is skipped, and a piece that finds no details left scores 0.
                var words = details.Skip(taken).Take(count).ToList();
                taken += count;
                pieces.Add(new DetailsItem { word = piece.Trim(), overall = words.Count == 0 ? 0 : words.Average(w => w.overall) });
            }
            // All pieces are put into a single sentence that replaces the original list.
            root.result.sentences = new List<SentencesItem> { new SentencesItem { details = pieces } };
        }

        /// <summary>
        /// 由最终结果得出的实时反馈（eof 1：最后一段）
        /// </summary>
        private static RealtimeFeedbackResult Feedback(ScoreRoot root)
        {
            // Math.Round uses banker's rounding here, so 72.5 becomes 72. words is parsed from its
            // JSON string, and sentences are cast through JSON.
            return new RealtimeFeedbackResult
            {
                eof = 1,
                result = new ResultTemp
                {
                    overall = (int)Math.Round(root.result.overall),
                    pronunciation = (int)Math.Round(root.result.pronunciation),
                    words = string.IsNullOrEmpty(root.result.words) ? null : root.result.words.FromJson<WordTemp[]>(),
                    sentences = root.result.sentences == null ? null : root.result.sentences.ToJson().FromJson<Sentence[]>()
                }
            };
        }
    }
}
