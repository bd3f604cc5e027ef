using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace Dalrazo.Apigen.LineaDeComandos
{
    internal static class Utilidades
    {
        /// <summary>
        /// Returns default(U) when the executing assembly lacks the attribute. SingleOrDefault
        /// would throw if there were more than one.
        /// </summary>
        internal static U ObtenerValorAtributo<T, U>(Func<T, U> p_selector)
        {
            return Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(T), false)
                   .OfType<T>()
                   .Select(p_selector)
                   .SingleOrDefault();
        }

        internal static string ObtenerValorAtributo<T>(Func<T, string> p_selector)
        {
            return (from att in Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(T), false)
                    where att is T
                    select p_selector((T)att)).SingleOrDefault();
        }

        /// <summary>Separa el texto indicado en parámetro en líneas</summary>
        internal static IEnumerable<string> Lineas(string p_texto)
        {
            // An empty or null text yields nothing. A trailing '\n' produces no final empty line,
            // but "a\n\nb" yields "a", "", "b".
            while (!string.IsNullOrEmpty(p_texto))
            {
                // Busca el salto de línea
                int v_salto = p_texto.IndexOf('\n');
                if (v_salto > -1)
                {
                    // Obtiene la línea hasta el salto de línea
                    string v_linea = p_texto.Substring(0, v_salto);

                    yield return v_linea;

                    // Obtiene el resto
                    p_texto = p_texto.Substring(v_salto + 1);
                }
                else
                {
                    yield return p_texto;
                    p_texto = null;
                }
            }
        }

        /// <summary>Separa el texto indicado en parámetro en líneas de la longitud indicada</summary>
        internal static IEnumerable<string> Lineas(string p_texto, int p_long)
        {
            while (p_texto != null)
            {
                if (p_texto.Length > p_long)
                {
                    // Obtiene la máxima línea posible
                    string v_linea = p_texto.Substring(0, p_long);

                    // Busca un blanco por detrás
                    int v_blanco = v_linea.LastIndexOfAny(new[] { ' ', '.' });

                    // Corta la línea a esa parte del texto; un punto se queda en ella
                    if (v_blanco > -1)
                    {
                        v_linea = v_linea.Substring(0, v_linea[v_blanco] == '.' ? v_blanco + 1 : v_blanco);

                        yield return v_linea;

                        // Obtiene el resto
                        p_texto = p_texto.Substring(v_blanco + 1);
                    }
                    else
                    {
                        // A piece with no space or '.' inside the width is emitted whole, even if
                        // it is longer than the width.
                        yield return p_texto;
                        p_texto = null;
                    }
                }
                else
                {
                    yield return p_texto;
                    p_texto = null;
                }
            }
        }

        internal static void EscribeUso(ErrorArgumentosException e)
        {
            // Separa cada línea por el salto de línea y la parte un número máximo de veces según la longitud de la consola
            foreach (var v_linea in Lineas(e.Uso).SelectMany(p_linea => Lineas(p_linea, Console.BufferWidth)))
            {
                Console.WriteLine(v_linea);
                Trace.WriteLine(v_linea);
            }
        }
    }
}
