/*
 * Type that pairs a source and a destination ITipo with a string-to-string function exposed as
 * Mapea.
 */
namespace Dalrazo.Apigen.Comun.Modelos
{
    public interface ITipoEntradaMapeable : ITipo
    {
        ITipo TipoOrigen { get; }
        ITipo TipoDestino { get; }
        Func<string, string> Mapea { get; }
    }

}
