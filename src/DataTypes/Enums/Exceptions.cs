namespace DataTypes.Enums
{
    /// <summary>
    /// 异常代码
    /// </summary>
    public enum Exceptions
    {
        /// <summary>
        /// 参数错误
        /// </summary>
        CParam,
    }
}
