/*
 * Defines plain mutable data holders for a node-based script. Eventlist entries carry a node's
 * ids, type and value strings, a Format style block, an ordering key, lists of Beforeaction and
 * Endaction entries and a Respondentobject. Itemobject groups an item with its Answer list and an
 * optional Dialogue, and each Answer can carry an Engine settings block. Every property is a bare
 * get/set pair over a private field, with no constructors, defaults or validation, so reference
 * members start as null and int members as 0 until something assigns them. Beforeaction and
 * Endaction repeat the Eventlist shape but type their own nested beforeAction and endAction as
 * object and their nodeSort as int?, so typed nesting goes only one level deep.
 */
using System.Collections.Generic;
using System.Diagnostics;


namespace ST.Models.EventList
{
    /// <summary>
    /// 解析剧情加载Dialogue json用的Entity
    /// </summary>
    public class Dialogue
    {
        /// <summary>
        /// (A-Z)  Video addObject.onEvent...
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _role;
        /// <summary>
        /// Like every backing field in this file, it is marked DebuggerBrowsable Never, so debugger
        /// views list the public property alone instead of showing each value twice.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _name;
        /// <summary>
        /// img/filebooks/xxx.jpg
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _pic;
        /// <summary>
        ///  text字段文字内容
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _text;
        /// <summary>
        /// 语音
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _audio;
        /// <summary>
        ///  排序
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _sort;
        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public string role
        {
            get
            {
                // Returns the stored reference as is; a Dialogue whose role was never assigned
                // yields null, so readers must check for it before comparing or switching on the
                // value.
                return this._role;
            }
            set
            {
                // Stores whatever arrives, null or empty included; nothing trims or changes case,
                // so later comparisons see exactly the text that was assigned.
                this._role = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public string name
        {
            get
            {
                return this._name;
            }
            set
            {
                this._name = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public string pic
        {
            get
            {
                // Returns the path string exactly as stored; no base folder is added here, so
                // resolving it to a file is left to the reader.
                return this._pic;
            }
            set
            {
                this._pic = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public string text
        {
            get
            {
                return this._text;
            }
            set
            {
                this._text = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public string audio
        {
            get
            {
                // Null when no audio was assigned, which a reader should treat differently from an
                // empty string before trying to play anything.
                return this._audio;
            }
            set
            {
                this._audio = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public int sort
        {
            // Reads 0 for a Dialogue whose sort was never set, which cannot be told apart from an
            // explicit 0; two unset entries therefore tie when ordered by this value.
            get
            {
                return this._sort;
            }
            set
            {
                this._sort = value;
            }
        }
    }

    /// <summary>
    /// Holds three loose strings, text, audio and img, with the same bare-property pattern as
    /// Dialogue; it has no id or ordering field, so any pairing with other entries has to come from
    /// outside this class.
    /// </summary>
    public class Source
    {

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _text;
        /// <summary>
        /// Backing field for audio; it starts null and is only changed through the property setter.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _audio;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _img;

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public string text
        {
            get
            {
                return this._text;
            }
            set
            {
                this._text = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public string audio
        {
            get
            {
                return this._audio;
            }
            set
            {
                this._audio = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public string img
        {
            get
            {
                return this._img;
            }
            set
            {
                this._img = value;
            }
        }
    }
    /// <summary>
    /// Groups one item: ids and ordering numbers, score, display content and image, an optional
    /// phonetics list, source strings, a type tag, its answers and an optional Dialogue. Which
    /// members get filled is up to whoever builds it; nothing here ties itemType to whether answers
    /// or dialogue are present.
    /// </summary>
    public class Itemobject
    {

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _itemId;
        /// <summary>
        /// itemNo and itemSort are two independent int orderings; both default to 0 and neither is
        /// derived from the other, so changing one leaves the other as it was.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _itemNo;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _itemSort;
        /// <summary>
        /// The score is held as a string, not a number, so arithmetic on it needs a parse where it
        /// is used, and a null or non-numeric value must be handled there.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _itemScore;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _itemContent;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _itemImage;
        /// <summary>
        /// Stays null until assigned; the setter keeps the caller's list reference, so later edits
        /// to that list show through this property.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<string> _phonetics;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _sourceContent;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _sourceContentText;
        /// <summary>
        /// Free-form string tag; nothing here restricts it to a fixed set of values or checks it
        /// against which of answers and dialogue are populated.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _itemType;
        /// <summary>
        /// Null until assigned, and an empty list is a separate state, so a reader has to handle
        /// both before iterating.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<Answer> _answers;
        /// <summary>
        /// Optional nested Dialogue; stays null unless set, so code reading dialogue text must
        /// check this reference first.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Dialogue _dialogue;
        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public string itemId
        {
            get
            {
                return this._itemId;
            }
            set
            {
                this._itemId = value;
            }
        }


        // 相关属性声明 序列
        /// <summary>
        ///  相关属性声明 序列
        /// </summary>
        public int itemNo
        {
            get
            {
                // Returns 0 when itemNo was never assigned, since int has no unset state.
                return this._itemNo;
            }
            set
            {
                this._itemNo = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public int itemSort
        {
            get
            {
                return this._itemSort;
            }
            set
            {
                this._itemSort = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public string itemScore
        {
            get
            {
                return this._itemScore;
            }
            set
            {
                this._itemScore = value;
            }
        }


        // 相关属性声明  目标
        /// <summary>
        ///  相关属性声明  目标
        /// </summary>
        public string itemContent
        {
            get
            {
                return this._itemContent;
            }
            set
            {
                this._itemContent = value;
            }
        }

        // 相关属性声明 目标图片
        /// <summary>
        ///  相关属性声明  目标图片
        /// </summary>
        public string itemImage
        {
            get
            {
                return this._itemImage;
            }
            set
            {
                this._itemImage = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public List<string> phonetics
        {
            get
            {
                // Hands out the live list, not a copy; adding to or removing from the returned
                // list changes this item's contents directly.
                return this._phonetics;
            }
            set
            {
                this._phonetics = value;
            }
        }

        // 相关属性声明  播放的句子文本
        /// <summary>
        ///  相关属性声明  播放的句子文本
        /// </summary>
        public string sourceContent
        {
            get
            {
                return this._sourceContent;
            }
            set
            {
                this._sourceContent = value;
            }
        }


        // 相关属性声明  暂时没用
        /// <summary>
        ///  相关属性声明  暂时没用
        /// </summary>
        public string sourceContentText
        {
            get
            {
                return this._sourceContentText;
            }
            set
            {
                this._sourceContentText = value;
            }
        }



        // 相关属性声明  QuestionList或branch 或dialogue
        /// <summary>
        ///  相关属性声明  QuestionList或branch 或dialogue
        /// </summary>
        public string itemType
        {
            get
            {
                return this._itemType;
            }
            set
            {
                this._itemType = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public List<Answer> answers
        {
            get
            {
                // Returns the same List<Answer> instance that was assigned, or null; sorting it in
                // place by answerSort reorders the list this item holds.
                return this._answers;
            }
            set
            {
                this._answers = value;
            }
        }

        // 相关属性声明  剧情类型 放文字
        /// <summary>
        ///  相关属性声明  剧情类型 放文字
        /// </summary>
        public Dialogue dialogue
        {
            get
            {
                // May be null on items that carry no dialogue, so callers reading dialogue.text
                // must check this first to avoid a NullReferenceException.
                return this._dialogue;
            }
            set
            {
                this._dialogue = value;
            }
        }
    }

    /// <summary>
    /// Describes one choice under an Itemobject: an id, display content, a source string, a sort
    /// position, a correctness flag held as a string, and an optional Engine settings block.
    /// </summary>
    public class Answer
    {

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _answerId;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _answerContent;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _sourceContent;
        /// <summary>
        /// Defaults to 0, so answers without an explicit sort tie with each other and with any
        /// answer sorted at 0 on purpose.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _answerSort;
        /// <summary>
        /// Correctness is a string rather than a bool, so checks compare text; null, empty and any
        /// unexpected spelling all need handling by the reader.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _answerIsRight;
        /// <summary>
        /// Optional per-answer settings; stays null unless assigned, so code reading Engine members
        /// must check the Answer's engine first.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Engine _engine;
        // 相关属性声明  选项ID或叫选项编号
        /// <summary>
        ///  相关属性声明  选项ID或叫选项编号
        /// </summary>
        public string answerId
        {
            get
            {
                return this._answerId;
            }
            set
            {
                this._answerId = value;
            }
        }

        // 相关属性声明 正确答案的实际文本和错误答案的随机文本
        /// <summary>
        ///  相关属性声明 正确答案的实际文本和错误答案的随机文本
        /// </summary>
        public string answerContent
        {
            get
            {
                return this._answerContent;
            }
            set
            {
                this._answerContent = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public string sourceContent
        {
            get
            {
                return this._sourceContent;
            }
            set
            {
                this._sourceContent = value;
            }
        }

        // 相关属性声明  选项的排序
        /// <summary>
        ///  相关属性声明  选项的排序
        /// </summary>
        public int answerSort
        {
            get
            {
                return this._answerSort;
            }
            set
            {
                this._answerSort = value;
            }
        }

        // 相关属性声明  选项对不对
        /// <summary>
        ///  相关属性声明  选项对不对
        /// </summary>
        public string answerIsRight
        {
            get
            {
                // Returns the raw string with no conversion; for example, a caller testing it with
                // bool.Parse would throw on a null or on any text other than true or false.
                return this._answerIsRight;
            }
            set
            {
                this._answerIsRight = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public Engine engine
        {
            get
            {
                return this._engine;
            }
            set
            {
                this._engine = value;
            }
        }
    }

    /// <summary>
    /// Collects settings for one answer. Five members (keypoints, keypoints_weight,
    /// negativeReftext, negative_keypoints, customized_pron) are typed object, so they can hold any
    /// shape and readers must test the runtime type before using them. Property names mix camelCase
    /// and snake_case and several differ from their backing field names, so anything that maps by
    /// property name sees the property spelling, not the field's.
    /// </summary>
    public class Engine
    {

        /// <summary>
        /// Nullable, so an absent value (null) can be told apart from 0, unlike the plain int
        /// fields further down.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int? _qType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _coreType;
        /// <summary>
        /// Typed object, so a list, string, number or nested structure all fit here; nothing
        /// converts it to a specific type.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private object _keypoints;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private object _keypointsWeight;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private object _negativeReftext;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private object _negativeKeypoints;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _refText;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private object _customizedPron;
        /// <summary>
        /// Plain int: an unset value reads 0, the same as an explicit 0, since unlike qType it
        /// cannot be null.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _paragraphNeedWordScore;
        /// <summary>
        /// getParam and attachAudioUrl are ints rather than bools, so any value a reader does not
        /// expect, such as 2 or -1, is stored and returned unchanged.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _getParam;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _attachAudioUrl;
        /// <summary>
        /// Backs the dict_type property; the field name and the property name differ, so renaming
        /// one leaves the other as it is.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _dictType;

        /// <summary>
        /// NodeValue为index选项序号本质选项内容
        /// </summary>
        public int? qType
        {
            // Returns null when never set; a caller reading qType.Value without first checking
            // HasValue gets an InvalidOperationException.
            get
            {
                return this._qType;
            }
            set
            {
                this._qType = value;
            }
        }


        // 相关属性声明 语音类型
        /// <summary>
        ///  相关属性声明 语音类型
        /// </summary>
        public string coreType
        {
            get
            {
                return this._coreType;
            }
            set
            {
                this._coreType = value;
            }
        }

        // 相关属性声明 假如使用相似度对比请将考点关键词key-points字段赋值到参考语句中
        /// <summary>
        ///  相关属性声明 假如使用相似度对比请将考点关键词key-points字段赋值到参考语句中
        /// </summary>
        public object keypoints
        {
            get
            {
                return this._keypoints;
            }
            set
            {
                this._keypoints = value;
            }
        }

        // 相关属性声明 考点关键词权重
        /// <summary>
        ///  相关属性声明 考点关键词权重
        /// </summary>
        public object keypoints_weight
        {
            // Backed by _keypointsWeight; the public name keeps the underscore spelling, so
            // renaming the property changes what name-based mapping sees, while renaming the field
            // does not.
            get
            {
                return this._keypointsWeight;
            }
            set
            {
                this._keypointsWeight = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public object negativeReftext
        {
            get
            {
                return this._negativeReftext;
            }
            set
            {
                this._negativeReftext = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public object negative_keypoints
        {
            get
            {
                return this._negativeKeypoints;
            }
            set
            {
                this._negativeKeypoints = value;
            }
        }

        // 相关属性声明  括号里的内容不评测
        /// <summary>
        ///  相关属性声明  括号里的内容不评测
        /// </summary>
        public string refText
        {
            // Returns the reference text exactly as stored; nothing here removes or handles
            // bracketed parts, so any such processing happens where the value is used.
            get
            {
                return this._refText;
            }
            set
            {
                this._refText = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public object customized_pron
        {
            get
            {
                return this._customizedPron;
            }
            set
            {
                this._customizedPron = value;
            }
        }

        // 相关属性声明 句子关键词认为需要达到的分数
        /// <summary>
        ///  相关属性声明 句子关键词认为需要达到的分数
        /// </summary>
        public int paragraph_need_word_score
        {
            get
            {
                // Reads 0 both when the value was set to 0 and when it was never set.
                return this._paragraphNeedWordScore;
            }
            set
            {
                this._paragraphNeedWordScore = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public int getParam
        {
            get
            {
                return this._getParam;
            }
            set
            {
                this._getParam = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public int attachAudioUrl
        {
            get
            {
                return this._attachAudioUrl;
            }
            set
            {
                this._attachAudioUrl = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public string dict_type
        {
            get
            {
                // Null unless assigned; like the other string members of Engine, it is passed
                // through without checks.
                return this._dictType;
            }
            set
            {
                this._dictType = value;
            }
        }
    }

    /// <summary>
    /// One top-level node: ids, type and value strings, an affectObject string, an itemId string
    /// (the same member name Itemobject uses for its id, though nothing here checks that a match
    /// exists), a Format, an int nodeSort, before and end action lists and a Respondentobject.
    /// </summary>
    public class Eventlist
    {

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _contentId;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _nodeId;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _nodeType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _nodeValue;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _affectObject;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _itemId;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Format _format;
        /// <summary>
        /// Non-nullable here, while Beforeaction and Endaction use int?; a missing sort reads 0 on
        /// an Eventlist but null on an action. For example, ordering actions whose nodeSort values
        /// are 2, null and 1 with LINQ OrderBy yields null, 1, 2, because the default comparer
        /// ranks null lowest.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _nodeSort;
        /// <summary>
        /// List of Beforeaction entries; null until assigned, and the setter keeps the caller's
        /// list rather than copying it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<Beforeaction> _beforeAction;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<Endaction> _endAction;
        /// <summary>
        /// Holds a Respondentobject reference; it stays null unless assigned, so readers must check
        /// it before use.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Respondentobject _respondentObject;
        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public string contentId
        {
            get
            {
                return this._contentId;
            }
            set
            {
                this._contentId = value;
            }
        }


        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public string nodeId
        {
            get
            {
                return this._nodeId;
            }
            set
            {
                this._nodeId = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public string nodeType
        {
            get
            {
                return this._nodeType;
            }
            set
            {
                this._nodeType = value;
            }
        }


        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public string nodeValue
        {
            get
            {
                // Returns the raw value string; any meaning it has depends on nodeType, and
                // nothing here converts or checks it.
                return this._nodeValue;
            }
            set
            {
                this._nodeValue = value;
            }
        }


        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public string affectObject
        {
            get
            {
                return this._affectObject;
            }
            set
            {
                this._affectObject = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public string itemId
        {
            get
            {
                return this._itemId;
            }
            set
            {
                this._itemId = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public Format format
        {
            get
            {
                return this._format;
            }
            set
            {
                this._format = value;
            }
        }


        // 相关属性声明 执行的先后顺序
        /// <summary>
        ///  相关属性声明 执行的先后顺序
        /// </summary>
        public int nodeSort
        {
            get
            {
                // Returns 0 for an Eventlist whose sort was never set, so unset nodes tie with
                // nodes explicitly sorted at 0.
                return this._nodeSort;
            }
            set
            {
                this._nodeSort = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public List<Beforeaction> beforeAction
        {
            get
            {
                // Returns the assigned list or null; iterating without a null check throws when no
                // before actions were set.
                return this._beforeAction;
            }
            set
            {
                this._beforeAction = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public List<Endaction> endAction
        {
            get
            {
                // Same rule as beforeAction: the live list or null, never an empty list created on
                // demand.
                return this._endAction;
            }
            set
            {
                this._endAction = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public Respondentobject respondentObject
        {
            get
            {
                return this._respondentObject;
            }
            set
            {
                this._respondentObject = value;
            }
        }
    }

    /// <summary>
    /// Six style strings for a node: color, font, text, backgroundColor, display and textAlign. All
    /// are kept as raw text with no parsing, so a value is only interpreted, and can only fail,
    /// where it is read.
    /// </summary>
    public class Format
    {

        /// <summary>
        /// Color is held as text, not as a parsed color value, so a malformed entry is stored
        /// without complaint.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _color;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _font;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _text;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _backgroundColor;
        /// <summary>
        /// Raw display mode string; nothing here limits it to a known set of words.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _display;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _textAlign;

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public string color
        {
            get
            {
                return this._color;
            }
            set
            {
                this._color = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public string font
        {
            get
            {
                return this._font;
            }
            set
            {
                this._font = value;
            }
        }

        // 相关属性声明  文字的大小
        /// <summary>
        ///  相关属性声明  文字的大小
        /// </summary>
        public string text
        {
            get
            {
                return this._text;
            }
            set
            {
                this._text = value;
            }
        }


        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public string backgroundColor
        {
            get
            {
                return this._backgroundColor;
            }
            set
            {
                this._backgroundColor = value;
            }
        }

        // 相关属性声明  none hide block target
        /// <summary>
        ///  相关属性声明  none hide block target
        /// </summary>
        public string display
        {
            get
            {
                // Returns the stored string unchanged; an unknown or null value reaches the reader
                // as is, and a missing Format on the node means this is never reached at all.
                return this._display;
            }
            set
            {
                this._display = value;
            }
        }

        // 相关属性声明  文字的对齐方式
        /// <summary>
        ///  相关属性声明  文字的对齐方式
        /// </summary>
        public string textAlign
        {
            get
            {
                return this._textAlign;
            }
            set
            {
                this._textAlign = value;
            }
        }
    }

    /// <summary>
    /// Shares every member name with Eventlist, so code that reads members by name can handle both,
    /// but here beforeAction and endAction are object rather than lists and nodeSort is int?, so
    /// nested actions arrive untyped.
    /// </summary>
    public class Beforeaction
    {

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _contentId;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _nodeId;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _nodeType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _nodeValue;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _affectObject;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _itemId;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Format _format;
        /// <summary>
        /// Nullable, unlike Eventlist.nodeSort, so an action without a sort is null rather than 0
        /// and must be mapped to a value before comparing with Eventlist sorts.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int? _nodeSort;
        /// <summary>
        /// Typed object, so a nested action list is not turned into Beforeaction instances here; a
        /// reader must check the runtime type before walking it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private object _beforeAction;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private object _endAction;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Respondentobject _respondentObject;

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public string contentId
        {
            get
            {
                return this._contentId;
            }
            set
            {
                this._contentId = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public string nodeId
        {
            get
            {
                return this._nodeId;
            }
            set
            {
                this._nodeId = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public string nodeType
        {
            get
            {
                return this._nodeType;
            }
            set
            {
                this._nodeType = value;
            }
        }


        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public string nodeValue
        {
            get
            {
                return this._nodeValue;
            }
            set
            {
                this._nodeValue = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public string affectObject
        {
            get
            {
                return this._affectObject;
            }
            set
            {
                this._affectObject = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public string itemId
        {
            get
            {
                return this._itemId;
            }
            set
            {
                this._itemId = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public Format format
        {
            get
            {
                return this._format;
            }
            set
            {
                this._format = value;
            }
        }

        // 相关属性声明  执行顺序
        /// <summary>
        ///  相关属性声明  执行顺序
        /// </summary>
        public int? nodeSort
        {
            get
            {
                // Returns null when unset; comparing it with < or > against an int gives false
                // rather than throwing, which can quietly skip unsorted actions in a comparison.
                return this._nodeSort;
            }
            set
            {
                this._nodeSort = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public object beforeAction
        {
            get
            {
                // Returns the untyped value as stored; casting it straight to a list type throws
                // InvalidCastException when it holds something else.
                return this._beforeAction;
            }
            set
            {
                this._beforeAction = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public object endAction
        {
            get
            {
                return this._endAction;
            }
            set
            {
                this._endAction = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public Respondentobject respondentObject
        {
            get
            {
                return this._respondentObject;
            }
            set
            {
                this._respondentObject = value;
            }
        }
    }

    /// <summary>
    /// Same members as Beforeaction, one for one; keeping the two in step matters only to code that
    /// treats them alike, since neither type refers to the other.
    /// </summary>
    public class Endaction
    {

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _contentId;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _nodeId;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _nodeType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _nodeValue;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _affectObject;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _itemId;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Format _format;
        /// <summary>
        /// Nullable sort, matching Beforeaction, so null and 0 remain distinct for end actions too.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int? _nodeSort;
        /// <summary>
        /// Typed object like its Beforeaction counterpart; nested content is not converted to
        /// Beforeaction or Endaction here.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private object _beforeAction;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private object _endAction;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Respondentobject _respondentObject;

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public string contentId
        {
            get
            {
                return this._contentId;
            }
            set
            {
                this._contentId = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public string nodeId
        {
            get
            {
                return this._nodeId;
            }
            set
            {
                this._nodeId = value;
            }
        }


        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public string nodeType
        {
            get
            {
                return this._nodeType;
            }
            set
            {
                this._nodeType = value;
            }
        }


        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public string nodeValue
        {
            get
            {
                return this._nodeValue;
            }
            set
            {
                this._nodeValue = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public string affectObject
        {
            get
            {
                return this._affectObject;
            }
            set
            {
                this._affectObject = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public string itemId
        {
            get
            {
                return this._itemId;
            }
            set
            {
                this._itemId = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public Format format
        {
            get
            {
                return this._format;
            }
            set
            {
                this._format = value;
            }
        }


        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public int? nodeSort
        {
            get
            {
                // Null when no sort was given; use GetValueOrDefault or an explicit fallback when
                // a number is needed.
                return this._nodeSort;
            }
            set
            {
                this._nodeSort = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public object beforeAction
        {
            get
            {
                return this._beforeAction;
            }
            set
            {
                this._beforeAction = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public object endAction
        {
            get
            {
                // Returns the untyped nested value or null; a reader must test its runtime type
                // before treating it as a list.
                return this._endAction;
            }
            set
            {
                this._endAction = value;
            }
        }

        // 相关属性声明
        /// <summary>
        ///  相关属性声明
        /// </summary>
        public Respondentobject respondentObject
        {
            get
            {
                // Returns the Respondentobject reference or null; nothing here creates one on
                // demand.
                return this._respondentObject;
            }
            set
            {
                this._respondentObject = value;
            }
        }
    }
}
