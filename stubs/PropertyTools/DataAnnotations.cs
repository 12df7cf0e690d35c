// Stand-in for PropertyTools.DataAnnotations (the PropertyTools package is not served here).
// It holds only the attributes that Visions puts on its stages; each keeps the values it is given.
using System;

namespace PropertyTools.DataAnnotations
{
    /// <summary>
    /// 属性显示名称
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class DisplayNameAttribute : Attribute
    {
        public DisplayNameAttribute(string displayName)
        {
            DisplayName = displayName;
        }

        public string DisplayName { get; }
    }

    /// <summary>
    /// 滑块取值范围与步长
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SlidableAttribute : Attribute
    {
        public SlidableAttribute(double minimum, double maximum, double smallChange, double largeChange)
        {
            Minimum = minimum;
            Maximum = maximum;
            SmallChange = smallChange;
            LargeChange = largeChange;
        }

        public double Minimum { get; }
        public double Maximum { get; }
        public double SmallChange { get; }
        public double LargeChange { get; }
    }

    /// <summary>
    /// 可勾选项
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CheckableItemsAttribute : Attribute
    {
        public CheckableItemsAttribute(string label, string value)
        {
            Label = label;
            Value = value;
        }

        public string Label { get; }
        public string Value { get; }
    }

    /// <summary>
    /// 输出文件路径
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OutputFilePathAttribute : Attribute
    {
        public OutputFilePathAttribute(string extension)
        {
            Extension = extension;
        }

        public string Extension { get; }
    }

    /// <summary>
    /// 表格列
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ColumnAttribute : Attribute
    {
    }
}
