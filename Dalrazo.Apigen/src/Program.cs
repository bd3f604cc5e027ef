/*
 * Command-line entry that bundles the input YAML with Empaquetador, reads the result as an OpenAPI
 * document, loads the JSON configuration and maps the document into the Api model that
 * GeneradorDeCodigo turns into code. The arguments i, c and op give the input file, the
 * configuration file and an optional operationId that limits generation to that one operation. A
 * bundling failure prints the exception message and exits with code 1.
 */
using Microsoft.OpenApi.Readers;
using Dalrazo.Apigen.AspnetCore5;
using Dalrazo.Apigen.Comun;
using Dalrazo.Apigen.Comun.Modelos;
using Dalrazo.Apigen.LineaDeComandos;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace Dalrazo.Apigen
{
    class Program
    {
        static void Main(string[] p_args)
        {
            var args = Argumentos.Tratar(p_args, new
            {
                i = Argumentos.String().Valor("entrada.yaml").Descripcion("Fichero de entrada."),
                c = Argumentos.String().Opcional().Valor("apigen.config.json").Descripcion("Fichero de configuración."),
                op = Argumentos.String().Opcional().Valor("operación").Descripcion("Id de operación.")
            });
            var yaml = (string)args["i"];
            string entrada;
            try
            {
                entrada = Empaquetador.Empaqueta(yaml);
            } catch (Exception x)
            {
                Console.WriteLine(x.Message);
                Environment.Exit(1);
                return;
            }
            // The bundled text becomes a memory stream because the reader takes a stream; only
            // references inside the document are resolved, as external files were inlined by the
            // bundler.
            var arrayByteEntrada = Encoding.Default.GetBytes(entrada);
            var memstreamEntrada = new MemoryStream(arrayByteEntrada);
            var reader = new OpenApiStreamReader(new OpenApiReaderSettings { ReferenceResolution = ReferenceResolutionSetting.ResolveLocalReferences });
            var documento = reader.Read(memstreamEntrada, out var diagnostico);
            var rutaConfiguracion = (string)args["c"];
            // Without the c argument the configuration is looked for in the current directory, and
            // its full path is printed.
            if (string.IsNullOrEmpty(rutaConfiguracion))
            {
                rutaConfiguracion = "./apigen.config.json";
                Console.WriteLine("No se ha especificado fichero de configuración. Se usará \"" + Path.GetFullPath(rutaConfiguracion) + "\"");
            }
            string ficheroConfiguracion;
            try
            {
                ficheroConfiguracion = File.ReadAllText(rutaConfiguracion);
            } catch(FileNotFoundException)
            {
                Console.WriteLine("\"" + rutaConfiguracion + "\" no existe.");
                return;
            }
            // Property names in the JSON match without regard to case.
            var configuracion = JsonSerializer.Deserialize<Configuracion>(ficheroConfiguracion, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            var operacion = (string)args["op"];
            var api = Mapea(configuracion, documento, operacion);
            var generadorDeCodigo = new GeneradorDeCodigo();
            generadorDeCodigo.Genera(documento, configuracion, api);
        }
        /// <summary>
        /// Builds controllers from tags, then gathers the actions, bodies, use cases, responses,
        /// results and mappings they hold into flat arrays for the Api.
        /// </summary>
        static Api Mapea(Configuracion p_configuracion, Microsoft.OpenApi.Models.OpenApiDocument p_documento, string p_operacion)
        {
            Controlador[] controladores =
                p_documento.Paths.Where(p => p.Value.Operations.Any(p_par => string.IsNullOrEmpty(p_operacion) || string.Equals(p_par.Value.OperationId, p_operacion, StringComparison.OrdinalIgnoreCase)))
                    .SelectMany(p => p.Value.Operations.Select(q => (Dir: p.Key, Path: p.Value, Tipo: q.Key, Operacion: q.Value)))
                    .SelectMany(p =>
                          p.Operacion.Tags.Select(p_tag => (Tag: p_tag, p.Dir, p.Path, p.Tipo, p.Operacion)))
                    .GroupBy(p_accion => p_accion.Tag, (p_tag, p) => new Controlador(p_configuracion, p_tag, p)).ToArray();
            // The path filter keeps every operation of a matching path, so actions are filtered
            // again here by operationId.
            Accion[] acciones = (from p in controladores from p_accion in p.Acciones where (string.IsNullOrEmpty(p_operacion) || string.Equals(p_accion.Operacion.OperationId, p_operacion, StringComparison.OrdinalIgnoreCase)) select p_accion).ToArray();
            // Actions without a body are left out.
            Cuerpo[] cuerpos = (from p in acciones select p.Cuerpo).Where(p_cuerpo => p_cuerpo != null).ToArray();
            CasoDeUso[] casosDeUso = (from p in acciones select p.CasoDeUso).ToArray();
            var enums = (from p in casosDeUso from p_enum in p.Interfaz.Modelos select p_enum).ToArray();
            RespuestaDeAccion[] respuestas = (from p in acciones from p_respuesta in p.Respuestas select p_respuesta).ToArray();
            ResultadoDeCasoDeUso[] resultados = (from p in acciones from p_resultado in p.ResultadosDeCasosDeUso select p_resultado).ToArray();
            Mapeo<ResultadoDeCasoDeUso, RespuestaDeAccion>[] mapeos = (from p in acciones from p_mapeo in p.Mapeos select p_mapeo).ToArray();

            return new Api(p_documento.Info.Description,
                controladores, acciones, cuerpos,
                respuestas, casosDeUso, resultados, mapeos,
                enums);
        }
    }
}
