// Stand-in for the robot controller's communication layer (Dcl): the controller's file system, which is a folder on
// this machine (VirtualController.FileRoot). A "ctrl:" or "/" path maps into that folder.
using System;
using System.IO;
using VC = DRAVEVIO.Robotics.Dcl.VirtualController;

namespace DRAVEVIO.Robotics.Dcl
{
    public class FileSystem : IDisposable
    {
        public FileSystem()
        {
            Directory.CreateDirectory(VC.FileRoot);
        }

        /// <summary>The controller's current directory: its root.</summary>
        public string CurrentDirectory
        {
            get { return "/"; }
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(Map(path));
        }

        public bool FileInfoExist(string directory, string fileName)
        {
            return File.Exists(Path.Combine(Map(directory), fileName));
        }

        /// <summary>
        /// Copies a local file to the controller. GeneralException 0xC004A004 when the target exists, 0xC0040605 when
        /// it is read-only or cannot be written.
        /// </summary>
        public void SaveFile(string localFile, string controllerFile)
        {
            VC.Report("SaveFile " + localFile + " " + controllerFile);
            string target = Map(controllerFile);
            if (File.Exists(target))
            {
                if ((File.GetAttributes(target) & FileAttributes.ReadOnly) != 0)
                {
                    throw new GeneralException("The file is read-only: " + controllerFile, VC.ErrReadOnlyFile);
                }
                throw new GeneralException("The file already exists: " + controllerFile, VC.ErrFileExists);
            }
            try
            {
                File.Copy(localFile, target);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new GeneralException(ex.Message, VC.ErrReadOnlyFile);
            }
            catch (IOException ex)
            {
                throw new GeneralException(ex.Message, VC.ErrFailed);
            }
        }

        public void Dispose()
        {
        }

        /// <summary>The folder on this machine for a controller path ("ctrl:/a/b", "/a/b" or "a/b").</summary>
        private static string Map(string path)
        {
            string relative = path ?? string.Empty;
            if (relative.StartsWith("ctrl:", StringComparison.OrdinalIgnoreCase))
            {
                relative = relative.Substring("ctrl:".Length);
            }
            relative = relative.Replace('\\', '/').Trim('/');
            return relative.Length == 0
                ? VC.FileRoot
                : Path.Combine(VC.FileRoot, relative.Replace('/', Path.DirectorySeparatorChar));
        }
    }
}
