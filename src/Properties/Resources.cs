using System.IO;

namespace OpenXmlExtractor.Properties
{
    // The Open XML SDK that the build file embeds in the program.
    internal static class Resources
    {
        internal static byte[] DocumentFormat_OpenXml
        {
            get
            {
                // Reads the embedded DLL afresh on every get; a missing resource gives a null
                // stream, so CopyTo throws.
                using (Stream resource = typeof(Resources).Assembly.GetManifestResourceStream("DocumentFormat.OpenXml.dll"))
                using (MemoryStream bytes = new MemoryStream())
                {
                    resource.CopyTo(bytes);
                    return bytes.ToArray();
                }
            }
        }
    }
}
