/*
 * Exception for command-line argument errors that can carry usage text alongside the message, so a
 * caller can show the message and the expected usage together.
 */
using System;
using System.Runtime.Serialization;

namespace Dalrazo.Apigen.LineaDeComandos
{
  [Serializable]
  public class ErrorArgumentosException : Exception
  {
    /// <summary>
    /// Stays null unless the message-and-usage constructor is used.
    /// </summary>
    public string Uso { get; private set; }

    public ErrorArgumentosException()
    {
    }

    public ErrorArgumentosException(string message)
        : base(message)
    {
    }

    public ErrorArgumentosException(string message, Exception inner)
        : base(message, inner)
    {
    }

    protected ErrorArgumentosException(
      SerializationInfo info,
      StreamingContext context) : base(info, context)
    {
    }

    /// <summary>
    /// Only this overload sets Uso.
    /// </summary>
    public ErrorArgumentosException(string message, string uso)
      : base(message)
    {
      Uso = uso;
    }
  }
}
