/*
 * Translates OpenAPI schemas into the generator's ITipo model, and flattens that model back into
 * the types it contains. CreaTipo switches on the schema's Type and then its Format, recursing
 * into array items, dictionary values, object properties and merged allOf schemas. Object and
 * oneOf schemas go through CreaTipoConPropiedades, which picks a class name from the x-apigen
 * extensions and then calls CreaPropiedades, which calls CreaTipo again for each property. The
 * name chosen for a class becomes the prefix (p_raiz) for types nested inside it, and the dotted
 * container path grows by one segment per level unless omission is requested. ExtraeTipos walks a
 * finished ITipo lazily and yields it with every type reachable through elements, properties and
 * subclasses.
 */
using Microsoft.OpenApi.Any;
using Microsoft.OpenApi.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrazo.Apigen.Comun.Modelos
{
    /// <summary>
    /// Has only static members, so each CreaTipo call builds a fresh tree from the schema it is
    /// given.
    /// </summary>
    public class Tipo
    {
        #region Métodos auxiliares

        /// <summary>
        /// Builds one Propiedad per entry of p_properties, in dictionary order, and resolves each
        /// property's type with the first CreaTipo overload. The class name is the prefix for
        /// nested types, and the property key, passed through UtilidadesDeCadena.NombreDeClase, is
        /// their default name. Whether a property is required comes from the parent
        /// p_esquema.Required, not from the property's own schema.
        /// </summary>
        private static Propiedad[] CreaPropiedades(Configuracion p_configuracion, OpenApiSchema p_esquema, IDictionary<string, OpenApiSchema> p_properties, string p_nombreClase, string p_nombreClaseContenedora, string p_formato, bool p_esTipoRespuesta, bool p_omitirComoClaseContenedora)
        {
            // Select is lazy, and the ToArray at the end forces every property, so the validation
            // exception below is thrown during this call.
            var v_propiedades = p_properties.Select(p =>
            {
                // Container path for nested types: with omission the outer container is kept
                // unchanged, otherwise this class is appended. For example, container "Pedido" and
                // class "Linea" give "Pedido.Linea", and a null container gives just "Linea". An
                // empty default name is used when NombreDeClase returns null. Nested properties
                // are always built with omission off, since false is passed.
                var v_tipo = Tipo.CreaTipo(p_configuracion, p.Value, p_nombreClase, UtilidadesDeCadena.NombreDeClase(p.Key) ?? "", p_omitirComoClaseContenedora ? p_nombreClaseContenedora : (p_nombreClaseContenedora == null ? "" : p_nombreClaseContenedora + ".") + p_nombreClase, p_formato, false, p_esTipoRespuesta);
                var v_esRequerido = p_esquema.Required.Contains(p.Key);

                // With ValidarNullables on, an optional property whose schema is not nullable is
                // rejected if its type is an IClase or a ClaseEstandar and it has no default.
                // Properties that are required, nullable or of other ITipo kinds pass, and a
                // default that is an OpenApiNull counts as no default.
                if (!v_esRequerido && p_configuracion.ValidarNullables && !p.Value.Nullable)
                {
                    if ((v_tipo is IClase) || (v_tipo is ClaseEstandar))
                    {
                        // Las propiedades de tipo clase tienen que ser nullables si no son requeridas
                        if (p.Value.Default == null || p.Value.Default is OpenApiNull)
                        {
                            // Si no tiene valor por defecto
                            throw new InvalidOperationException($"La propiedad no requerida '{p.Key}' de la clase '{p_nombreClase}' no es nullable. Especifica que es nullable o añadela a las propiedades requeridas.");
                        }
                    }
                }

                // Propiedad receives the raw key, not the converted class name, together with the
                // property schema and the configuration.
                return new Propiedad(p.Key, v_tipo, v_esRequerido, p.Value, p_configuracion);
            });

            return v_propiedades.ToArray();
        }

        /// <summary>
        /// Picks the class name for an object or oneOf schema, builds its properties under that
        /// name and hands both to the caller's constructor, so Clase and ClasePolimorfa share the
        /// same naming rules. Precedence is: for response types x-apigen-genera-clase-respuesta,
        /// then x-apigen-genera-clase, then for response types x-apigen-nombre-respuesta, then
        /// x-apigen-nombre, and finally p_raiz + p_nombrePredeterminado. The genera-clase values
        /// are prefixed with p_raiz, and the nombre values are used as given.
        /// </summary>
        private static ITipo CreaTipoConPropiedades(Configuracion p_configuracion, OpenApiSchema p_esquema, string p_raiz, string p_nombreClaseContenedora, string p_nombrePredeterminado, string p_formato, bool p_esTipoRespuesta, bool p_omitirComoClaseContenedora, Func<string, Propiedad[], ITipo> constructor)
        {
            string? v_nombre = null;
            string? v_generaClaseRespuesta;

            // The assignment sits inside the condition, so the extension is read only when
            // p_esTipoRespuesta is true. For example, raiz "Usuario" with value "Respuesta" gives
            // "UsuarioRespuesta".
            if (p_esTipoRespuesta
                && (v_generaClaseRespuesta = p_esquema.Extensions.DameValor<string>("x-apigen-genera-clase-respuesta"))
                != null)
            {
                v_nombre = p_raiz + v_generaClaseRespuesta;
            }
            else
            {
                string? v_generaClase;
                // A plain x-apigen-genera-clase wins over x-apigen-nombre-respuesta even for
                // responses, because it is checked first.
                if ((v_generaClase = p_esquema.Extensions.DameValor<string>("x-apigen-genera-clase")) != null)
                {
                    v_nombre = p_raiz + v_generaClase;
                }
                else
                {
                    string? v_nombreClaseRespuesta;
                    string? v_nombreClase;
                    if (p_esTipoRespuesta
                        && (v_nombreClaseRespuesta = p_esquema.Extensions.DameValor<string>("x-apigen-nombre-respuesta"))
                        != null)
                    {
                        v_nombre = v_nombreClaseRespuesta;
                    }
                    else if ((v_nombreClase = p_esquema.Extensions.DameValor<string>("x-apigen-nombre")) != null)
                    {
                        v_nombre = v_nombreClase;
                    }
                    else
                    {
                        // Fallback name: for example, raiz "Cliente" with default name "Direccion"
                        // gives "ClienteDireccion".
                        v_nombre = p_raiz + p_nombrePredeterminado;
                    }
                }
            }


            // Properties are built only after the name is settled, because that name is the prefix
            // and the container segment for every nested type.
            var v_propiedades = Tipo.CreaPropiedades(p_configuracion, p_esquema, p_esquema.Properties, v_nombre, p_nombreClaseContenedora, p_formato, p_esTipoRespuesta, p_omitirComoClaseContenedora);
            return constructor(v_nombre, v_propiedades);
        }

        /// <summary>
        /// Merges allOf member schemas into one schema. Zero schemas return null, and a single
        /// schema is returned as is without the type checks below. Otherwise at least one schema
        /// must carry a Type, and every schema that has a Type must match it.
        /// </summary>
        public static OpenApiSchema CombinaEsquemasAllOf(OpenApiSchema[] p_esquemas)
        {
            if (p_esquemas.Length == 0)
            {
                return null!;
            }

            if (p_esquemas.Length == 1)
            {
                return p_esquemas[0];
            }

            // Takes the first non-null Type in array order. For example, [null, "object",
            // "object"] gives "object", while [null, "object", "string"] fails the next check.
            var v_tipo = p_esquemas.Select(e => e.Type).Where(e => e != null).FirstOrDefault();
            if (v_tipo == null)
            {
                throw new NotSupportedException("Se debe especificar un tipo en alguno de los esquemas de 'allOf'");
            }

            if (p_esquemas.Any(e => e.Type != v_tipo && e.Type != null))
            {
                throw new NotSupportedException("Todos los esquemas de 'allOf' deben tener el mismo tipo o no tener tipo");
            }

            // Properties and extensions keep the first definition of each key in array order,
            // Required is the union, and each boolean flag is true if any schema sets it.
            // Description is the first non-blank one, and AdditionalProperties and Items are
            // merged recursively from the schemas that define them. For example, A{x} then B{x, y}
            // yields x from A and y from B. Fields not listed here, such as Format, Enum, OneOf or
            // AllOf, are not carried into the result.
            return new OpenApiSchema
            {
                Type = v_tipo,
                Properties = p_esquemas.SelectMany(e => e.Properties).GroupBy(p => p.Key).ToDictionary(p => p.Key, p => p.First().Value),
                Required = new HashSet<string>(p_esquemas.SelectMany(e => e.Required).Distinct()),
                Nullable = p_esquemas.Any(e => e.Nullable),
                Description = p_esquemas.Select(e => e.Description).Where(e => !string.IsNullOrWhiteSpace(e)).FirstOrDefault(),
                ReadOnly = p_esquemas.Any(e => e.ReadOnly),
                WriteOnly = p_esquemas.Any(e => e.WriteOnly),
                Extensions = p_esquemas.SelectMany(e => e.Extensions).GroupBy(e => e.Key).ToDictionary(e => e.Key, e => e.First().Value),
                AdditionalPropertiesAllowed = p_esquemas.Any(e => e.AdditionalPropertiesAllowed),
                AdditionalProperties = p_esquemas.Any(e => e.AdditionalProperties != null) ? CombinaEsquemasAllOf(p_esquemas.Select(e => e.AdditionalProperties).Where(e => e != null).ToArray()) : null,
                Items = p_esquemas.Any(e => e.Items != null) ? CombinaEsquemasAllOf(p_esquemas.Select(e => e.Items).Where(e => e != null).ToArray()) : null,
            };
        }


        #endregion

        /// <summary>
        /// Overload that supplies a default base type, ClaseEstandar.Objeto built with the schema's
        /// nullability (false when the schema is null), then calls the full overload. Recursive
        /// calls for items, dictionary values, properties and allOf go through here, so they get
        /// this default base instead of the caller's p_derivaDe.
        /// </summary>
        public static ITipo CreaTipo(Configuracion p_configuracion, OpenApiSchema p_esquema, string p_raiz, string p_nombrePredeterminado, string p_nombreClaseContenedora = null, string p_formato = null, bool p_omitirComoClaseContenedora = false, bool p_esTipoRespuesta = false)
        {
            return CreaTipo(p_configuracion, p_esquema, p_raiz, p_nombrePredeterminado, ClaseEstandar.Objeto(p_configuracion, p_esquema?.Nullable ?? false, p_formato, null), p_nombreClaseContenedora, p_formato, p_omitirComoClaseContenedora, p_esTipoRespuesta);
        }

        /// <summary>
        /// Maps one schema to an ITipo by its Type and then its Format. p_raiz is the prefix for
        /// generated class and enum names, p_nombrePredeterminado is appended to it when no
        /// extension names the type, p_derivaDe is the base passed to Clase and ClasePolimorfa, and
        /// p_formato is forwarded to every type built. A Type value not handled below throws
        /// NotSupportedException.
        /// </summary>
        public static ITipo CreaTipo(Configuracion p_configuracion, OpenApiSchema p_esquema, string p_raiz, string p_nombrePredeterminado, ITipo p_derivaDe, string p_nombreClaseContenedora, string p_formato, bool p_omitirComoClaseContenedora = false, bool p_esTipoRespuesta = false)
        {
            // A missing schema, such as an absent Items, maps to Void instead of failing.
            if (p_esquema == null)
            {
                return TipoEstandar.Void;
            }
            
            ITipo v_tipo;
            switch (p_esquema.Type)
            {
                case "array":
                    // The element type uses the same prefix and default name as the array, with
                    // omission reset to false.
                    var v_items = Tipo.CreaTipo(p_configuracion, p_esquema.Items, p_raiz, p_nombrePredeterminado, p_nombreClaseContenedora, p_formato, false, p_esTipoRespuesta);
                    v_tipo = new Array(p_configuracion, v_items, p_esquema.Nullable, p_formato);
                    break;
                case "object":
                    // For objects, Format picks a fixed .NET type before any class is generated.
                    // "type", "binary", "patch" and "dynamic" are handled here, and any other
                    // format falls through to the extension and property checks.
                    switch (p_esquema.Format)
                    {
                        case "type":
                            // The mapping lambdas produce C# source text, with the value
                            // expression put in place of x. For example, "v" becomes "v as Type"
                            // one way and stays "v" the other way, since a ToString() cannot be
                            // used.
                            v_tipo = new TipoMapeable(
                                p_tipoOrigen: new ClaseEstandar(p_configuracion, "object", p_esquema.Nullable, p_formato),
                                p_tipoDestino: new ClaseEstandar(p_configuracion, "System.Type", p_esquema.Nullable, p_formato),
                                p_mapea: x => $"{x} as Type",
                                p_mapeaInverso: x => $"{x}", // no puede hacer un .ToString()
                                p_formato);
                            break;
                        case "binary":
                            v_tipo = new ClaseEstandar(p_configuracion, "byte[]", p_esquema.Nullable, p_formato);
                            break;
                        case "patch":
                            v_tipo = new ClaseEstandar(p_configuracion, "Dalrazo.Jsons.Modelos.JsonPatchOperacion", p_esquema.Nullable, p_formato);
                            break;
                        case "dynamic":
                            // Only a forward mapping is given, and it copies the expression
                            // unchanged; the destination is dynamic and the origin object.
                            v_tipo = new TipoEntradaMapeable(
                                p_tipoDestino: new ClaseEstandar(p_configuracion, "dynamic", p_esquema.Nullable, p_formato),
                                p_tipoOrigen: new ClaseEstandar(p_configuracion, "object", p_esquema.Nullable, p_formato),
                                p_mapea: x => $"{x}",
                                formato: p_formato);
                            break;
                        default:
                            {
                                // x-apigen-usa-clase names an existing class. The break inside the
                                // braces leaves the inner switch, so no dictionary or class is
                                // generated and the schema's properties are not read.
                                var v_usaClase = p_esquema.Extensions.DameValor<string>("x-apigen-usa-clase");
                                if (v_usaClase != null)
                                {
                                    // Usa una clase existente
                                    v_tipo = new ClaseEstandar(p_configuracion, v_usaClase, p_esquema.Nullable, p_formato);
                                    break;
                                }
                            }

                            // A schema with AdditionalProperties becomes a Diccionario of the
                            // value type, and its named properties are not read.
                            if (p_esquema.AdditionalProperties != null)
                            {
                                var v_diccionario = Tipo.CreaTipo(p_configuracion, p_esquema.AdditionalProperties, p_raiz, p_nombrePredeterminado, p_nombreClaseContenedora, p_formato, false, p_esTipoRespuesta);
                                v_tipo = new Diccionario(p_configuracion, v_diccionario, p_esquema.Nullable, p_formato);
                                break;
                            }

                            // Otherwise a new Clase is generated. The lambda captures p_derivaDe
                            // and p_esquema, so CreaTipoConPropiedades only has to supply the name
                            // and properties. The omission flag is forwarded here, unlike in the
                            // oneOf branch.
                            v_tipo = Tipo.CreaTipoConPropiedades(p_configuracion, p_esquema, p_raiz, p_nombreClaseContenedora, p_nombrePredeterminado, p_formato, p_esTipoRespuesta, p_omitirComoClaseContenedora,
                                (v_nombre, v_propiedades) => new Clase(v_nombre, p_nombreClaseContenedora, v_propiedades, p_esquema.Nullable, p_derivaDe, p_formato, p_esquema, p_configuracion));
                            break;
                    }
                    break;
                case "boolean":
                    v_tipo = new TipoEstandar("bool", p_esquema.Nullable, p_formato);
                    break;
                case "string":
                    // A non-empty Enum makes the string an enum whatever its Format or pagination
                    // extension, because every enum branch breaks before those checks.
                    if (p_esquema.Enum.Any())
                    {
                        // Every value must be an OpenApiString, so a list that mixes a string and
                        // an integer is rejected.
                        if (!p_esquema.Enum.All(p => p is OpenApiString))
                        {
                            throw new NotSupportedException("Los valores de un enum deben de ser del mismo tipo que su esquema.");
                        }

                        // Tiene los valores posibles: es un enum
                        var v_valores = p_esquema.Enum.Cast<OpenApiString>().Select(p => p.Value).ToArray();
                        // There are no labels by default. With x-apigen-enum they are read from
                        // that array through ComoTexto; if the extension is not an OpenApiArray,
                        // the as cast yields null and the Select throws.
                        var v_etiquetas = new string[0];
                        if (p_esquema.Extensions.ContainsKey("x-apigen-enum"))
                        {
                            v_etiquetas = (p_esquema.Extensions["x-apigen-enum"] as OpenApiArray)!.Select(p => p.ComoTexto()).ToArray();
                        }

                        // Enum names follow the class rules without the response variants:
                        // x-apigen-genera-clase prefixed with p_raiz, then x-apigen-nombre as
                        // given, then p_raiz + p_nombrePredeterminado.
                        var v_claseEnum = p_esquema.Extensions.DameValor<string>("x-apigen-genera-clase");
                        if (v_claseEnum != null)
                        {
                            // Tiene que generar un enum
                            v_tipo = new TipoEnum(p_raiz + v_claseEnum, p_nombreClaseContenedora,
                                                  v_valores, v_etiquetas, p_esquema, p_formato, p_esquema.Nullable);
                            break;
                        }
                        else
                        {
                            var v_nombreClase = p_esquema.Extensions.DameValor<string>("x-apigen-nombre");
                            if (v_nombreClase != null)
                            {
                                v_tipo = new TipoEnum(v_nombreClase, p_nombreClaseContenedora, v_valores, v_etiquetas, p_esquema, p_formato, p_esquema.Nullable);
                                break;
                            }
                            else
                            {
                                v_tipo = new TipoEnum(p_raiz + p_nombrePredeterminado, p_nombreClaseContenedora, v_valores, v_etiquetas, p_esquema, p_formato, p_esquema.Nullable);
                                break;
                            }
                        }
                    }

                    {
                        // A string with x-apigen-cabecera-paginacion returns at once with a
                        // string-to-int TipoMapeable, skipping the Format switch. Only the inverse
                        // mapping is supplied. It emits C# that rebuilds the current request URL
                        // from scheme, host and path, drops the query parameter named by the
                        // extension (compared ignoring case), appends it with the value and
                        // URL-encodes every pair. For example, "/items?Page=1&q=a" with extension
                        // "page" and value 3 gives "/items?q=a&page=3". The nullable form yields
                        // null when the value is empty.
                        var v_pagina = p_esquema.Extensions.DameValor<string>("x-apigen-cabecera-paginacion");
                        if (v_pagina != null)
                        {
                            // Cabecera de paginación
                            return new TipoMapeable(new ClaseEstandar(p_configuracion, "string", p_esquema.Nullable, p_formato),
                                                    new TipoEstandar("int", p_esquema.Nullable, p_formato),
                                                    null, p_esquema.Nullable ? x => $"!{x}.HasValue ? null : $\"{{HttpContext.Request.Scheme}}://{{HttpContext.Request.Host}}{{HttpContext.Request.Path}}?{{string.Join(\"&\", HttpContext.Request.Query.Where(q=>!q.Key.Equals(\"{v_pagina}\", StringComparison.OrdinalIgnoreCase)).Append(new (\"{v_pagina}\", {x}.Value.ToString())).Select(q => $\"{{System.Web.HttpUtility.UrlEncode(q.Key)}}={{System.Web.HttpUtility.UrlEncode(q.Value)}}\"))}}\"" : x => $"$\"{{HttpContext.Request.Scheme}}://{{HttpContext.Request.Host}}{{HttpContext.Request.Path}}?{{string.Join(\"&\", HttpContext.Request.Query.Where(q=>!q.Key.Equals(\"{v_pagina}\", StringComparison.OrdinalIgnoreCase)).Append(new (\"{v_pagina}\", {x}.ToString())).Select(q => $\"{{System.Web.HttpUtility.UrlEncode(q.Key)}}={{System.Web.HttpUtility.UrlEncode(q.Value)}}\"))}}\"", p_formato);
                        }
                    }

                    // These formats map plain strings to wrapper types. Each TipoMapeable pairs
                    // the wire type string with the wrapper, a forward snippet that constructs the
                    // wrapper and an inverse snippet that turns it back into text.
                    switch (p_esquema.Format)
                    {
                        case "email":
                            // When nullable, both snippets guard against null. For example, the
                            // forward snippet for "v" becomes "v == null ? null : new
                            // Dalrazo.Modelos.Email(v)".
                            v_tipo = new TipoMapeable(new ClaseEstandar(p_configuracion, "string", p_esquema.Nullable, p_formato),
                                                      new ClaseEstandar(p_configuracion, "Dalrazo.Modelos.Email", p_esquema.Nullable, p_formato),
                                                      p_esquema.Nullable ? x => x + " == null ? null : new Dalrazo.Modelos.Email(" + x + ")" : x => $"new Dalrazo.Modelos.Email({x})",
                                                      p_esquema.Nullable ? x => x + " == null ? null : " + x + ".ToString()" : x => x + ".ToString()",
                                                      p_formato);
                            break;
                        case "idUsuario":
                            // IdUsuario converts back through its Hash member rather than
                            // ToString.
                            v_tipo = new TipoMapeable(new ClaseEstandar(p_configuracion, "string", p_esquema.Nullable, p_formato),
                                                      new ClaseEstandar(p_configuracion, "Dalrazo.Modelos.IdUsuario", p_esquema.Nullable, p_formato),
                                                      p_esquema.Nullable ? x => x + " == null ? null : new Dalrazo.Modelos.IdUsuario(" + x + ")" : x => $"new Dalrazo.Modelos.IdUsuario({x})",
                                                      p_esquema.Nullable ? x => x + " == null ? null : " + x + ".Hash" : x => x + ".Hash",
                                                      p_formato);
                            break;
                        case "password":
                            v_tipo = new TipoMapeable(new ClaseEstandar(p_configuracion, "string", p_esquema.Nullable, p_formato),
                                                      new ClaseEstandar(p_configuracion, "Dalrazo.Modelos.Password", p_esquema.Nullable, p_formato),
                                                      p_esquema.Nullable ? x => x + " == null ? null : new Dalrazo.Modelos.Password(" + x + ")" : x => $"new Dalrazo.Modelos.Password({x})",
                                                      p_esquema.Nullable ? x => x + " == null ? null : " + x + ".ToString()" : x => x + ".ToString()",
                                                      p_formato);
                            break;
                        case "secreto":
                            // Secreto is used directly, with no string mapping.
                            v_tipo = new TipoEstandar("Dalrazo.Modelos.Secreto", p_esquema.Nullable, p_formato);
                            break;
                        case "filtro":
                            // The Condicion side is built with nullable false whatever the schema
                            // says, and neither snippet adds a null check.
                            v_tipo = new TipoMapeable(
                                new ClaseEstandar(p_configuracion, "string", p_esquema.Nullable, p_formato),
                                new ClaseEstandar(p_configuracion, "Dalrazo.Filtros.Condicion", false, p_formato),
                                x => $"Dalrazo.Filtros.Condicion.Crea({x})", x => $"{x}.ToString()", p_formato);
                            break;
                        case "orden":
                            v_tipo = new TipoMapeable(
                                new ClaseEstandar(p_configuracion, "string", p_esquema.Nullable, p_formato),
                                new ClaseEstandar(p_configuracion, "Dalrazo.Filtros.Ordenacion", false, p_formato),
                                x => $"Dalrazo.Filtros.Ordenacion.Crea({x})", x => $"{x}.ToString()", p_formato);
                            break;
                        case "date":
                            // DateOnly is used only on Net6 or later with the DateOnly setting on;
                            // otherwise a date stays a DateTime handled by ConversorDate.
                            if (p_configuracion.Framework < Framework.Net6 || !p_configuracion.DateOnly)
                            {
                                v_tipo = new TipoEstandar("DateTime", p_esquema.Nullable, p_formato, "Dalrazo.Jsons.Conversores.ConversorDate");
                            }
                            else
                            {
                                // The wire type stays a DateTime with ConversorDate and is mapped
                                // to DateOnly. The inverse uses ToDateTime(default), which is
                                // midnight, so the time part is always zero.
                                v_tipo = new TipoMapeable(new TipoEstandar("DateTime", p_esquema.Nullable, p_formato, "Dalrazo.Jsons.Conversores.ConversorDate"),
                                                          new TipoEstandar("DateOnly", p_esquema.Nullable, p_formato),
                                                          p_esquema.Nullable ? x => x + ".HasValue ? DateOnly.FromDateTime(" + x + ".Value) : null" : x => $"DateOnly.FromDateTime({x})",
                                                          p_esquema.Nullable ? x => x + ".HasValue ? " + x + ".Value.ToDateTime(default) : null" : x => x + ".ToDateTime(default)",
                                                          p_formato, "Dalrazo.Jsons.Conversores.ConversorDate");
                            }
                            break;
                        case "date-time":
                            v_tipo = new TipoEstandar("DateTime", p_esquema.Nullable, p_formato);
                            break;
                        case "date-time-offset":
                            v_tipo = new TipoEstandar("DateTimeOffset", p_esquema.Nullable, p_formato);
                            break;
                        // binary appears both here and under object, giving byte[] for either
                        // Type.
                        case "binary":
                            v_tipo = new ClaseEstandar(p_configuracion, "byte[]", p_esquema.Nullable, p_formato);
                            break;
                        default:
                            // Any other format, or none, yields a plain string.
                            v_tipo = new ClaseEstandar(p_configuracion, "string", p_esquema.Nullable, p_formato);
                            break;
                    }
                    break;
                case "integer":
                    // integer needs an explicit int32 or int64 format; a missing format reaches
                    // the default and throws.
                    switch (p_esquema.Format)
                    {
                        case "int32":
                            v_tipo = new TipoEstandar("int", p_esquema.Nullable, p_formato);
                            break;
                        case "int64":
                            v_tipo = new TipoEstandar("long", p_esquema.Nullable, p_formato);
                            break;
                        default:
                            throw new NotSupportedException("El formato '" + p_esquema.Format + "' no es válido para el tipo 'integer'");
                    }

                    break;
                case "number":
                    switch (p_esquema.Format)
                    {
                        case "float":
                            v_tipo = new TipoEstandar("float", p_esquema.Nullable, p_formato);
                            break;
                        case "double":
                            v_tipo = new TipoEstandar("double", p_esquema.Nullable, p_formato);
                            break;
                        default:
                            // number without float or double, including no format at all, becomes
                            // decimal.
                            v_tipo = new TipoEstandar("decimal", p_esquema.Nullable, p_formato);
                            break;
                    }
                    break;
                // Without a Type, the schema must combine others. oneOf is checked before allOf,
                // and a schema with neither is rejected.
                case null:
                    if (p_esquema.OneOf.Any())
                    {
                        // oneOf builds a ClasePolimorfa from the schema's own properties, the
                        // oneOf alternatives and the discriminator property name when there is
                        // one. Omission is forced to false here.
                        v_tipo = Tipo.CreaTipoConPropiedades(p_configuracion, p_esquema, p_raiz, p_nombreClaseContenedora, p_nombrePredeterminado, p_formato, p_esTipoRespuesta, false,
                            (v_nombre, v_propiedades) => new ClasePolimorfa(p_configuracion, v_nombre, p_nombreClaseContenedora, v_propiedades, p_esquema.Nullable, p_derivaDe, p_formato, p_esquema, p_esquema.OneOf.ToArray(), p_esquema.Discriminator?.PropertyName));
                        break;
                    }
                    else if (p_esquema.AllOf.Any())
                    {
                        // The schema itself is prepended, so its own properties, extensions and
                        // description take precedence over the allOf members. CombinaEsquemasAllOf
                        // throws unless some member has a Type, so the recursive call gets a typed
                        // schema and does not come back to this branch. That call goes through the
                        // first overload, so the base type is the default object rather than
                        // p_derivaDe.
                        var v_esquemaCombinado = CombinaEsquemasAllOf(p_esquema.AllOf.Prepend(p_esquema).ToArray());
                        v_tipo = Tipo.CreaTipo(p_configuracion, v_esquemaCombinado, p_raiz, p_nombrePredeterminado, p_nombreClaseContenedora, p_formato, p_omitirComoClaseContenedora, p_esTipoRespuesta);
                        break;
                    }
                    else
                    {
                        throw new NotSupportedException("Si no se especifica tipo, se debe especificar 'oneOf' o 'allOf'");
                    }
                default:
                    throw new NotSupportedException();
            }

            return v_tipo;
        }

        /// <summary>
        /// Lazily yields p_tipo and every type reachable from it, depth first and in property
        /// order. Duplicates are kept: a type used by two properties is yielded twice. Because this
        /// is an iterator, an unsupported type throws only when enumeration reaches it.
        /// </summary>
        public static IEnumerable<ITipo> ExtraeTipos(ITipo p_tipo)
        {
            if (p_tipo is TipoEstandar v_tipoEstandar)
            {
                yield return v_tipoEstandar;
            }
            else if (p_tipo is IClaseGenerica v_tipoGenerico)
            {
                yield return v_tipoGenerico;
                // Generic containers yield themselves, then the types found in their Elemento.
                foreach (var v_tipoGenerado in Tipo.ExtraeTipos(v_tipoGenerico.Elemento))
                {
                    yield return v_tipoGenerado;
                }
            }
            else if (p_tipo is ClasePolimorfa v_clasePolimorfa)
            {
                // Polymorphic classes yield themselves, then the types of their properties, then
                // everything reachable from each subclass.
                yield return v_clasePolimorfa;
                foreach (var v_propiedad in v_clasePolimorfa.Propiedades)
                {
                    foreach (var v_tipoGenerado in Tipo.ExtraeTipos(v_propiedad.Tipo))
                    {
                        yield return v_tipoGenerado;
                    }
                }
                foreach (var v_subclase in v_clasePolimorfa.Subclases)
                {
                    foreach (var v_tipoGenerado in Tipo.ExtraeTipos(v_subclase))
                    {
                        yield return v_tipoGenerado;
                    }
                }
            }
            else if (p_tipo is IClase v_clase)
            {
                // Ordinary classes yield themselves and recurse into each property type.
                yield return v_clase;
                foreach (var v_propiedad in v_clase.Propiedades)
                {
                    foreach (var v_tipoGenerado in Tipo.ExtraeTipos(v_propiedad.Tipo))
                    {
                        yield return v_tipoGenerado;
                    }
                }
            }
            else if (p_tipo is ClaseEstandar v_claseEstandar)
            {
                yield return v_claseEstandar;
            }
            else if (p_tipo is TipoMapeable v_mapeableSalida)
            {
                // Mapped types yield only their TipoDestino, not themselves or their origin type,
                // and TipoDestino is not walked any further.
                yield return v_mapeableSalida.TipoDestino;
            }
            else if (p_tipo is TipoEntradaMapeable v_mapeableEntrada)
            {
                yield return v_mapeableEntrada.TipoDestino;
            }
            else if (p_tipo is TipoEnum v_enum)
            {
                yield return v_enum;
            }
            else
            {
                // Any ITipo not matched by a branch above ends here.
                throw new NotSupportedException();
            }
        }
    }
}
