// Stand-in for the robot controller's communication layer (Dcl.SystemInfo): the installed software. The base module
// is named after the system and holds the options of the `option` console lines.
using VC = DRAVEVIO.Robotics.Dcl.VirtualController;

namespace DRAVEVIO.Robotics.Dcl.SystemInfo
{
    public static class SystemInfo
    {
        /// <summary>The virtual controller's texts are not translated, so there is nothing to do.</summary>
        public static void Init(string language)
        {
        }

        /// <summary>The base module (named after the system, with every option); there are no add-on modules.</summary>
        public static void GetInstalledModules(ModuleType type, out Module[] modules)
        {
            modules = type == ModuleType.BaseModule
                ? new Module[] { new Module(VC.SystemName, Options()) }
                : new Module[0];
        }

        /// <summary>The virtual controller installs every option in its base module, so there are no additional ones.</summary>
        public static void GetInstalledOptions(OptionType type, out Option[] options)
        {
            options = new Option[0];
        }

        private static Option[] Options()
        {
            lock (VC.Sync)
            {
                return VC.Options.ConvertAll(name => new Option(name)).ToArray();
            }
        }
    }

    public enum ModuleType
    {
        BaseModule,
        AddOnModule
    }

    public enum OptionType
    {
        AdditionalOption
    }

    public class Module
    {
        internal Module(string name, Option[] options)
        {
            Name = name;
            Options = options;
        }

        public string Name { get; }

        /// <summary>The licence key; the virtual controller has none.</summary>
        public string Key
        {
            get { return string.Empty; }
        }

        public Option[] Options { get; }
    }

    public class Option
    {
        internal Option(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>The licence key; the virtual controller has none.</summary>
        public string Key
        {
            get { return string.Empty; }
        }

        public Option[] SubOptions
        {
            get { return new Option[0]; }
        }
    }
}
