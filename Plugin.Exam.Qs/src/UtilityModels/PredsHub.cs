/*
 * View-model types that show a sentence as a row of separately styled text pieces. PredsHub holds
 * the list of Preds plus a keyword string and its visibility. Each Preds carries one piece's text,
 * colour, weight, size, margin and underline, plus two flags. Every setter returns early when the
 * value is unchanged and raises PropertyChanged only on a real change. Some setters also raise a
 * dependent computed property, which keeps read-only views such as KeyWordText and the masked
 * foreground in step.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Framework.Logging;
using ST.Common;

namespace Plugin.Exam.Qs.UtilityModels
{
    public class PredsHub : ViewModelBase
    {
        #region Fileds
        /// <summary>
        /// Replaced as a whole through PredList. The setter compares references, so changing items
        /// inside the same list raises no notification.
        /// </summary>
        private List<Preds> _PredList;
        private string _KeyWord;
        private System.Windows.Visibility _KeyWordVisible;
        #endregion
        #region 

        public List<Preds> PredList
        {
            get { return _PredList; }
            set
            {
                if (_PredList == value) { return; }
                _PredList = value;
                this.RaisePropertyChanged("PredList");
            }
        }
        /*单词中假名的音标*/
        public string KeyWord
        {
            get { return _KeyWord; }
            set
            {
                if (_KeyWord == value) { return; }
                _KeyWord = value;
                this.RaisePropertyChanged("KeyWord");
                // KeyWordText is computed from KeyWord and has no setter, so it is notified here;
                // otherwise bindings to it would keep the old text.
                this.RaisePropertyChanged("KeyWordText");
            }
        }
        public string KeyWordText
        {
            // Maps a null KeyWord to an empty string, so a binding shows nothing instead of
            // receiving null.
            get { return this.KeyWord ?? ""; }
        }

        /*控制单词中发音错误的假名音标是否显示*/
        public System.Windows.Visibility KeyWordVisible
        {
            get { return _KeyWordVisible; }
            set
            {
                if (_KeyWordVisible == value) { return; }
                _KeyWordVisible = value;
                this.RaisePropertyChanged("KeyWordVisible");
            }
        }
        #endregion
    }
    /// <summary>
    /// One display piece: its text plus its styling. The field defaults give weight Black, size 24,
    /// a 5,0,5,2 margin, an underline 3 thick, and both flags true.
    /// </summary>
    public class Preds : ViewModelBase
    {
        #region Fileds
        private string _Text;
        /// <summary>
        /// Starts true so a new piece shows its text without extra setup.
        /// </summary>
        private bool _ShowText = true;
        private string _TextForeGround;

        private string _FontWeight = "Black";
        private int _TextFontSize = 24;
        /// <summary>
        /// Thickness takes (left, top, right, bottom): 5 on each side, 0 above and 2 below.
        /// </summary>
        private System.Windows.Thickness _TextMargin = new System.Windows.Thickness(5, 0, 5, 2);

        private int _UnderlineThickness = 3;
        private string _WordDetail;

        private bool _Passed = true;
        private bool _IsvalidText = true;
        #endregion 
        #region Methods
        #endregion 
        #region Property
        public string Text
        {
            get { return _Text; }
            set
            {
                if (_Text == value) { return; }
                _Text = value;
                this.RaisePropertyChanged("Text");
            }
        }
        /*BUG0024224:
         * 文本在颜色显示的时候，出现空格，仔细看了发现，原来是颜色数组和文本数组取值不同步，故出现这样的情况，由于黑色的字体和白色的背景，看不出来*/
        public bool ShowText
        {
            get { return _ShowText; }
            set
            {
                if (_ShowText == value) { return; }
                _ShowText = value;
                this.RaisePropertyChanged("ShowText");
                // TextForeGround depends on ShowText, so it is notified too; otherwise a bound
                // foreground would keep the old colour when the text is hidden or shown.
                this.RaisePropertyChanged("TextForeGround");
            }
        }
        public string TextForeGround
        {
            get
            {
                // While ShowText is false the stored colour is kept but White is returned. For
                // example, stored Red with ShowText false reads White, and reads Red again once
                // ShowText is true.
                return !this.ShowText ? "White" : _TextForeGround;
            }
            set
            {
                // Stores the colour even while it is masked; the getter decides what is shown.
                if (_TextForeGround == value) { return; }
                _TextForeGround = value;
                this.RaisePropertyChanged("TextForeGround");
            }
        }
        public string FontWeight
        {
            get { return _FontWeight; }
            set
            {
                if (_FontWeight == value) { return; }
                _FontWeight = value;
                this.RaisePropertyChanged("FontWeight");
            }
        }
        public int TextFontSize
        {
            get { return _TextFontSize; }
            set
            {
                if (_TextFontSize == value) { return; }
                _TextFontSize = value;
                this.RaisePropertyChanged("TextFontSize");
            }
        }
        public System.Windows.Thickness TextMargin
        {
            get { return _TextMargin; }
            set
            {
                // Thickness is a value type, so this compares all four sides rather than identity.
                if (_TextMargin == value) { return; }
                _TextMargin = value;
                this.RaisePropertyChanged("TextMargin");
            }
        }
        /*流利说定义的词意,为以下的格式：
         * [{ct:岭, en:Ridge}, {ct:脊部, en:Dorsum}, {ct:脊柱, en:Spine}, {ct:脊梁, en:Backbone}]*/
        public string WordDetail
        {
            get { return _WordDetail; }
            set
            {
                if (_WordDetail == value) { return; }
                _WordDetail = value;
                this.RaisePropertyChanged("WordDetail");
            }
        }

        public int UnderlineThickness
        {
            get
            {
                return _UnderlineThickness;
            }
            set
            {
                if (_UnderlineThickness == value) { return; }
                _UnderlineThickness = value;
                this.RaisePropertyChanged("UnderlineThickness");
            }
        }
        /*用于流利说最后一步，说正常时是否标记*/
        public bool Passed
        {
            get { return _Passed; }
            set
            {
                if (_Passed == value) { return; }
                _Passed = value;
                this.RaisePropertyChanged("Passed");
            }
        }
        /*把所有的不属于 值、中、黑 等有发音的单词设置成false
         * value如果想用0/1来返回，则无法进行高亮铺底的拉伸判断，故采用此方式*/
        public bool IsvalidText
        {
            get { return _IsvalidText; }
            set
            {
                if (_IsvalidText == value) { return; }
                _IsvalidText = value;
                this.RaisePropertyChanged("IsvalidText");
            }
        }
        #endregion 
    }
}
