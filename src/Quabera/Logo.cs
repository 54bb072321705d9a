/*
 * Supplies the splash image and the default window icon, both read from embedded resources.
 */
using System.Drawing;

namespace Quabera
{
	public class Logo
	{
		#region Static Member functions
        public static Image Splash()
        {
            return Resource.getImage("quabera.png");
        }

        public static Icon Icon()
        {
            return Resource.getIcon("stt-default-32.ico");
		}
		#endregion

	}
}
