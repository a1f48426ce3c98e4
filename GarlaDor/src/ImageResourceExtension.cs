/*
 * Loads an image embedded in the running assembly, chosen by matching a file name given in XAML
 * against the end of each manifest resource name.
 */
using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace GarlaDor
{
    [ContentProperty("Source")]
    [Preserve(AllMembers = true)]
    public class ImageResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source == null)
            {
                return null;
            }

            string[] sourceArray = Assembly.GetExecutingAssembly().GetManifestResourceNames();

            string longPath = "";

            foreach (var path in sourceArray)
            {
                // The match ignores case and the first hit in manifest order wins, so "logo.png"
                // finds "GarlaDor.Images.logo.png" but would also take "biglogo.png" if that were
                // listed first.
                if (path.ToUpper().EndsWith(Source.ToUpper()))
                {
                    longPath = path;
                    break;
                }
            }

            return ImageSource.FromResource(longPath);
        }
    }
}
