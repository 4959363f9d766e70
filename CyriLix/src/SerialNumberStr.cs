using System;

namespace CyriLix
{
    /// <summary>
    /// Thin wrapper around a serial string. ToString returns the stored string unchanged, which may
    /// be null.
    /// </summary>
    public class SerialNumberStr
	{
		private String serial;

		/// <summary>
        /// Initializes new instance of the SerialNumberStr class
		/// </summary>
		/// <param name="s">Serial number string</param>
        public SerialNumberStr(String s)
		{
			serial = s;
		}

        /// <summary>
        /// Gets or sets the serial number string
        /// </summary>
		public String Serial
		{
			get 
			{ 
				return serial; 
			}
			set 
			{ 
				serial = value;
			}
		}

        /// <summary>
        /// Returns the serial number string
        /// </summary>
        /// <returns>Serial number</returns>
		public override String ToString()
		{
			return serial;
		}
	}
}
