/*
 * Reads DataAnnotations DisplayAttribute metadata from enum members through reflection: one
 * value's display name or group name, or the whole enum as name-to-label pairs for lists. Members
 * without a DisplayAttribute are shown by their own name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace Valnotia.Net.Framework.Extensions;

public static class EnumExtensions
{
	public static string DisplayName<TEnum>(this TEnum enumValue)
		where TEnum : struct, Enum, IConvertible
	{
		// ToString of an undefined value such as 42, or of a flags combination such as "A, B",
		// names no single member, so GetMember finds nothing and the raw text is returned.
		var member = typeof(TEnum).GetMember(enumValue.ToString());
		if(member.Length == 0)
			return enumValue.ToString();
		var displayAttribute = member[0].GetCustomAttributes(typeof(DisplayAttribute), false)
			.OfType<DisplayAttribute>().FirstOrDefault();

		return displayAttribute?.Name ?? enumValue.ToString();
	}

	public static Dictionary<string, string> GetKeyValuesFromEnum<TEnum>(this TEnum enumValue) where TEnum : struct, Enum, IConvertible
	{
		var dict = new Dictionary<string, string>();
		// Only the value's type is used; GetFields also returns the instance field value__ that
		// holds the underlying number, which is why it is filtered out below.
		foreach (var field in enumValue.GetType().GetFields())
		{
			if (Attribute.GetCustomAttribute(field, typeof(DisplayAttribute)) is DisplayAttribute attribute)
			{
				dict.Add(field.Name, attribute.Name);
			} else
			{
				if(field.Name!="value__")
					dict.Add(field.Name, field.Name);
			}
		}
		return dict;
	}

	public static List<EnumKeyValue> GetKeyValuesAsListFromEnum<TEnum>(this TEnum enumValue)
	{

		List<EnumKeyValue> list = new List<EnumKeyValue>();
		foreach (var field in enumValue.GetType().GetFields())
		{
			if (Attribute.GetCustomAttribute(field, typeof(DisplayAttribute)) is DisplayAttribute attribute)
			{
				list.Add(new EnumKeyValue()
				{
					Key = field.Name,
					Value = attribute.Name,
				});
			} else
			{
				if(field.Name!="value__")
					list.Add(new EnumKeyValue()
					{
						Key = field.Name,
						Value = field.Name,
					});
			}
		}
		return list.ToList();
	}

	public static string ToDisplayGroupName(this Enum enumValue)
	{
		MemberInfo[] memInfo = enumValue.GetType().GetMember(enumValue.ToString());
		if(memInfo.Length > 0)
		{
			object[] attr = memInfo[0].GetCustomAttributes(typeof(DisplayAttribute), false);
			// The member name is the fallback only when no DisplayAttribute exists; an attribute
			// without a GroupName returns that property as it is.
			if(attr.Length > 0)
				return ((DisplayAttribute)attr[0]).GroupName;
		}

		return enumValue.ToString();
	}

	public class EnumKeyValue
	{
		public string? Key { get; set; }
		public string? Value { get; set; }
	}
}
