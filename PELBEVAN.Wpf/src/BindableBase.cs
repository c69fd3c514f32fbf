using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PELBEVAN.Wpf
{
    /// <summary>
    /// プロパティ変更通知を行うクラスの基底クラスです
    /// </summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        /// <summary>
        /// プロパティ変更イベント
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 値が変わったときだけ設定し、変更を通知します
        /// </summary>
        /// <param name="storage">格納先</param>
        /// <param name="value">新しい値</param>
        /// <param name="propertyName">プロパティ名</param>
        /// <returns>値が変わったらtrue</returns>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }

            storage = value;
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}
