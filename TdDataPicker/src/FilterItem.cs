/*
 * Represents a numeric filter choice. Its label is " All" when the number is zero, otherwise the
 * number after a leading space, and equality and hashing depend only on the number.
 */
namespace TdDataPicker
{
    public class FilterItem
    {
        public FilterItem()
            : this(0)
        {
        }

        public FilterItem(int number)
        {
            Number = number;
            string numberText = number == 0 ? "All" : number.ToString();
            DisplayName = " " + numberText;//左マージンをあける
        }

        public string DisplayName { get; set; }
        public int Number { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != GetType())
            {
                return false;
            }

            FilterItem item = (FilterItem)obj;
            // Two items with the same Number are equal even if their DisplayName was changed
            // afterwards, which keeps lookups by number working.
            return this.Number == item.Number;
        }

        public override int GetHashCode()
        {
            return Number;
        }

    }
}
