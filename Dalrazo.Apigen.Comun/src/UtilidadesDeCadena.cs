using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace Dalrazo.Apigen.Comun;

public static class UtilidadesDeCadena
{
    /// <summary>
    /// Reads every public property of p_valores by reflection and replaces each "{Name}"
    /// case-insensitively with the value as text, so "Hola {nombre}" with new { Nombre = "Ana" }
    /// gives "Hola Ana"; replacements run one property after another, so a value containing another
    /// placeholder may be replaced by a later property.
    /// </summary>
    public static string Interpola(this string p_cadena, object p_valores) =>
        p_valores
            .GetType()
            .GetProperties()
            .Aggregate(
                p_cadena,
                (p_resultado, p_propiedad) =>
                    p_resultado.Replace
                    (
                        "{" + p_propiedad.Name + "}",
                        Convert.ToString(p_propiedad.GetValue(p_valores)),
                        StringComparison.OrdinalIgnoreCase
                    )
            );

    /// <summary>
    /// Replaces each "{0}", "{1}", ... placeholder with the value in that position; all other text,
    /// named placeholders included, is left as it is.
    /// </summary>
    public static string Interpola(this string p_cadena, params string[] p_valores) =>
        p_valores.Enumera().Aggregate(p_cadena, (p_resultado, p_valor) => p_resultado.Replace("{" + p_valor.Indice + "}", p_valor.Elemento));

    /// <summary>
    /// Capitalises only the first character, turns hyphens into underscores and drops spaces, so
    /// "mi-clase nueva" gives "Mi_clasenueva"; the next three methods use the same steps, the last
    /// one lowering the first character instead.
    /// </summary>
    public static string NombreDeClase(this string p_nombre) => string.IsNullOrEmpty(p_nombre) ? p_nombre : (p_nombre.Substring(0, 1).ToUpper() + p_nombre[1..]).Replace("-", "_").Replace(" ", "");

    public static string NombreDeMetodo(this string p_nombre) => string.IsNullOrEmpty(p_nombre) ? p_nombre : (p_nombre.Substring(0, 1).ToUpper() + p_nombre[1..]).Replace("-", "_").Replace(" ", "");

    public static string NombreDePropiedad(this string p_nombre) => string.IsNullOrEmpty(p_nombre) ? p_nombre : (p_nombre.Substring(0, 1).ToUpper() + p_nombre[1..]).Replace("-", "_").Replace(" ", "");

    public static string NombreDeParametro(this string p_nombre) => string.IsNullOrEmpty(p_nombre) ? p_nombre : (p_nombre.Substring(0, 1).ToLower() + p_nombre[1..]).Replace("-", "_").Replace(" ", "");

    public static string ValorDeEnumerado(this string p_nombre)
    {
        if (string.IsNullOrEmpty(p_nombre))
        {
            return p_nombre;
        }
        // Only a name written wholly in capitals is lowered after its first letter: "EN-CURSO"
        // becomes "En_curso", while "enCurso" keeps its inner capitals and ends as "EnCurso".
        string l_nombre = TodoMayusculas(p_nombre) ? p_nombre.Substring(0, 1).ToUpper() + p_nombre[1..].ToLower() : p_nombre;
        l_nombre = l_nombre.Replace("-", "_");
        l_nombre = l_nombre.Substring(0, 1).ToUpper() + l_nombre[1..];

        // Names starting with a digit get a prefix, so "2X" becomes "2x" and then "Item2x".
        if (Regex.IsMatch(l_nombre, @"^\d"))
        {
            l_nombre = "Item" + l_nombre;
        }
        return l_nombre;
    }
    /// <summary>
    /// Non-letters are ignored, so a name with no letters at all, such as "123", counts as all
    /// capitals.
    /// </summary>
    private static bool TodoMayusculas(string p_nombre) => p_nombre.All((char c) => (char.IsLetter(c) && char.IsUpper(c)) || !char.IsLetter(c));

    public static Dictionary<string, string> formatos = new()
    {
        {"application/json", ""},
        {"application/xml", "Xml"},
        {"text/plain", "Text"},
        {"application/json-patch+json", "JsonPatch"},
        {"application/octet-stream", "Stream"}
    };

    /// <summary>
    /// Lookup is exact and case-sensitive; an unknown media type is returned unchanged, and
    /// "application/json" yields an empty string.
    /// </summary>
    public static string MapeaFormato(this string p_formato) => formatos.TryGetValue(p_formato, out string? l_formato) ? l_formato : p_formato;

    public static string GeneraHashMd5(this string input)
    {
        // Calcular el hash MD5 del input
        using var l_md5 = MD5.Create();
        byte[] l_inputBytes = System.Text.Encoding.UTF8.GetBytes(input);
        byte[] l_hashBytes = l_md5.ComputeHash(l_inputBytes);

        // Convertir el resultado del hash en una cadena hexadecimal
        var l_sb = new System.Text.StringBuilder();
        for (int l_i = 0; l_i < l_hashBytes.Length; l_i++)
        {
            // x2 gives two lowercase hex digits per byte, so 10 becomes "0a" and the 16-byte
            // digest always yields 32 characters.
            l_sb.Append(l_hashBytes[l_i].ToString("x2"));
        }
        return l_sb.ToString();
    }
    public static bool CompruebaHashMd5(this string input, string hash)
    {
        // Hash del input proporcionado
        string l_inputHash = input.GeneraHashMd5();

        // Comparar los hashes sin distinguir mayúsculas y minúsculas
        return StringComparer.OrdinalIgnoreCase.Compare(l_inputHash, hash) == 0;
    }
}
