/*
 * Adds to a class description the single type it uses as its element.
 */
using Macross.Json.Extensions;
using System.Text.Json.Serialization;

namespace Dalrazo.Apigen.Comun.Modelos
{
	public interface IClaseGenerica:IClase
	{
		ITipo Elemento {get;}
	}
}
