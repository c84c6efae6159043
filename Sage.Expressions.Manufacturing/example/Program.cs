using System;
using System.Globalization;
using System.Reflection;
using Sage.Expressions;

namespace CallFunction
{
    /// <summary>
    /// Does the expression evaluator's part for one call: finds the public method of that name on
    /// the [FunctionLibrary] classes of the function library assembly, converts each argument to
    /// its parameter's type and prints what the method returns.
    /// Usage: CallFunction.exe FunctionName [argument ...]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("Usage: CallFunction.exe FunctionName [argument ...]");
                return 2;
            }
            foreach (Type library in typeof(Sage.Expressions.Manufacturing.WorksOrders).Assembly.GetTypes())
            {
                MethodInfo method = library.GetMethod(args[0]);
                if (method != null && library.IsDefined(typeof(FunctionLibraryAttribute), false))
                {
                    ParameterInfo[] parameters = method.GetParameters();
                    if (parameters.Length != args.Length - 1)
                    {
                        Console.Error.WriteLine("{0} takes {1} arguments", args[0], parameters.Length);
                        return 2;
                    }
                    object[] values = new object[parameters.Length];
                    for (int i = 0; i < values.Length; i++)
                    {
                        values[i] = Convert.ChangeType(args[i + 1], parameters[i].ParameterType, CultureInfo.InvariantCulture);
                    }
                    Console.WriteLine(method.Invoke(Activator.CreateInstance(library), values));
                    return 0;
                }
            }
            Console.Error.WriteLine("No function library has a function named " + args[0]);
            return 1;
        }
    }
}
