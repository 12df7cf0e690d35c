/*
 * Base for classes that raise PropertyChanged; UpdateProperty stores the value, then raises the
 * event with the caller's property name filled in by CallerMemberName.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Global
{
    /// <summary>
    /// 属性变更通知基类
    /// </summary>
    public abstract class BaseNotifible : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 更新字段并通知调用属性变更
        /// </summary>
        protected void UpdateProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // No equality check comes first, so the event is raised even when the value is
            // unchanged.
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
