/*
 * Formats the message from format and args, keeps inner as the inner exception, stores the code
 * under Data["Code"], then throws, so the call never returns.
 */
using System;
using DataTypes.Enums;

namespace Global
{
    /// <summary>
    /// 异常工具
    /// </summary>
    public static class ExceptionTools
    {
        /// <summary>
        /// 抛出带异常代码的异常
        /// </summary>
        public static void ThrowException(Exception inner, Exceptions code, string format, params object[] args)
        {
            Exception ex = new Exception(string.Format(format, args), inner);
            ex.Data["Code"] = code;
            throw ex;
        }
    }
}
