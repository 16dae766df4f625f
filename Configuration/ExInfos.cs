namespace Configuration
{
    /// <summary>The kind of machine the UI runs on.</summary>
    public enum TargetHost { PC }

    /// <summary>A UI culture that can be chosen, with the names of its font and font-size dictionaries.</summary>
    public class ExCultureInfo
    {
        public string SystemCode { get; set; }
        public string Name { get; set; }
        /// <summary>Font dictionary, e.g. "Font.En".</summary>
        public string FontCode { get; set; }
        /// <summary>Font-size dictionary, e.g. "FontSize.En".</summary>
        public string FontSize { get; set; }
    }

    /// <summary>A date format choice: its code and the order of year, month and day.</summary>
    public class ExDateFormatInfo
    {
        public string Code { get; set; }
        public string First { get; set; }
        public string Second { get; set; }
        public string Third { get; set; }
        public bool IsCurrent { get; set; }
    }

    /// <summary>A date separator choice.</summary>
    public class ExSeparatorInfo
    {
        public string Separator { get; set; }
        public bool IsCurrent { get; set; }
    }

    /// <summary>A handwriting input language.</summary>
    public class ExHandWriteCultureInfo
    {
        public string CultureCode { get; set; }
        public string CultureName { get; set; }
        public bool IsEnable { get; set; }
    }

    /// <summary>A time zone of the list: Windows id, key and displayed offset.</summary>
    public class ExTimeZoneInfo
    {
        public string Code { get; set; }
        public string Key { get; set; }
        public string UTC { get; set; }
    }
}
