/*
 * Attribute that carries a description text for an enum field, tagged with a locale ID. Several
 * may sit on one field, one per culture, and ID 0 marks the fallback used when no culture matches.
 */
namespace PELBEVAN.Utilities.EnumHelper
{
	using System;
	using System.Globalization;


	/// <summary>
	/// 列挙値に説明文(Description属性)を付与するためのクラス。
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
	public class DescriptionAttribute : Attribute
	{
		/// <summary>
		/// オブジェクトを初期化。cultureNameが未設定（null）の場合はカレントカルチャの説明文字列となる。
		/// </summary>
		/// <param name="description">説明文字列</param>
		/// <param name="cultureName">カルチャ名</param>
		public DescriptionAttribute(string description, string cultureName = null)
		{
			Description = description;
			// An unknown culture name makes the CultureInfo constructor throw
			// CultureNotFoundException.
			LocaleId = (cultureName != null) ? new CultureInfo(cultureName).LCID : 0;
		}


		/// <summary>
		/// オブジェクトを初期化。localeIdが0の場合はカレントカルチャの説明文字列となる。
		/// </summary>
		/// <param name="description">説明文字列</param>
		/// <param name="localeId">ロケールID</param>
		public DescriptionAttribute(string description, int localeId)
		{
			Description = description;
			LocaleId = localeId;
		}


		public string Description
		{
			get; private set;
		}

		
		public int LocaleId
		{
			get; private set;
		}
	}
}
