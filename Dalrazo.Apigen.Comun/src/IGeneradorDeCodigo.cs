/*
 * Single-method contract that takes a parsed OpenAPI document, a Configuracion and an Api, and
 * returns nothing.
 */
using Microsoft.OpenApi.Models;
using Dalrazo.Apigen.Comun.Modelos;

namespace Dalrazo.Apigen.Comun
{
    public interface IGeneradorDeCodigo
    {
        void Genera(OpenApiDocument p_documento, Configuracion p_configuracion, Api p_api);
    }
}
