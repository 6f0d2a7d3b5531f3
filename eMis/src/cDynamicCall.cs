/*
 * Loads an assembly from a file path, creates an instance of a named type with its parameterless
 * constructor, and calls one of its public methods with the given arguments, discarding any
 * result.
 */
using System;
using System.Reflection;

namespace eMis
{
    public class cDynamicCall
    {
        public cDynamicCall()
        {
        }

        public static void Call(string strLibary, string strClass, string strMethod, object[] objArray)
        {
            Assembly oAssembly = Assembly.LoadFrom(strLibary);
            Type oType = oAssembly.GetType(strClass);
            MethodInfo oMethodInfo = oType.GetMethod(strMethod);
            object obj = Activator.CreateInstance(oType);
            oMethodInfo.Invoke(obj, objArray);
        }
    }
}
