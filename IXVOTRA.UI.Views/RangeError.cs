/*
 * Observable model of one range row: low and upper limits, a unit, and an error given either as a
 * percentage of full scale or as an absolute value in that unit. The RangeText and ErrorText
 * getters always rebuild their text from the current fields and ignore what their setters store;
 * the setters only raise change notifications. Because changing a limit, unit or error notifies
 * only that property, RefreshRangeError must be called for bindings to re-read both texts.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Configuration;

namespace IXVOTRA.UI.Views
{
    /// <summary>
    /// 范围段位误差
    /// </summary>
    public class RangeError : ObservableObject
    {
        /// <summary>
        /// 序号
        /// </summary>
        public int Index { get; set; } = 0;

        private string _RangeText = string.Empty;
        /// <summary>
        /// 范围文字
        /// </summary>
        public string RangeText
        {
            // Numbers use the current culture's default format; for example, limits -100 and 250.5
            // with unit kPa give "(-100~250.5) kPa".
            get { return "(" + _RangeLowLimit.ToString() + "~" + _RangeUpperLimit.ToString() + ") " + _UnitName;  }
            set { SetProperty(ref _RangeText, value); }
        }

        private double _RangeLowLimit = 0;
        /// <summary>
        /// 范围下限
        /// </summary>
        public double RangeLowLimit
        {
            get { return _RangeLowLimit; }
            set { SetProperty(ref _RangeLowLimit, value); }
        }

        private double _RangeUpperLimit = 0;
        /// <summary>
        /// 上限
        /// </summary>
        public double RangeUpperLimit
        {
            get { return _RangeUpperLimit; }
            set { SetProperty(ref _RangeUpperLimit, value); }
        }

        private int _UnitId = -1;
        /// <summary>
        /// 单位ID
        /// </summary>
        public int UnitId
        {
            get { return _UnitId; }
            set { SetProperty(ref _UnitId, value); }
        }

        private string _UnitName = string.Empty;
        /// <summary>
        /// 校准单位名称
        /// </summary>
        public string UnitName
        {
            get { return _UnitName; }
            set { SetProperty(ref _UnitName, value); }
        }

        /// <summary>
        /// 是否新增
        /// </summary>
        public bool IsAddStatus { get; set; } = true;

        /// <summary>
        /// 是否自定义误差
        /// </summary>
        public bool IsCustomError { get; set; } = false;

        private double _ErrorValue = 0;
        /// <summary>
        /// 误差值
        /// </summary>
        public double ErrorValue
        {
            get { return _ErrorValue; }
            set { SetProperty(ref _ErrorValue, value); }
        }

        /// <summary>
        /// 是否为绝对误差
        /// </summary>
        public bool IsAbsError { get; set; } = false;

        private string _ErrorText = string.Empty;
        /// <summary>
        /// 误差文字
        /// </summary>
        public string ErrorText
        {
            // An absolute error takes the unit name as its suffix and a relative one takes "%FS",
            // with no space: 0.25 gives "0.25MPa" when absolute with unit MPa, or "0.25%FS" when
            // relative.
            get { return ErrorValue.ToString() + (IsAbsError ? UnitName: "%FS"); }
            set { SetProperty(ref _ErrorText, value); }
        }

        public string ContentKey { get; set; } = string.Empty;
        /// <summary>
        /// Non-custom rows join the range and error texts; for example, limits 0 and 100, unit kPa
        /// and relative error 0.5 give "(0~100) kPa, 0.5%FS". Custom rows return a localized label
        /// chosen by ContentKey, and any other key yields an empty string.
        /// </summary>
        public override string ToString()
        {
            string result = string.Empty;
            if(!IsCustomError)
                result = RangeText + ", " + ErrorText;
            else
            {
                LanguageResource languageResource = LanguageHelper.LanguageResource;
                // In add status the Delete and Edit keys produce the RelativeError and
                // AbsoluteError labels instead, so the same two keys name the error types.
                if(string.Equals(ContentKey, "Delete"))
                    result = IsAddStatus ? languageResource["RelativeError"] : languageResource["Delete"];
                else if (string.Equals(ContentKey, "Edit"))
                    result = IsAddStatus ? languageResource["AbsoluteError"] : languageResource["Edit"];
            }
            return result;
        }

        /// <summary>
        /// 刷新误差范围
        /// </summary>
        public void RefreshRangeError()
        {
            // Each assignment raises PropertyChanged only if the new text differs from the last
            // text this setter stored, which starts out empty.
            RangeText = "(" + _RangeLowLimit.ToString() + "~" + _RangeUpperLimit.ToString() + ") " + _UnitName;
            ErrorText = ErrorValue.ToString() + (IsAbsError ? UnitName : "%FS");
        }
    }
}
