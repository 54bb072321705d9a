/*
 * Loads images and icons embedded in the running assembly, looking each one up by the first
 * manifest resource name that contains the given file name.
 */
using System;
using System.IO;
using System.Drawing;
using System.Reflection;

namespace Quabera
{
    /// <summary>
    /// This class implements the static members Resource.getImage(filename) and
    /// Resource.getIcon(filename) for retrieving embedded resources.
    /// </summary>
	static class Resource
	{
        public static Image getImage(string name)
        {
            Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            string[] strNames = assembly.GetManifestResourceNames();
            // Array.Find returns the first matching name, or null if none contains the text, in
            // which case the stream lookup below fails.
            string myRes = Array.Find(strNames, new Predicate<string>(s => s.Contains(name)));
            Stream sr = assembly.GetManifestResourceStream(myRes);

            Image img = Image.FromStream(sr);

            return img;
        }

        public static Icon getIcon(string name)
        {
            Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            string[] strNames = assembly.GetManifestResourceNames();
            string myRes = Array.Find(strNames, new Predicate<string>(s => s.Contains(name)));
            // The using block closes the stream once the Icon has been built from it.
            using (Stream sr = assembly.GetManifestResourceStream(myRes))
                return new Icon(sr);
        }


    }
}
