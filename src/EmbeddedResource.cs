/*
 * Reads text from resources embedded in an assembly, matching on the end of the manifest resource
 * name so callers can pass a short suffix.
 */
using System;
using System.IO;
using System.Reflection;

public class EmbeddedResource
{
    public EmbeddedResource()
    {

    }

    /// <summary>
    /// Returns an embedded resource as stream given the full name
    /// </summary>
    public static StreamReader GetStream(Assembly assembly, string name)
    {
        foreach (var res in assembly.GetManifestResourceNames())
        {
            // The first name in manifest order that ends with the given text wins; if nothing
            // matches, null is returned and GetString then throws NullReferenceException.
            if (res.EndsWith(name))
            {
                return new StreamReader(assembly.GetManifestResourceStream(res));
            }
        }
        return null;
    }

    public static string GetString(Assembly assembly, string name)
    {
        StreamReader srdr = EmbeddedResource.GetStream(assembly, name);
        string sret = srdr.ReadToEnd();
        srdr.Close();
        return sret;
    }

    public static string GetString(string name)
    {
        return EmbeddedResource.GetString(typeof(EmbeddedResource).Assembly, name);
    }

}
