using System;
using System.Windows.Forms;

namespace CyriLix
{

    /// <summary>
    /// Represents the method that will be called by Registration object
    /// </summary>
    /// <param name="sender">Sender of the event</param>
    /// <param name="ctrl">Control used for the custom information</param>
    /// <param name="title">Control's label</param>
    public delegate void RegistrationEventHandler(Object sender, Control ctrl, ref String title);

}
