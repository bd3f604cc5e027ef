/*
 * Extends ITipo with a read-only Elemento, itself an ITipo, so type models can nest.
 */
namespace Dalrazo.Apigen.Comun.Modelos
{
    public interface ITipoGenerico : ITipo
    {
        ITipo Elemento { get; }
    }
}
