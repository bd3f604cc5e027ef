/*
 * Models the interface of one use case generated from an API action. It turns the action's OpenAPI
 * parameters into parameter lists and its successful responses into result types, with one result
 * type per response format. The constructor does all the work eagerly: it groups the Ok responses'
 * format responses by format string, builds one result type per group through CreaTipo, then
 * builds the parameter lists and the enum models. While building result types, CreaTipo fills two
 * lookup tables that link each format response to its interface-facing type and to its bare result
 * type. The Dame* methods only read those tables, so they answer only for responses registered by
 * CreaTipo.
 */
using System.CodeDom.Compiler;
using System.Collections.Frozen;
using Microsoft.OpenApi.Any;
using Microsoft.OpenApi.Interfaces;
using Microsoft.OpenApi.Models;

namespace Dalrazo.Apigen.Comun.Modelos;

public class InterfazDeCasoDeUso
{
	private readonly Configuracion        configuracion;
	private readonly Accion               accion;
	/// <summary>
	/// Maps each generated result type back to the format response it came from. The type can be
	/// the header wrapper, a polymorphic subclass or the plain mapped type. It is read both by key
	/// and by a reverse scan over its values.
	/// </summary>
	private readonly IDictionary<ITipo, FormatoDeRespuestaDeAccion> mapeoDeTipos = new Dictionary<ITipo, FormatoDeRespuestaDeAccion>();
	/// <summary>
	/// Maps each format response to the type of its bare result without header properties, or to
	/// TipoEstandar.Void when the response has no body.
	/// </summary>
	private readonly IDictionary<FormatoDeRespuestaDeAccion, ITipo>               mapeoDeFormatoDeRespuestaDeAccion                   = new Dictionary<FormatoDeRespuestaDeAccion, ITipo>();
	private readonly IDictionary<string, ITipo>   tiposDeResultadoPorFormato;
	private readonly ModeloEnum[]                   modelos;
	private readonly ListaDeParametros[]   parametros;

	public InterfazDeCasoDeUso(Configuracion p_configuracion, Accion p_accion)
	{
		this.configuracion = p_configuracion;
		this.accion        = p_accion;
		
		// ToDictionary forces evaluation here, so both lookup tables are complete before the
		// constructor returns. accion must already be assigned, because CreaTipo reads Nombre.
		tiposDeResultadoPorFormato = 
			Accion.Respuestas.Ok()
			     .SelectMany(r => r.RespuestasDeFormato)
			     .GroupBy(r => r.Formato)
			     .ToDictionary(g => g.Key, g => CreaTipo(g.Key, g.ToArray()));

		parametros = CreaListaDeParametros();

		// Enum models come from the action's own parameter types, not from the lists built above.
		// Each TipoEnum occurrence produces one model, duplicates included.
		modelos = accion.Parametros
		   .SelectMany(p => p.Parametros.Select(q => q.Tipo))
		   .OfType<TipoEnum>()
		   .Select(p=>new ModeloEnum(p_configuracion, p, Accion))
		   .ToArray();
	}

	public ModeloEnum[] Modelos => modelos;

	public Accion       Accion => accion;

	public string Nombre => "I" + accion.Nombre;

	public string Descripcion => accion.Descripcion;

	public string EspacioDeNombres => UtilidadesDeCadena.Interpola(configuracion.CasosDeUso.Interfaz.EspacioDeNombres, new { Controlador = accion.Controlador.Nombre, Accion = accion.Nombre });
	
	public string EspacioDeNombresRepositorioBlazor => UtilidadesDeCadena.Interpola(configuracion.RepositoriosBlazor.Interfaz.EspacioDeNombres, new { Controlador = accion.Controlador.Nombre, Accion = accion.Nombre });

	public IDictionary<string, ITipo> TiposDeResultadoPorFormato => tiposDeResultadoPorFormato;

	public ITipo DameMapeoDeResultado(FormatoDeRespuestaDeAccion p_respuesta)
	{
		return mapeoDeFormatoDeRespuestaDeAccion[p_respuesta];
	}
	
	/// <summary>
	/// Reverse lookup by linear scan over mapeoDeTipos; First throws InvalidOperationException when
	/// no type was registered for the response.
	/// </summary>
	public ITipo DameResultadoConcretoDeInterfaz(FormatoDeRespuestaDeAccion p_respuesta)
	{
		return this.mapeoDeTipos.First(r => r.Value == p_respuesta).Key;
	}
	
	public FormatoDeRespuestaDeAccion DameFormatoDeRespuestaDeAccionAsociada(ITipo p_tipoDeResultadoMapeado)
	{
		return this.mapeoDeTipos[p_tipoDeResultadoMapeado];
	}
	
	public RespuestaDeAccion          DameRespuestaDeAccionAsociada(ITipo p_tipoDeResultadoMapeado)
	{
		return DameFormatoDeRespuestaDeAccionAsociada(p_tipoDeResultadoMapeado).RespuestaDeAccion;
	}

	/// <summary>
	/// Expects the concrete type for that format to be a class holding the header as a property, as
	/// built when a response has headers. Single throws when no property, or more than one, matches
	/// the header name.
	/// </summary>
	public ITipo? DameMapeoDeCabecera(string p_formato, RespuestaDeAccion p_respuesta, Propiedad p_cabecera)
	{
		var respuesta=p_respuesta.RespuestasDeFormato.First(r => r.Formato == p_formato);
		var respuestaMapeo=(this.DameResultadoConcretoDeInterfaz(respuesta) as IClase);
		var cabecera=respuestaMapeo.Propiedades.Single(s => s.Nombre == p_cabecera.Nombre);
		return cabecera.Tipo;
	}

	public  ListaDeParametros[] Parametros => parametros;

	/// <summary>
	/// Returns one list per request-body type, or exactly one list when the action has no body.
	/// </summary>
	private ListaDeParametros[] CreaListaDeParametros()
	{
		if (accion.Cuerpo != null)
		{
			// Each list holds the path-level parameters, then the operation-level ones, then the
			// body. Skip(index).Take(1) picks the Content entry at the same index as the body
			// type, and DefaultIfEmpty turns that entry into a single required peticion parameter.
			// When Content has fewer entries than body types, the extra lists get no body
			// parameter.
			return accion.Cuerpo.TiposDelCuerpo.Select(
				 (p_tipo, p_indice) => new ListaDeParametros(
					 accion.Ruta.Parameters.Concat(accion.Operacion.Parameters)
					   .Select(p_parametro => new Parametro(
							p_parametro.Name,
							Tipo.CreaTipo(
									configuracion,
									p_parametro.Schema,
									null,
									p_parametro.Name + "Parametro",
									Nombre ?? "",
									null,
									false
								),
							p_parametro.Description!,
							 p_parametro.Required,
							 p_parametro.In!.Value switch
							   {
									ParameterLocation.Path  => OrigenDeParametro.Ruta,
									ParameterLocation.Query => OrigenDeParametro.Url,
									ParameterLocation.Header => OrigenDeParametro.Cabecera,
									_                       => throw new NotSupportedException()
							   },
							 false,
							 UtilidadesDeEjemplo.ComoTexto(p_parametro.Example)
						 ))
					   .Concat(this.accion.Operacion.RequestBody.Content.Skip(p_indice).Take(1).SelectMany(
							p=>Enumerable.Empty<Parametro>().DefaultIfEmpty(
								 new Parametro("peticion", Tipo.CreaTipo(configuracion, p.Value.Schema, null, "Peticion", Nombre ?? "", p.Key, true).SoloEscritura(), "Cuerpo de la petición", true, OrigenDeParametro.Cuerpo,false, null)
							 )
						 ))
				 )
			).ToArray();
		}
		else
		{
			// As in the body branch, only path, query and header locations are mapped. Any other
			// location throws NotSupportedException, and a parameter without In throws when Value
			// is read.
			var parametrosRuta = accion.Ruta.Parameters.Concat(accion.Operacion.Parameters)
			   .Select(p_parametro => new Parametro(
					p_parametro.Name,
					Tipo.CreaTipo(
							configuracion,
							p_parametro.Schema,
							null,
							p_parametro.Name + "Parametro",
							Nombre ?? "",
							null,
							false
						),
					p_parametro.Description!,
					 p_parametro.Required,
					 p_parametro.In!.Value switch
					   {
							ParameterLocation.Path  => OrigenDeParametro.Ruta,
							ParameterLocation.Query => OrigenDeParametro.Url,
							ParameterLocation.Header => OrigenDeParametro.Cabecera,
							_                       => throw new NotSupportedException()
					   },
					 false,
					UtilidadesDeEjemplo.ComoTexto(p_parametro.Example)
				 )
			   )
			   .ToArray();

			// Wraps the single list in a one-element array, even when the action declares no
			// parameters.
			return Enumerable.Empty<ListaDeParametros>().DefaultIfEmpty(
				new ListaDeParametros(parametrosRuta)
			).ToArray();
		}
	}
	
	/// <summary>
	/// With no headers, the mapped type itself goes into both tables. With headers, the body
	/// becomes resultado and each header becomes one property of a synthetic object schema. The
	/// wrapper is registered in mapeoDeTipos, and the Resultado property type, or Void, goes into
	/// the reverse table. Both tables use Add, so calling this twice for the same response throws
	/// ArgumentException.
	/// </summary>
	public ITipo CreaTipo(FormatoDeRespuestaDeAccion p_respuesta)
	{
		string? raiz = null;
		var nombre     = p_respuesta.Nombre;

		var claseContenedora = Nombre;

		if (p_respuesta.RespuestaDeAccion.Cabeceras.Length == 0)
		{
			var res = p_respuesta.MapeaTipo(claseContenedora, raiz, nombre).SoloLectura();
			this.mapeoDeTipos.Add(res, p_respuesta);
			this.mapeoDeFormatoDeRespuestaDeAccion.Add(p_respuesta, res);
			return res;
		}
		else
		{
			
			// A header named resultado collides with the body property, so Add throws.
			Dictionary<string, OpenApiSchema> properties=new Dictionary<string, OpenApiSchema>();
			if (!UtilidadesDeTipo.EsVoid(p_respuesta.Tipo))
			{
				properties.Add("resultado", p_respuesta.Esquema);
			}
			foreach (var cabecera in p_respuesta.RespuestaDeAccion.Cabeceras)
			{
				properties.Add(cabecera.Nombre,cabecera.Esquema);
			}
			var esquemaObjeto = new OpenApiSchema()
			{
				Type = "object",
				Properties = properties,
				Required = new HashSet<string>()
				{
					"resultado"
				},
				Extensions = new Dictionary<string, IOpenApiExtension>()
				{
					{ "x-apigen-nombre", new OpenApiString("Resultados"+UtilidadesDeCadena.MapeaFormato(p_respuesta.Formato)) }
				},
			};

			var tipoSinMapear = Tipo.CreaTipo(
					configuracion,
					esquemaObjeto,
					raiz,
					nombre,
					ClaseEstandar.Objeto(configuracion,p_respuesta.Esquema?.Nullable ?? false, p_respuesta.Formato, null),
					claseContenedora,
					p_respuesta.Formato,
					false,
					true
				)
				.SoloLectura();
			this.mapeoDeTipos.Add(tipoSinMapear, p_respuesta);
			if (UtilidadesDeTipo.EsVoid(p_respuesta.Tipo))
			{
				this.mapeoDeFormatoDeRespuestaDeAccion.Add(p_respuesta, TipoEstandar.Void);
			}
			else {
				var tipo = (tipoSinMapear as IClase).Propiedades.First(p => p.Nombre == "Resultado").Tipo;
				this.mapeoDeFormatoDeRespuestaDeAccion.Add(p_respuesta, tipo);
			}
			return tipoSinMapear;
		}
	}

	/// <summary>
	/// A single response is delegated unchanged. With several, each response becomes an object
	/// schema of result plus headers, and all of them are joined under a oneOf schema. The
	/// interface therefore exposes one polymorphic class whose subclasses are the individual
	/// responses. The constructor never passes an empty array, since GroupBy produces no empty
	/// groups.
	/// </summary>
	public ITipo CreaTipo(string p_formato, FormatoDeRespuestaDeAccion[] p_respuestas)
	{
		if (p_respuestas.Length == 1)
		{
			return CreaTipo(p_respuestas[0]);
		}

		string? raiz = null;
		var nombre     = accion.Nombre + "Respuesta" + UtilidadesDeCadena.MapeaFormato(p_formato);
		
		var claseContenedora = Nombre;

		List<OpenApiSchema> mapeados = new List<OpenApiSchema>();
		foreach (var respuesta in p_respuestas)
		{
			Dictionary<string, OpenApiSchema> properties = new Dictionary<string, OpenApiSchema>();
			if (!UtilidadesDeTipo.EsVoid(respuesta.Tipo))
			{
				properties.Add("resultado", respuesta.Esquema);
			}

			foreach (var cabecera in respuesta.RespuestaDeAccion.Cabeceras)
			{
				properties.Add(cabecera.Nombre, cabecera.Esquema);
			}
			
			OpenApiSchema esquemaConcreto = new OpenApiSchema()
			{
				Type = "object",
				Properties = properties,
				Required = new HashSet<string>()
				{
					"resultado"
				},
				Extensions = new Dictionary<string, IOpenApiExtension>()
				{
					{ "x-apigen-nombre", new OpenApiString("Resultado"+UtilidadesDeCadena.MapeaFormato(p_formato)+respuesta.RespuestaDeAccion.SufijoPredeterminado) }
				},
			};
			mapeados.Add(esquemaConcreto);
		}

		var esquemaObjeto = new OpenApiSchema()
		{
			Extensions = new Dictionary<string, IOpenApiExtension>()
			{
				{ "x-apigen-nombre", new OpenApiString("Resultado"+UtilidadesDeCadena.MapeaFormato(p_formato)) }
			},
			OneOf = mapeados
		};
		var claseObjeto= Tipo.CreaTipo(
			configuracion,
			esquemaObjeto,
			raiz,
			nombre,
			ClaseEstandar.Objeto(configuracion,false, p_formato, null),
			claseContenedora,
			p_formato,
			false,
			true
		).SoloLectura();
		int i = 0;
		// Pairs subclasses with responses by position, relying on Subclases keeping the OneOf
		// order. With responses r0 and r1, the first subclass maps to r0 and the second to r1. The
		// polymorphic class itself is added to neither table.
		foreach (IClase clase in ((claseObjeto as ClasePolimorfa).Subclases))
		{
			var respuesta = p_respuestas[i];
			this.mapeoDeTipos.Add(clase, respuesta);
			if (UtilidadesDeTipo.EsVoid(respuesta.Tipo))
			{
				this.mapeoDeFormatoDeRespuestaDeAccion.Add(respuesta, TipoEstandar.Void);
			}
			else
			{
				var tipo = clase.Propiedades.First(p => p.Nombre == "Resultado").Tipo;
				this.mapeoDeFormatoDeRespuestaDeAccion.Add(respuesta, tipo);
			}
			i++;
		}
		return claseObjeto;
	}

}
