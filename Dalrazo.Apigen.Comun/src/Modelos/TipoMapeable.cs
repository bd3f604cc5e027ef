/*
 * Adds MapeaInverso to TipoEntradaMapeable, so one object serves as both ITipoEntradaMapeable and
 * ITipoSalidaMapeable. Its overrides build a new TipoMapeable instead of the base type, so the
 * inverse function survives when read-only or write-only variants are derived.
 */
namespace Dalrazo.Apigen.Comun.Modelos
{
    public class TipoMapeable(ITipo p_tipoOrigen, ITipo p_tipoDestino, Func<string, string> p_mapea, Func<string, string> p_mapeaInverso, string formato, string tipoConversorJson = null) : TipoEntradaMapeable(p_tipoOrigen, p_tipoDestino, p_mapea, formato, tipoConversorJson), ITipoSalidaMapeable
    {
        private readonly Func<string, string> mapeaInverso = p_mapeaInverso;

        public Func<string, string> MapeaInverso { get { return mapeaInverso; } }

        public override ITipo SoloLectura()
        {
            return new TipoMapeable(TipoOrigen.SoloLectura(), tipoDestino.SoloLectura(), mapea, mapeaInverso, formato, TipoConversorJson);
        }

        public override ITipo SoloEscritura()
        {
            return new TipoMapeable(TipoOrigen.SoloEscritura(), tipoDestino.SoloEscritura(), mapea, mapeaInverso, formato, TipoConversorJson);
        }
    }
}
