using Dalrazo.Apigen.Comun;
using Dalrazo.Apigen.Comun.Modelos;
using Microsoft.OpenApi;
using Microsoft.OpenApi.Extensions;
using Microsoft.OpenApi.Models;

namespace Dalrazo.Apigen.AspnetCore5
{
    /// <summary>
    /// Generador de código fuente de ASP.NET Core a partir del modelo de la API.
    /// </summary>
    public partial class GeneradorDeCodigo : IGeneradorDeCodigo
    {
        /// <summary>
        /// Writes each section of the configuration that is set.
        /// </summary>
        public void Genera(OpenApiDocument p_documento, Configuracion p_configuracion, Api p_api)
        {
            if (p_configuracion.Descripcion != null)
                GeneraDescripcion(p_documento, p_configuracion.Descripcion);
        }

        /// <summary>
        /// Writes the merged document as OpenAPI 3.0, in YAML when the file name says so, else in
        /// JSON.
        /// </summary>
        private static void GeneraDescripcion(OpenApiDocument p_documento, Fichero p_fichero)
        {
            var v_extension = Path.GetExtension(p_fichero.Ruta).ToLowerInvariant();
            var v_texto = v_extension is ".yaml" or ".yml"
                ? p_documento.SerializeAsYaml(OpenApiSpecVersion.OpenApi3_0)
                : p_documento.SerializeAsJson(OpenApiSpecVersion.OpenApi3_0);
            CreaCarpeta(p_fichero.Ruta);
            File.WriteAllText(p_fichero.Ruta, v_texto);
        }

        private static void CreaCarpeta(string p_ruta)
        {
            var v_carpeta = Path.GetDirectoryName(p_ruta);
            if (!string.IsNullOrEmpty(v_carpeta))
                Directory.CreateDirectory(v_carpeta);
        }
    }
}
