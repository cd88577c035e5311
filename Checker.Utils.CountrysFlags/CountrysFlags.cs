/*
 * Loads a country's flag, stored as a PNG resource in the running assembly, and returns it as a
 * separate Bitmap, or null when the code is empty or loading fails.
 */
using System;
using System.IO;
using System.Reflection;
using System.Drawing;


namespace Checker.Utils.CountrysFlags
{
    public class CountrysFlags
    {
        public Bitmap GetFlagImage( string code )
        {
            if ( string.IsNullOrEmpty( code ) )
            {
                return null;
            }

            try
            {
                // The code is lowercased into the resource name, so "US" reads
                // "Checker.Utils.CountrysFlags.Resources.us.png".
                using ( Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream( string.Format( "Checker.Utils.CountrysFlags.Resources.{0}.png", code.ToLower() ) ) )
                {
                    using ( Image bitmap = Image.FromStream( stream ) )
                    {
                        // Copying into a new Bitmap keeps the result usable after the stream and
                        // the source image are disposed.
                        return new Bitmap( bitmap );
                    }
                }
            }
            catch ( Exception )
            {

            }

            // Any exception during loading also ends up here.
            return null;
        }
    }
}
