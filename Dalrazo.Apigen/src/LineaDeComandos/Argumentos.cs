/*
 * Parses command-line arguments against a definitions object whose public properties each hold a
 * chain of descriptors, built with the factory and extension methods here. Crear flattens each
 * chain into a Definicion through ObtenerDefinicion, splits the arguments into name/value pairs,
 * then validates and converts each value. It gathers every problem into one message and builds
 * usage text from the same definitions. If any problem was found it throws
 * ErrorArgumentosException carrying both texts; otherwise it returns an Argumentos whose indexer
 * gives the converted values by case-insensitive name. Tratar wraps Crear, reports failures and
 * ends the process with exit code 1.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Dalrazo.Apigen.LineaDeComandos
{
    /// <summary>
    /// Holds the converted values of one parse that found no errors, keyed case-insensitively by
    /// definition name, plus the usage text built from the same definitions.
    /// </summary>
    internal class Argumentos
    {
        /// <summary>
        /// Usage text produced by Crear: the description, then the product name with a synopsis of
        /// every parameter, then one aligned line per parameter.
        /// </summary>
        public string Uso
        {
            get;
            private set;
        }

        /// <summary>
        /// Only parameters whose converted value is non-null are stored here, and a repeated
        /// parameter keeps its first value.
        /// </summary>
        Dictionary<string, object> valores;

        #region Tratamiento de argumentos en los programas principales

        /// <summary>Trata los argumentos y capura y trata las excepciones con las acciones recibidas en parámetros. 'p_args' son los argumentos de línea de comandos. 'p_definiciones' representa su definición. 'p_mostrarErrorArgumentos' muestra el error resultante de analizar los argumentos de línea de comandos (normalmente en Console.Out)</summary>
        /// <returns>Un objeto que comtiene los parámetros válidos de entrada del programa o null, si ocurrió algún problema</returns>
        public static Argumentos Tratar<T>(string[] p_args, T p_definiciones, Action<ErrorArgumentosException> p_mostrarErrorArgumentos)
        {
            try
            {
                // SingleOrDefault yields null when the executing assembly lacks the attribute, and
                // Crear then leaves that part out of the usage text.
                var v_descripcion = Utilidades.ObtenerValorAtributo<AssemblyDescriptionAttribute>(p_atributo => p_atributo.Description);
                var v_programa = Utilidades.ObtenerValorAtributo<AssemblyProductAttribute>(p_atributo => p_atributo.Product);

                return Crear(v_descripcion, v_programa, p_args, p_definiciones);
            }
            catch (ErrorArgumentosException e)
            {
                // Argument errors are traced, passed to the caller's display action, and end the
                // process with exit code 1.
                Trace.WriteLine(e.Message);
                p_mostrarErrorArgumentos(e);
                Environment.Exit(1);
            }
            catch (Exception e)
            {
                // Any other failure prints only its message, with no usage text. One example is a
                // definitions property that is not a descriptor.
                Trace.WriteLine(e.Message);
                System.Console.WriteLine(e.Message);
                Environment.Exit(1);
            }

            // Environment.Exit ends the process in both catch blocks, so neither reaches this
            // return; C# still requires a value on every path.
            return null;
        }

        /// <summary>Trata los argumentos y capura y trata las excepciones definiendo que se van a mostrar por consola. 'p_args' son los argumentos de línea de comandos. 'p_definiciones' representa su definición</summary>
        /// <returns>Un objeto que comtiene los parámetros válidos de entrada del programa o null, si ocurrió algún problema</returns>
        public static Argumentos Tratar<T>(string[] p_args, T p_definiciones)
        {
            // Default display: the error message, a blank line, then the usage text wrapped to the
            // console buffer width by Utilidades.EscribeUso.
            return Tratar(p_args, p_definiciones, p_excepcion =>
            {
                Console.WriteLine(p_excepcion.Message);
                Console.WriteLine();
                Utilidades.EscribeUso(p_excepcion);
            });
        }
        #endregion

        #region Análisis de los argumentos
        internal Argumentos(Dictionary<string, object> p_valores, string p_uso)
        {
            valores = p_valores;
            Uso = p_uso;
        }
        public object this[string p_parametro]
        {
            // Missing or unknown names give null rather than throwing. Lookups ignore case because
            // Crear builds the dictionary with InvariantCultureIgnoreCase.
            get => valores.TryGetValue(p_parametro, out var v_valor) ? v_valor : null;
        }

        #region Creaciones alternativas de la instancia
        public static Argumentos Crear<T>(string[] p_args, T p_definiciones)
        {
            // Without a description or product name, the usage text starts straight with the
            // synopsis.
            return Crear(p_descripcion: null, p_programa: null, p_args, p_definiciones);
        }

        /// <summary>
        /// Every property of p_definiciones must hold an IDescriptorArgumento, or the cast throws
        /// InvalidCastException. Two property names that differ only in case make ToDictionary
        /// throw.
        /// </summary>
        public static Argumentos Crear<T>(string p_descripcion, string p_programa, string[] p_args, T p_definiciones)
        {
            // Un diccionario con las definiciones
            var v_definiciones = p_definiciones.GetType().GetProperties()
            .Select(p => (Parametro: p.Name, DescriptorDefinicion: (IDescriptorArgumento)p.GetValue(p_definiciones)))
            .ToDictionary(p => p.Parametro, p => ObtenerDefinicion(p.Parametro, p.DescriptorDefinicion), StringComparer.InvariantCultureIgnoreCase);

            // Recorre los valores de línea de comandos
            var t_valores = p_args.SelectMany(p_arg =>
            {
                // A leading '-' marks a named argument. The name runs up to the first '=' and the
                // value is the rest, so '-a=b=c' gives name 'a' and value 'b=c', while '-verbose'
                // gives an empty string as its value, not null.
                if (p_arg.StartsWith("-", StringComparison.Ordinal))
                {
                    string v_parametro, v_valor;

                    var t_indice = p_arg.IndexOf('=');
                    // Because the argument starts with '-', an '=' is never at index 0, so this
                    // test only tells whether one exists. '-=x' yields an empty name, which is
                    // filtered out later.
                    if (t_indice > 0)
                    {
                        v_parametro = p_arg.Substring(1, t_indice - 1);
                        v_valor = p_arg.Substring(t_indice + 1);
                    }
                    else
                    {
                        v_parametro = p_arg.Substring(1);
                        v_valor = "";
                    }

                    return new[] { (Parametro: v_parametro, Valor: v_valor) };
                }
                else
                {
                    // Positional arguments are split as user/password@connection only when
                    // usuario, password and bd are all defined (matched case-insensitively).
                    // Otherwise each one becomes a parameter named by its whole text with a null
                    // value, reported as not valid unless a property has that name.
                    if (v_definiciones.ContainsKey("usuario") && v_definiciones.ContainsKey("password") && v_definiciones.ContainsKey("bd"))
                    {
                        var t = p_arg;
                        var t_indice = t.IndexOf('/');
                        string v_usuario, v_password = null, v_cadenaConexion = null;

                        // 'usr/pwd@srv' gives usuario 'usr', password 'pwd' and bd 'srv';
                        // 'usr/pwd' leaves bd null.
                        if (t_indice > 0)
                        {
                            v_usuario = t.Substring(0, t_indice);
                            t = t.Substring(t_indice + 1);

                            t_indice = t.IndexOf('@');
                            if (t_indice > 0)
                            {
                                v_password = t.Substring(0, t_indice);
                                v_cadenaConexion = t.Substring(t_indice + 1);
                            }
                            else v_password = t;
                        }
                        else
                        {
                            // 'usr@srv' gives usuario 'usr' and bd 'srv' with password null, and
                            // plain 'usr' sets only usuario. A null part fails the numeric checks
                            // and converts to null for a text type, so it stays out of the values
                            // and counts as missing.
                            t_indice = t.IndexOf('@');
                            if (t_indice > 0)
                            {
                                v_usuario = t.Substring(0, t_indice);
                                v_cadenaConexion = t.Substring(t_indice + 1);
                            }
                            else v_usuario = t;
                        }

                        return new[] {(Parametro: "usuario", Valor: v_usuario),
                                      (Parametro: "password", Valor: v_password),
                                      (Parametro: "bd", Valor: v_cadenaConexion)};
                    }
                    else return new[] { (Parametro: p_arg, Valor: (string)null) };
                }
            })
            .Where(p => !string.IsNullOrEmpty(p.Parametro))
            .Select(p =>
            {
                // Éxito de la validación
                var v_valido = false;

                // Mensaje de error
                string v_mensaje = null;

                // Valor convertido al tipo específico
                object v_valor = null;

                // Definición specífica del parámetro de entrada
                if (v_definiciones.TryGetValue(p.Parametro, out var v_definicion))
                {
                    // Validation stops at the first failing check, and only that check's message
                    // is kept.
                    v_valido = v_definicion.Validar(p.Valor, out v_mensaje);
                    if (!string.IsNullOrEmpty(v_mensaje) && !v_mensaje.EndsWith("."))
                    {
                        // Messages are reshaped to follow the quoted name: 'No es un valor
                        // numérico válido' becomes 'no es un valor numérico válido.', which
                        // displays as "'edad' no es un valor numérico válido." A one-character
                        // message keeps its case but still gets the period.
                        if (v_mensaje.Length > 1) v_mensaje = v_mensaje.Substring(0, 1).ToLower() + v_mensaje.Substring(1);
                        v_mensaje += ".";
                    }
                    // Conversion runs only after every check has passed, so the Parse calls never
                    // see text that their TryParse checks rejected.
                    if (v_valido) v_valor = v_definicion.Convertir(p.Valor);
                }

                // Unknown names keep a null Definicion, which is how the error checks below find
                // them.
                return (p.Parametro, Definicion: v_definicion, Valido: v_valido, Valor: v_valor, Error: v_mensaje);
            })
            .ToArray();

            // Recoge los valores válidos en un diccionario; de un parámetro repetido vale el primero
            var v_diccionarioValores = t_valores
            .Where(p => p.Valor != null)
            .DistinctBy(s => s.Parametro, StringComparer.InvariantCultureIgnoreCase)
            .ToDictionary(s => s.Parametro, s => s.Valor, StringComparer.InvariantCultureIgnoreCase);

            // Errors accumulate in this string, each group on its own line; it stays empty only
            // when no problem was found.
            var v_mensajeError = "";

            // Busca parámetros repetidos
            foreach (var v_repetido in t_valores.Where(p => p.Valor != null).GroupBy(p => p.Parametro, StringComparer.InvariantCultureIgnoreCase).Where(p => p.Count() > 1))
                v_mensajeError += string.Format("{1}'{0}' está repetido.", v_repetido.Key, string.IsNullOrEmpty(v_mensajeError) ? "" : "\n");

            // Busca parámetros no válidos
            var t_parametrosNoValidos = t_valores.Where(p => p.Definicion == null).ToArray();
            // Unknown names are listed together in one sentence, for example "'x', 'y' no son
            // parámetros válidos." This includes positional arguments outside the
            // user/password@connection form.
            if (t_parametrosNoValidos.Length > 1) v_mensajeError =
                string.Format("{0} no son parámetros válidos.", t_parametrosNoValidos.Select(p => string.Format("'{0}'", p.Parametro)).Aggregate((a, b) => a + ", " + b));
            else if (t_parametrosNoValidos.Length == 1) v_mensajeError =
                string.Format("'{0}' no es un parámetro válido.", t_parametrosNoValidos.First().Parametro);

            // Busca parámetros de formato no válido
            var t_parametrosFormatoNoValido = t_valores.Where(p => p.Definicion != null && !p.Valido).ToArray();
            // Format errors quote the definition's own property spelling, not the spelling typed,
            // one error per line.
            if (t_parametrosFormatoNoValido.Length > 0) v_mensajeError +=
                string.Format("{1}{0} ",
                    t_parametrosFormatoNoValido.Select(p_noValido => string.Format("'{0}' {1}", p_noValido.Definicion.Parametro, p_noValido.Error)).Aggregate((a, b) => a + "\n" + b),
                    string.IsNullOrEmpty(v_mensajeError) ? "" : "\n");

            // Busca parámetros obligatorios no presentes
            var t_parametrosObligatoriosNoPresentes = v_definiciones.Where(d => !d.Value.Opcional).Where(d => !v_diccionarioValores.ContainsKey(d.Key)).ToArray();
            // A required parameter counts as missing whenever it has no non-null value. So a
            // required parameter given with an invalid value is reported both as badly formatted
            // and as required.
            if (t_parametrosObligatoriosNoPresentes.Length > 1) v_mensajeError +=
                string.Format("{1}{0} son obligatorios.",
                    t_parametrosObligatoriosNoPresentes.Select(p => string.Format("'{0}'", p.Key)).Aggregate((a, b) => a + ", " + b),
                    string.IsNullOrEmpty(v_mensajeError) ? "" : "\n");
            else if (t_parametrosObligatoriosNoPresentes.Length == 1) v_mensajeError +=
                string.Format("{1}'{0}' es obligatorio.",
                    t_parametrosObligatoriosNoPresentes.First().Key,
                    string.IsNullOrEmpty(v_mensajeError) ? "" : "\n");

            // Descripción para instrucciones de uso del programa
            var par_mensajeUso = "";
            // Header: the assembly description, a blank line, then the product name followed by a
            // space before the synopsis.
            if (!string.IsNullOrEmpty(p_descripcion)) par_mensajeUso = p_descripcion;
            if (!string.IsNullOrEmpty(p_programa)) par_mensajeUso += (!string.IsNullOrEmpty(par_mensajeUso) ? "\n\n" : "") +
                string.Format("{0} ", p_programa);
            // Each parameter appears as -name, with '=' and the value text added when a Valor link
            // set one, and in brackets when optional: an optional Int named edad with Valor("N")
            // shows as [-edad=N]. With no properties, Aggregate and Max throw
            // InvalidOperationException.
            par_mensajeUso += v_definiciones.Select(d => string.Format(d.Value.Opcional ? "[-{0}{1}]" : "-{0}{1}", d.Key, (!string.IsNullOrEmpty(d.Value.Valor) ? "=" : "") + d.Value.Valor)).Aggregate((a, b) => a + " " + b);

            // Calcula los espacios a añadir como tabuladores
            var v_espaciosTabulador = v_definiciones.Max(d => d.Key.Length) + 1;
            // Padding lines descriptions up one column past the longest name. With names 'bd' and
            // 'usuario' the width is 8, so 'bd' gets 6 spaces and 'usuario' gets 1, and both
            // descriptions start at column 10.
            par_mensajeUso += string.Format("\n\n{0}", v_definiciones.Select(d => d.Value.ObtenerDescripcionUso(v_espaciosTabulador - d.Key.Length)).Aggregate((a, b) => a + "\n" + b));

            // Emite excepción si ocurrió error alguno o crea instancia
            if (!string.IsNullOrEmpty(v_mensajeError)) throw new ErrorArgumentosException(v_mensajeError, par_mensajeUso);
            // Reached only when no error message was built; the usage text is kept for callers
            // that want to print it.
            return new Argumentos(v_diccionarioValores, par_mensajeUso);
        }
        #endregion

        #region Definición de parámetros
        /// <summary>
        /// One parameter's flattened descriptor chain, built by ObtenerDefinicion: its flags,
        /// texts, ordered checks and converter.
        /// </summary>
        private class Definicion
        {
            public string Parametro
            {
                get;
                private set;
            }
            public IDescriptorArgumento Descriptor
            {
                get;
                private set;
            }
            public bool Opcional
            {
                get;
                private set;
            }
            public string Descripcion
            {
                get;
                private set;
            }
            /// <summary>
            /// Text shown after '=' in the synopsis, taken from a Valor link; empty when the chain
            /// has none.
            /// </summary>
            public string Valor
            {
                get;
                private set;
            }
            public Validador[] Validadores
            {
                get;
                private set;
            }
            public DelegadoConversor Conversor
            {
                get;
                private set;
            }
            /// <summary>
            /// With no validators, every value passes, including null.
            /// </summary>
            public bool Validar(string p_valor, out string p_mensaje)
            {
                foreach (var v_validador in Validadores)
                {
                    if (!v_validador.Validar(p_valor))
                    {
                        p_mensaje = v_validador.MensajeError;
                        return false;
                    }
                }

                p_mensaje = null;
                return true;
            }
            /// <summary>
            /// Applies the type's converter; Crear calls this only after Validar has returned true.
            /// </summary>
            public object Convertir(string p_valor)
            {
                return Conversor(p_valor);
            }

            public Definicion(string p_parametro, IDescriptorArgumento p_descriptor, bool p_opcional, string p_descripcion, string p_descripcionValor, Validador[] p_validadores, DelegadoConversor p_conversor)
            {
                Parametro = p_parametro;
                Descriptor = p_descriptor;
                Opcional = p_opcional;
                Descripcion = p_descripcion;
                Valor = p_descripcionValor;
                Validadores = p_validadores;
                Conversor = p_conversor;
            }

            /// <summary>
            /// Two leading spaces, then the name, then the padding computed by Crear, then the
            /// description.
            /// </summary>
            public string ObtenerDescripcionUso(int p_espaciosTabulador)
            {
                string s_espacios = new string(' ', p_espaciosTabulador);
                return string.Format("  {0}{2}{1}", Parametro, Descripcion, s_espacios);
            }
        }
        #endregion
        #endregion

        #region Tratamiento recursivo de los descriptores
        /// <summary>
        /// Turns the raw argument text into the parameter's typed value.
        /// </summary>
        private delegate object DelegadoConversor(string p_valor);

        /// <summary>
        /// Walks the chain from the outermost descriptor to its Padre, down to the type descriptor.
        /// The type's own parse check goes first, so checks added with Valida only see values of
        /// that type; the others keep walk order, the ones added later first. When a text
        /// descriptor appears more than once, the innermost one wins, because it is visited last
        /// and overwrites. A chain with no type descriptor leaves the converter null.
        /// </summary>
        private static Definicion ObtenerDefinicion(string p_parametro, IDescriptorArgumento p_descriptor)
        {
            // Defaults for a bare chain: required, no description and no value text.
            var v_opcional = false;
            var v_descripcion = "";
            var v_descripcionValor = "";
            var v_validadores = new List<Validador>();
            DelegadoConversor v_conversor = null;

            var v_descriptor = p_descriptor;
            while (v_descriptor != null)
            {
                if (v_descriptor is DescriptorInt)
                {
                    // A named argument without '=' arrives here as an empty string, which
                    // int.TryParse rejects, so a numeric parameter must always carry a value.
                    v_validadores.Insert(0, new Validador(p_valor => int.TryParse((string)p_valor, out var _), "No es un valor numérico válido"));
                    v_conversor = (p_valor) => int.Parse(p_valor);
                }
                else if (v_descriptor is DescriptorLong)
                {
                    v_validadores.Insert(0, new Validador(p_valor => long.TryParse((string)p_valor, out var _), "No es un valor numérico válido"));
                    v_conversor = (p_valor) => long.Parse(p_valor);
                }
                else if (v_descriptor is DescriptorDecimal)
                {
                    v_validadores.Insert(0, new Validador(p_valor => decimal.TryParse((string)p_valor, out var _), "No es un valor numérico válido"));
                    v_conversor = (p_valor) => decimal.Parse(p_valor);
                }
                else if (v_descriptor is DescriptorDouble)
                {
                    v_validadores.Insert(0, new Validador(p_valor => double.TryParse((string)p_valor, out var _), "No es un valor numérico válido"));
                    v_conversor = (p_valor) => double.Parse(p_valor);
                }
                else if (v_descriptor is DescriptorFormatoString)
                {
                    // Text values have no parse check and pass through unchanged, so a bare
                    // '-name' stores an empty string.
                    v_conversor = (p_valor) => p_valor;
                }
                else if (v_descriptor is DescriptorDate)
                {
                    v_validadores.Insert(0, new Validador(p_valor => DateTime.TryParse((string)p_valor, out var _), "No es una fecha válida"));
                    v_conversor = (p_valor) => DateTime.Parse(p_valor);
                }
                else if (v_descriptor is IDescriptorOpcional)
                {
                    // Set by either optional wrapper, DescriptorOpcional or
                    // DescriptorOpcionalNulable.
                    v_opcional = true;
                }
                else if (v_descriptor is DescriptorDescripcion v_descriptorDescripcion)
                {
                    v_descripcion = v_descriptorDescripcion.Descripcion;
                }
                else if (v_descriptor is DescriptorDescripcionValor v_descriptorDescripcionValor)
                {
                    v_descripcionValor = v_descriptorDescripcionValor.DescripcionValor;
                }
                else if (v_descriptor is IDescriptorValidador v_descriptorValidador)
                {
                    // The link's own Validar is wrapped so that it runs alongside the other checks
                    // in Definicion.Validar.
                    v_validadores.Add(new Validador(v_descriptorValidador.Validar, v_descriptorValidador.MensajeError));
                }
                else throw new NotSupportedException();

                // Type descriptors expose no Padre, so the walk ends at them; every other link
                // moves on to the link it wraps.
                if (v_descriptor is IDescriptorTienePadre v_descriptorConPadre)
                    v_descriptor = v_descriptorConPadre.Padre;
                else
                    v_descriptor = null;
            }

            // The outermost descriptor is stored as given.
            return new Definicion(p_parametro, p_descriptor, v_opcional, v_descripcion, v_descripcionValor, v_validadores.ToArray(), v_conversor);
        }
        #endregion

        #region Creación de descriptores
        /// <summary>
        /// Chains start from these factories; Int32 and Int64 build the same descriptors as Int and
        /// Long.
        /// </summary>
        public static DescriptorFormatoString String()
        {
            return new DescriptorFormatoString();
        }
        public static DescriptorInt Int()
        {
            return new DescriptorInt();
        }
        public static DescriptorLong Long()
        {
            return new DescriptorLong();
        }
        public static DescriptorDecimal Decimal()
        {
            return new DescriptorDecimal();
        }
        public static DescriptorDouble Double()
        {
            return new DescriptorDouble();
        }
        public static DescriptorInt Int32()
        {
            return new DescriptorInt();
        }
        public static DescriptorLong Int64()
        {
            return new DescriptorLong();
        }
        public static DescriptorDate Date()
        {
            return new DescriptorDate();
        }
        #endregion
    }

    #region Clases para definicion formatos de argumetnos
    /// <summary>
    /// Marker for every link in a descriptor chain. ObtenerDefinicion recognizes links by concrete
    /// type or interface and throws NotSupportedException for any other kind.
    /// </summary>
    internal interface IDescriptorArgumento
    {
    }

    /// <summary>
    /// T is the type a parameter converts to, which lets Valida&lt;T&gt; take a predicate over that
    /// type.
    /// </summary>
    internal interface IDescriptorDefinicion<T> : IDescriptorArgumento
    {
    }

    internal interface IDescriptorOpcional : IDescriptorArgumento
    {
    }

    /// <summary>
    /// Links that wrap an earlier link expose it here, so ObtenerDefinicion can walk inward.
    /// </summary>
    internal interface IDescriptorTienePadre
    {
        IDescriptorArgumento Padre
        {
            get;
        }
    }

    /// <summary>
    /// Opcional exists only on the type descriptors, so it must come right after the factory call,
    /// before Valida or any text link.
    /// </summary>
    internal class DescriptorFormatoString : IDescriptorDefinicion<string>
    {
        public DescriptorOpcional<string> Opcional()
        {
            return new DescriptorOpcional<string>(this);
        }
    }

    internal class DescriptorInt : IDescriptorDefinicion<int>
    {
        public DescriptorOpcionalNulable<int> Opcional()
        {
            return new DescriptorOpcionalNulable<int>(this);
        }
    }

    internal class DescriptorLong : IDescriptorDefinicion<long>
    {
        public DescriptorOpcionalNulable<long> Opcional()
        {
            return new DescriptorOpcionalNulable<long>(this);
        }
    }

    internal class DescriptorDecimal : IDescriptorDefinicion<decimal>
    {
        public DescriptorOpcionalNulable<decimal> Opcional()
        {
            return new DescriptorOpcionalNulable<decimal>(this);
        }
    }

    internal class DescriptorDouble : IDescriptorDefinicion<double>
    {
        public DescriptorOpcionalNulable<double> Opcional()
        {
            return new DescriptorOpcionalNulable<double>(this);
        }
    }

    internal class DescriptorDate : IDescriptorDefinicion<DateTime>
    {
        public DescriptorOpcionalNulable<DateTime> Opcional()
        {
            return new DescriptorOpcionalNulable<DateTime>(this);
        }
    }

    /// <summary>
    /// Optional wrapper for reference types; only string uses it here, which keeps the chain typed
    /// as string.
    /// </summary>
    internal class DescriptorOpcional<T> : IDescriptorDefinicion<T>, IDescriptorOpcional, IDescriptorTienePadre where T : class
    {

        public IDescriptorArgumento Padre
        {
            get;
            private set;
        }

        public DescriptorOpcional(IDescriptorDefinicion<T> padre)
        {
            Padre = padre;
        }
    }

    /// <summary>
    /// Optional wrapper for value types. It is typed as T?, so later Valida predicates receive a
    /// nullable value.
    /// </summary>
    internal class DescriptorOpcionalNulable<T> : IDescriptorDefinicion<T?>, IDescriptorOpcional, IDescriptorTienePadre where T : struct
    {

        public IDescriptorArgumento Padre
        {
            get;
            private set;
        }

        public DescriptorOpcionalNulable(IDescriptorDefinicion<T> padre)
        {
            Padre = padre;
        }
    }
    #endregion

    #region Clases para descripción de validaciones
    internal delegate bool DelegadoValidador(object p_valor);
    /// <summary>
    /// One check with its failure message. Each check receives the raw argument text, typed as
    /// object.
    /// </summary>
    internal class Validador
    {
        public DelegadoValidador Validar
        {
            get;
            private set;
        }
        public string MensajeError
        {
            get;
            private set;
        }

        public Validador(DelegadoValidador p_validar, string p_mensajeError)
        {
            Validar = p_validar;
            MensajeError = p_mensajeError;
        }
    }

    /// <summary>
    /// User checks added by Valida; they keep Padre so the chain walk continues past them.
    /// </summary>
    internal interface IDescriptorValidador : IDescriptorTienePadre
    {
        bool Validar(object p_valor);
        string MensajeError
        {
            get;
        }
    }

    internal delegate bool DelegadoDescriptorValidacion<T>(T p_valor);
    /// <summary>
    /// Link that carries a typed predicate; its Validar converts the raw text to T before calling
    /// it.
    /// </summary>
    internal class DescriptorValidacion<T> : IDescriptorDefinicion<T>, IDescriptorValidador
    {
        public IDescriptorArgumento Padre
        {
            get;
            private set;
        }

        public string MensajeError
        {
            get;
            private set;
        }

        /// <summary>
        /// Predicate over the converted value.
        /// </summary>
        private readonly DelegadoDescriptorValidacion<T> func;

        public DescriptorValidacion(IDescriptorArgumento p_padre, DelegadoDescriptorValidacion<T> p_func, string p_mensaje)
        {
            Padre = p_padre;
            func = p_func;
            MensajeError = p_mensaje;
        }

        /// <summary>
        /// The raw string is converted to T, or to the type under a nullable T, before the user
        /// predicate runs; the type's own parse check has already accepted it.
        /// </summary>
        public bool Validar(object p_valor)
        {
            // For T = int?, the target type is int, and the boxed int then unboxes to int? in the
            // cast. Convert.ChangeType uses the current culture, as the TryParse checks do.
            var v_valor = (T)Convert.ChangeType(p_valor, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
            return func(v_valor);
        }
    }
    #endregion

    #region Clases para descripción de instrucciones de uso
    /// <summary>
    /// Text shown for this parameter in the aligned usage lines.
    /// </summary>
    internal class DescriptorDescripcion : IDescriptorArgumento, IDescriptorTienePadre
    {
        public IDescriptorArgumento Padre
        {
            get;

            private set;
        }

        public string Descripcion
        {
            get;
            private set;
        }

        public DescriptorDescripcion(IDescriptorArgumento padre, string descripcion)
        {
            Padre = padre;
            Descripcion = descripcion;
        }
    }
    /// <summary>
    /// Placeholder shown after '=' in the synopsis.
    /// </summary>
    internal class DescriptorDescripcionValor : IDescriptorArgumento, IDescriptorTienePadre
    {
        public IDescriptorArgumento Padre
        {
            get;
            private set;
        }

        public string DescripcionValor
        {
            get;
            private set;
        }

        public DescriptorDescripcionValor(IDescriptorArgumento padre, string descripcionValor)
        {
            Padre = padre;
            DescripcionValor = descripcionValor;
        }
    }
    #endregion

    #region Utilidades para encadenar descriptores
    /// <summary>
    /// Extension methods that add links on top of a descriptor, so a chain reads from the type
    /// outward.
    /// </summary>
    internal static class UtilidadesArgumentos
    {
        /// <summary>
        /// Returns the untyped interface, so no Valida overload applies after Descripcion or Valor;
        /// text links therefore come last in a chain.
        /// </summary>
        public static IDescriptorArgumento Descripcion(
            this IDescriptorArgumento p_descriptor,
            string p_descripcion)
        {
            return new DescriptorDescripcion(p_descriptor, p_descripcion);
        }
        public static IDescriptorArgumento Valor(
            this IDescriptorArgumento p_descriptor,
            string p_valor)
        {
            return new DescriptorDescripcionValor(p_descriptor, p_valor);
        }
        /// <summary>
        /// The predicate's type follows the chain: after Int() it takes an int, and after
        /// Int().Opcional() it takes an int?.
        /// </summary>
        public static IDescriptorDefinicion<T> Valida<T>(this IDescriptorDefinicion<T> p_descriptor,
            DelegadoDescriptorValidacion<T> p_validacion,
            string p_mensaje)
        {
            return new DescriptorValidacion<T>(p_descriptor, p_validacion, p_mensaje);
        }

        /// <summary>
        /// Chosen for text descriptors when the second argument is a pattern string rather than a
        /// predicate.
        /// </summary>
        public static IDescriptorDefinicion<string> Valida(this IDescriptorDefinicion<string> p_descriptor,
            string p_patron,
            string p_mensaje)
        {
            // Regex.IsMatch looks for a match anywhere in the value unless the pattern is
            // anchored. A missing value passes, so that it counts as missing.
            return new DescriptorValidacion<string>(p_descriptor, p_valor => p_valor == null || Regex.IsMatch(p_valor, p_patron), p_mensaje);
        }
    }
    #endregion
}
