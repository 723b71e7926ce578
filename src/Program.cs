/*
 * Registers a handler that supplies the OpenXml library from embedded resource bytes when normal
 * loading fails, then runs the extraction and returns its status as the exit code.
 */
using System;
using System.Linq;
using System.Reflection;

namespace OpenXmlExtractor
{
    class Program
    {
        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Any requested name containing this text gets the embedded assembly; other names
            // return null so normal resolution failure proceeds.
            if (args.Name.Contains("DocumentFormat.OpenXml"))
                return Assembly.Load(Properties.Resources.DocumentFormat_OpenXml);
            return null;
        }

        private static void Initialize()
        {
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        static int Main(string[] args)
        {
            
            // Must run before DoExtract, since the library is first needed there.
            Initialize();
            
            return Extractor.DoExtract(args);

        }
    }
}
