/*
 * Describes a type's names, format, JSON converter and nullability, and gives read-only or
 * write-only variants of it.
 */
namespace Dalrazo.Apigen.Comun.Modelos
{
	public interface ITipo
	{
		string Nombre { get; }
		string NombreCualificado { get; }
		string Formato { get; }
		ITipo SoloLectura();
		ITipo SoloEscritura();
		string TipoConversorJson { get; }
		bool Nullable { get; }
	}
}
