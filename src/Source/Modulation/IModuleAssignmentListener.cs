using System.Runtime.InteropServices;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Source.Modulation
{
    /// <summary>
    /// Callback interface for use with the IModule::RegisterModuleAssignmentListener()
    /// and IModule::RemoveModuleAssignmentListener() functions.
    /// </summary>
    [ComVisible(false)]
    public interface IModuleAssignmentListener
    {
        ///
        /// <summary>
        /// Informs the callee that assigned hardware has changed.
        /// </summary>
        /// 
        /// <param name="action">The action associated with the event (assign or unassign).</param>
        /// 
        void ModuleAssignmentEvent(ModuleAssignmentEventEnum action);
    }
}
