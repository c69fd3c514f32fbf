/*
 * A non-generic comparer that orders IndicatorValueInfo rows by the property named in
 * sortMemberPath, ascending or descending, and breaks ties by Number. Both compared objects must
 * be IndicatorValueInfo, because the as-casts are dereferenced without a null check.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace TdDataPicker
{
    public class IndicatorValueInfoSorter : IComparer
    {
        ListSortDirection direction;
        private string sortMemberPath;

        public IndicatorValueInfoSorter(ListSortDirection direction, string sortMemberPath)
        {
            this.direction = direction;
            this.sortMemberPath = sortMemberPath;
        }

        int IComparer.Compare(object x, object y)
        {
            var item1 = x as IndicatorValueInfo;
            var item2 = y as IndicatorValueInfo;
            int result = 0;
            switch (sortMemberPath)
            {
                case "IsSelected":
                    // In ascending order, selected rows come before unselected ones.
                    result = item1.IsSelected.Value == item2.IsSelected.Value ? 0 : (item1.IsSelected.Value ? -1 : +1);
                    break;
                case "Id":
                    result = item1.Id - item2.Id;
                    break;
                case "Number":
                    result = item1.Number - item2.Number;
                    break;
                case "DateTime":
                    result = DateTime.Compare(item1.DateTime, item2.DateTime);
                    break;
                case "Mode":
                    result = string.Compare(item1.Mode, item2.Mode);
                    break;
                case "Sensor":
                    result = item1.Sensor - item2.Sensor;
                    break;
                case "Work":
                    result = item1.Work - item2.Work;
                    break;
                case "Value":
                    result = decimal.Compare(item1.Value, item2.Value);
                    break;
                case "Unit":
                    result = string.Compare(item1.Unit, item2.Unit);
                    break;
                case "Hold":
                    result = string.Compare(item1.Hold, item2.Hold);
                    break;
                case "LowLimit":
                    result = decimal.Compare(item1.LowLimit, item2.LowLimit);
                    break;
                case "HighLimit":
                    result = decimal.Compare(item1.HighLimit, item2.HighLimit);
                    break;
                case "CompareStatus":
                    // Statuses are ordered by their underlying enum values.
                    result = (int)item1.CompareStatus - (int)item2.CompareStatus;
                    break;
                case "Comment":
                    result = string.Compare(item1.Comment, item2.Comment);
                    break;
                default:
                    // Any property name not listed above throws as soon as two items are compared.
                    throw new NotImplementedException();
            }

            if (direction == ListSortDirection.Descending)
            {
                // ソート方向によって+-を逆転させる
                result *= -1;
            }

            // This tiebreak runs after the direction flip, so equal keys always fall back to
            // ascending Number. For example, two rows with equal Value and Numbers 5 and 2 sort as
            // 2 then 5 in either direction.
            if (sortMemberPath != "Number" && result == 0)
            {
                // Numberをセカンドキーのソートメンバに指定する。
                result = item1.Number - item2.Number;
            }
            return result;
        }
    }
}
