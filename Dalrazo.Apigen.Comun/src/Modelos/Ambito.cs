/*
 * Flags enum with two independent bits, SoloLectura and SoloEscritura; zero means neither is set.
 */
namespace Dalrazo.Apigen.Comun.Modelos
{
    [Flags]
    public enum Ambito
    {
        Ninguno = 0x0,
        SoloLectura = 0x1,
        SoloEscritura = 0x2
    }
}
