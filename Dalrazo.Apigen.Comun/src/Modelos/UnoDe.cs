/*
 * Models a value that may be one of several types. It is named object, is nullable when any of its
 * member types is, and has no JSON converter type.
 */
using System.Linq;

namespace Dalrazo.Apigen.Comun.Modelos
{
	public class UnoDe : ITipo
	{
		public string Formato { get; init; }
		public ITipo[] Tipos { get; init; }
		public UnoDe(string p_formato, params ITipo[] p_tipos)
		{
			Tipos = p_tipos;
			Formato = p_formato;
		}
		public string Nombre => "object";
		public string NombreCualificado => "object";
		public bool Nullable => Tipos.Any(p_tipo => p_tipo.Nullable);
		public string TipoConversorJson => null;

		/// <summary>
		/// Builds a new UnoDe rather than changing this one, with each member type replaced by its
		/// read-only form.
		/// </summary>
		public ITipo SoloLectura()
			=> new UnoDe(Formato, Tipos.Select(p_tipo => p_tipo.SoloLectura()).ToArray());
		public ITipo SoloEscritura()
			=> new UnoDe(Formato, Tipos.Select(p_tipo => p_tipo.SoloEscritura()).ToArray());

	}
}
