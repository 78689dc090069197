/*
 * Names the two events passed to module assignment listeners, with implicit values 0 for
 * AssignModule and 1 for UnassignModule.
 */
using System.Runtime.InteropServices;

using Agilent.ModularInstruments.Utility;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source.Modulation
{
    ///
    /// <summary>
    /// Module assignment callback event options.
    /// </summary>
    /// 
    [ComVisible(false)]
    public enum ModuleAssignmentEventEnum
    {
        [Description("Assign Module")]
        AssignModule,

        [Description("Unassign Module")]
        UnassignModule
    }
}
