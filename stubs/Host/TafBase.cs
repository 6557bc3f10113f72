// Stand-in for the pendant framework's application-control contracts (Taf.Base): set-up phases, dialog callbacks and
// the attribute that marks an application control.
using System;

namespace DRAVEVIO.Robotics.Taf.Base
{
    /// <summary>Called by the framework after the pre-phase (Install) and when the control is unloaded (Uninstall).</summary>
    public interface ITacSetup
    {
        bool Install(object tafSite, object initData);
        void Uninstall();
    }

    /// <summary>Called by the framework before ITacSetup.Install.</summary>
    public interface ITacSetupPrePhase
    {
        bool Install(object tafSite, object initData);
    }

    /// <summary>Callbacks the dialog site makes when it opens or closes the dialog.</summary>
    public interface ITacDialog
    {
        void OpenDialog();
        void CloseDialog(out object dialogResultObject);
    }

    public enum TacContainerType
    {
        Normal
    }

    /// <summary>Marks a class as an application control and names the kind of container it is shown in.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TacAttribute : Attribute
    {
        public TacAttribute(TacContainerType type)
        {
            ContainerType = type;
        }

        public TacContainerType ContainerType { get; }
    }
}
