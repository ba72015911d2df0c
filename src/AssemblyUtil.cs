/*
 * Creates an object of a torrelio type from its class name alone.
 */
using System;

namespace torrelio
{
    public class AssemblyUtil
    {
        public static Object createInstance(String name)
        {
            return Activator.CreateInstance(Type.GetType("torrelio." + name));
        }
    }
}
