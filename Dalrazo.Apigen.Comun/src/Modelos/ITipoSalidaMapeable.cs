/*
 * Type that pairs a source and a destination ITipo with a string-to-string function exposed as
 * MapeaInverso.
 */
namespace Dalrazo.Apigen.Comun.Modelos
{
    public interface ITipoSalidaMapeable : ITipo
    {
        ITipo TipoOrigen { get; }
        ITipo TipoDestino { get; }
        Func<string, string> MapeaInverso { get; }
    }
}
