/*
 * Lists the supported target frameworks; JSON carries each one as its EnumMember string, such as
 * "net6.0", not as a number.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Dalrazo.Apigen.Comun
{
	[JsonConverter(typeof(JsonStringEnumMemberConverter))]
	public enum Framework
	{
		[EnumMember(Value="net5.0")]
		Net5,
		[EnumMember(Value="net6.0")]
		Net6,
		[EnumMember(Value="net7.0")]
		Net7,
		[EnumMember(Value="net8.0")]
		Net8
	}
}
