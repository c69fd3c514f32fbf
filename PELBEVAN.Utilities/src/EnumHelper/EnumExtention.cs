/*
 * Reads enum metadata attributes. GetDescription picks a field's description for the current
 * culture, falling back first to a culture-neutral one and then to the member name. GetOrder reads
 * a sort key. EnumerateValuesAndDescriptions combines both to list an enum's members, with
 * descriptions, in display order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System;


namespace PELBEVAN.Utilities.EnumHelper
{
	public static class EnumExtention
	{
		private static DescriptionAttribute SelectDescriptionAttribute(IEnumerable<DescriptionAttribute> descriptionAttributes, System.Globalization.CultureInfo cultureInfo)
		{
			// A null culture selects LocaleId 0, the culture-neutral entries.
			int localId = cultureInfo != null ? cultureInfo.LCID : 0;

			var q = descriptionAttributes.Where(x => x.LocaleId == localId);
			if (q.Count() == 0) { return null; }

			return q.First();
		}


		public static string GetDescription(this Enum value)
		{
			FieldInfo field;
			object[] attributes;
			DescriptionAttribute attribute;

			// A combined flags value or an undeclared number has no field of that name. GetField
			// then returns null and the method falls through to GetEnumName, which returns null
			// for an undeclared value.
			field = value.GetType().GetField(value.ToString());
			if (field != null)
			{
				attributes = field.GetCustomAttributes(typeof(DescriptionAttribute), false);
				if (attributes.Any())
				{
					var descriptioAttributes = attributes.Cast<DescriptionAttribute>();
					attribute = SelectDescriptionAttribute(descriptioAttributes, System.Globalization.CultureInfo.CurrentCulture);
					if (attribute != null)
					{
						return attribute.Description;
					}
					attribute = SelectDescriptionAttribute(descriptioAttributes, null);
					if (attribute != null)
					{
						return attribute.Description;
					}
				}
			}
			return value.GetType().GetEnumName(value);
		}


		/// <summary>
		/// 指定した列挙型の KeyValueの説明文を KeyValuePair型の配列にして返す。
		/// 拡張メソッドではない。 TEnum enumValueで使ったら怒られる。
		/// </summary>
		public static KeyValuePair<Enum, string>[] EnumerateValuesAndDescriptions<TEnum>()
			where TEnum : struct, IConvertible, IComparable, IFormattable
		{
			// The constraints also admit non-enum structs such as int, so this check rejects them
			// at run time.
			if (!typeof(TEnum).IsEnum)
			{
				throw new ArgumentException("TEnum must be an Enumeration type");
			}
			
			// Members that share a value (aliases) are listed once. OrderBy is stable, so
			// entries with equal Order keep their declaration order.
			return Enum.GetValues(typeof(TEnum))
				.Cast<Enum>()
				.Distinct()
				.OrderBy(x => GetOrder(x))
				.ToDictionary(x => x, x => GetDescription(x))
				.ToArray();
		}
		
		
		/// <summary>
		/// 列挙子のOrder値を返す。
		/// Order属性を付けないと常に値0を返す。
		/// </summary>
		public static int GetOrder(this Enum value)
		{
			var attributes = value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(OrderAttribute), false);
			if (attributes.Any())
			{
				return (attributes.First() as OrderAttribute).Order;
			}

			// For example, member B without the attribute gets 0 and is listed before member A
			// marked Order(2).
			return 0;
		}
	}


	/// <summary>
	/// 列挙値に列挙表示順序(Order属性)を付与するためのクラス。
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
	public class OrderAttribute : Attribute
	{
		public OrderAttribute(int order)
		{
			Order = order;
		}


		public int Order
		{
			get; private set;
		}
	}
}
