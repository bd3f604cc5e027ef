/*
 * Wraps a destination ITipo together with its source type, a string-to-string Mapea function, a
 * format and an optional JSON converter type name. Nombre, NombreCualificado and Nullable are all
 * read from the destination type, so callers that only see ITipo get the destination's identity.
 * SoloLectura and SoloEscritura rebuild the wrapper around the read-only or write-only variants of
 * both types, while keeping the same function, format and converter.
 */
using Microsoft.OpenApi.Models;

namespace Dalrazo.Apigen.Comun.Modelos
{
    public class TipoEntradaMapeable(ITipo p_tipoOrigen, ITipo p_tipoDestino, Func<string, string> p_mapea, string formato, string tipoConversorJson = null) : ITipoEntradaMapeable
    {
        protected readonly ITipo tipoOrigen = p_tipoOrigen;
        protected readonly ITipo tipoDestino = p_tipoDestino;
        private readonly string tipoConversorJson = tipoConversorJson;
        protected readonly Func<string, string> mapea = p_mapea;
        protected readonly string formato = formato;

        public string Nombre
        {
            get { return tipoDestino.Nombre; }
        }

        public string NombreCualificado
        {
            get { return tipoDestino.NombreCualificado; }
        }

        public ITipo TipoOrigen { get { return tipoOrigen; } }

        public ITipo TipoDestino { get { return tipoDestino; } }

        public Func<string, string> Mapea { get { return mapea; } }

        public string Formato { get => formato; }
        public bool Nullable => tipoDestino.Nullable;

        public string TipoConversorJson => tipoConversorJson;

        /// <summary>
        /// Virtual so that TipoMapeable can return its own subclass and carry MapeaInverso into the
        /// new variant.
        /// </summary>
        public virtual ITipo SoloLectura()
        {
            return new TipoEntradaMapeable(TipoOrigen.SoloLectura(), tipoDestino.SoloLectura(), mapea, formato, tipoConversorJson);
        }

        public virtual ITipo SoloEscritura()
        {
            return new TipoEntradaMapeable(TipoOrigen.SoloEscritura(), tipoDestino.SoloEscritura(), mapea, formato, tipoConversorJson);
        }
    }

}
