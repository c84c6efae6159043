// Stand-in for the expression engine's types that the function libraries and the converter
// plug-in name. The evaluator itself is not rebuilt.
using System;

namespace Sage.Expressions
{
    /// <summary>Marks a class whose public methods the expression evaluator calls by name.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class FunctionLibraryAttribute : Attribute
    {
    }

    /// <summary>What the conversion engine hands a converter with each expression.</summary>
    public interface IExpressionEnvironment
    {
    }
}
