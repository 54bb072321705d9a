/*
 * Picks an LED image of a given colour in its on or off state and loads it from the assembly's
 * embedded resources through Resource.getImage. Each method chooses between two file names by its
 * flag, and each call loads a new Image, as nothing is cached.
 */
using System.Drawing;

namespace Quabera
{
	public static class Led
	{
		#region Static Member functions
		/// <summary>
		/// The file names are matched as substrings of manifest resource names, so each must occur
		/// in an embedded resource name.
		/// </summary>
		public static System.Drawing.Image Blue(bool active) 
		{
			if (active)
				return Resource.getImage("led-blue-on-16.png");
            else
                return Resource.getImage("led-blue-off-16.png");
		}

		public static System.Drawing.Image Green(bool active)  
		{
            if (active)
                return Resource.getImage("led-green-on-16.png");
            else
                return Resource.getImage("led-green-off-16.png");
		}

		public static System.Drawing.Image Red(bool active)  
		{
            if (active)
                return Resource.getImage("led-red-on-16.png");
            else
                return Resource.getImage("led-red-off-16.png");
        }

		public static System.Drawing.Image White(bool active) 
		{
            if (active)
                return Resource.getImage("led-white-on-16.png");
            else
                return Resource.getImage("led-white-off-16.png");
		}

		public static System.Drawing.Image Yellow(bool active) 
		{
            if (active)
                return Resource.getImage("led-yellow-on-16.png");
            else
                return Resource.getImage("led-yellow-off-16.png");
		}
		#endregion
    }
}
