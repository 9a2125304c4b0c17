using System;

namespace MysticLight_Standalone.Helper
{
    /// <summary>
    /// A page of effect buttons. SelectMode only moves the buttons; CheckcurrentMode reports a
    /// user's choice with the boxed mode as sender.
    /// </summary>
    public interface IModePage
    {
        void SelectMode(LEDBarLibrary.LEDBarMsg.Mode Selected);
        event EventHandler CheckcurrentMode;
    }
}
