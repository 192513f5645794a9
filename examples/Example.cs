/*
 * Runs one whole session against the service of an installation folder. It starts the service
 * through a proxy and logs in with the window handle of a form that is never shown. It then prints
 * the project centers, creates a project and an elevation in the first center, edits the elevation
 * and prints the project and the edited version guid. The nested using blocks dispose the proxy
 * first and then the form, before the last line is printed.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Telmelia.Lk.Api.Core;
using Telmelia.Lk.Api.Ui;

namespace Telmelia.Lk.Api.Example
{
    /// <summary>
    /// Starts the service of an installation folder (by default the stand-in's from the build),
    /// logs in, creates a project with an elevation, edits it and shuts the service down.
    /// </summary>
    public static class Example
    {
        public static void Main(string[] args)
        {
            // Without an argument, the path goes four folders up from the executable's directory
            // and then into build/install.
            var installationPath = args.Length > 0 ? args[0] : Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../build/install"));
            Console.WriteLine("Service runs from: " + new ServiceRunTimeStarter(installationPath).ServicePath);

            using (var form = new Form())
            using (var proxy = new ServiceProxy(installationPath))
            {
                proxy.Start();
                var loginScope = proxy.Login("Standard", form.Handle.ToInt64());
                foreach (var info in loginScope.Infos)
                {
                    Console.WriteLine("Project center: " + info.Name);
                }

                // Infos[0] throws if the login lists no project center.
                var projectCenter = loginScope.GetProjectCenter(loginScope.Infos[0]);
                var projectInfo = projectCenter.CreateLkProject();
                var project = projectCenter.GetProject(projectInfo);
                var elevationInfo = project.CreateLkElevation("Window 1", new ElementType(1));
                var edited = project.GetElevation(elevationInfo).Edit(new ElevationEditMode(1));
                Console.WriteLine("Project: {0} ({1})", projectInfo.Name, projectInfo.LkProjectGuid);
                Console.WriteLine("Elevation: {0}, version {1} after edit", edited.Name, edited.LkVersionGuid);
            }

            Console.WriteLine("Service stopped.");
        }
    }
}
