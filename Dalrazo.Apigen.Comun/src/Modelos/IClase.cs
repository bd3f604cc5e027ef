/*
 * Extends a type description with a settable base type, a description and its properties.
 */
using Macross.Json.Extensions;
using System.Text.Json.Serialization;

namespace Dalrazo.Apigen.Comun.Modelos
{
	public interface IClase:
		ITipo
	{
		ITipo DerivaDe{get;set;}
		string Descripcion{get;}
		Propiedad[] Propiedades{get;}
	}
}
