/*
 * Four parameter origins, numbered implicitly from zero in declaration order.
 */
namespace Dalrazo.Apigen.Comun.Modelos
{
    public enum OrigenDeParametro
    {
        Cabecera,
        Url,
        Ruta,
        Cuerpo
    }
}
