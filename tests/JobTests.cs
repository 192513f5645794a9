/*
 * Runs each operation of the login scope, project center, project and elevation wrappers against
 * one running service process, which xUnit's IClassFixture shares across every test of the class
 * through a single LoginFixture. The constructor opens the project center of the first login info,
 * and most tests then build their own projects through Import and check a successful call. Most
 * tests also check the ApiException or Exception raised for an unknown id, an info of another
 * object, a stale version or missing arguments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Telmelia.Lk.Api.Core;
using Telmelia.Lk.Api.Service.DC;
using Telmelia.Lk.Api.Ui;
using Xunit;

namespace Telmelia.Lk.Api.Tests
{
    /// <summary>
    /// Each job of the *Ui classes, from ServiceProxy.Login through the stand-in service.
    /// </summary>
    public class JobTests : IClassFixture<LoginFixture>
    {
        #region Fields

        /// <summary>
        /// Both are set once from the shared fixture, so every test works inside the same login and
        /// the same project center.
        /// </summary>
        private readonly LoginScopeUi _loginScope;
        private readonly ProjectCenterUi _projectCenter;

        #endregion

        #region Constructors

        public JobTests(LoginFixture login)
        {
            _loginScope = login.LoginScope;
            // Infos must hold at least one entry, or the constructor throws and every test of the
            // class fails; LoginScopeRunsProgramsAndOpensItsProjectCenter expects this first entry
            // to be named Projects.
            _projectCenter = _loginScope.GetProjectCenter(_loginScope.Infos[0]);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Imports a project whose lines name its elevations; a leading '-' marks a deleted one.
        /// </summary>
        private ProjectUi Import(params string[] lines)
        {
            // The first line is the project's name and each later line is an elevation:
            // Import("Imported", "A", "-B") sends "Imported\nA\n-B", which
            // ImportReadsTheProjectAndItsElevations expects to come back as project Imported with
            // A not deleted and B deleted.
            var content = new MemoryStream(Encoding.UTF8.GetBytes(string.Join("\n", lines)));
            // Import returns the new project's info, which GetProject then opens as a ProjectUi
            // under this project center.
            return _projectCenter.GetProject(_projectCenter.Import(ProjectCenterImportType.Lk, content));
        }

        #endregion

        #region LoginScopeUi

        [Fact]
        public void LoginScopeRunsProgramsAndOpensItsProjectCenter()
        {
            // Program 2 is accepted, while program 7 is refused with a message that names its id.
            Assert.Equal(OperationStatus.Ok, _loginScope.RunProgram(2));
            var refusal = Assert.Throws<ApiException>(() => _loginScope.RunProgram(7));
            Assert.Contains("Login program 7 does not exist", refusal.Message);

            Assert.Equal("Projects", ((ProjectCenterInfo)_projectCenter.CoreInfo).Name);
            // The project directory is the Projects folder inside the installation that the
            // fixture started the service from.
            Assert.Equal(Path.Combine(Service.Installation, "Projects"), _projectCenter.ProjectDirectoryInfo.Path);
        }

        [Fact]
        public void AnInfoOfAnotherObjectIsRefused()
        {
            // An elevation info of the first project is refused by the second, and a ProjectInfo
            // built by hand with only a matching Name is refused too, so a name alone does not
            // make an info the service knows.
            var first = Import("First", "A");
            var second = Import("Second", "B");
            Assert.Throws<ApiException>(() => second.GetElevation(first.Infos[0]));
            Assert.Throws<ApiException>(() => _projectCenter.GetProject(new ProjectInfo { Name = "First" }));
        }

        #endregion

        #region ProjectCenterUi

        [Fact]
        public void ProjectCenterCreatesSelectsAndOpensProjects()
        {
            // SelectLkProject is expected to return the project that was just created, matched by
            // GUID, without adding another entry to Infos.
            var created = _projectCenter.CreateLkProject();
            var count = _projectCenter.Infos.Count;
            var selected = _projectCenter.SelectLkProject();
            Assert.Equal(created.LkProjectGuid, selected.LkProjectGuid);
            Assert.Equal(count, _projectCenter.Infos.Count);
            Assert.Contains(_projectCenter.Infos, info => info.LkProjectGuid == created.LkProjectGuid);

            var project = _projectCenter.GetProject(selected);
            // Assert.Same requires GetProject to keep the very info object it was given as
            // CoreInfo, and the project center itself as Parent.
            Assert.Same(selected, project.CoreInfo);
            Assert.Same(_projectCenter, project.Parent);
        }

        [Fact]
        public void ImportReadsTheProjectAndItsElevations()
        {
            var project = Import("Imported", "A", "-B");
            Assert.Equal("Imported", ((ProjectInfo)project.CoreInfo).Name);
            // Elevations keep the order of the imported lines; the leading '-' is dropped from the
            // name and turns into Deleted = True.
            Assert.Equal(new[] { "A:False", "B:True" }, project.Infos.Select(info => info.Name + ":" + info.Deleted));

            // An Acg import of an empty stream is refused before any project is made.
            var refusal = Assert.Throws<ApiException>(() => _projectCenter.Import(ProjectCenterImportType.Acg, new MemoryStream()));
            Assert.Contains("The content is empty", refusal.Message);
        }

        #endregion

        #region ProjectUi

        [Fact]
        public void ProjectCreatesOpensAndRestoresElevations()
        {
            var project = Import("Restore", "-Deleted");
            var created = project.CreateLkElevation("Window", new ElementType(1));
            Assert.Equal("Window", created.Name);
            Assert.Equal(created.LkVersionGuid, project.GetElevation(created).CoreInfo.LkVersionGuid);

            // Infos[0] is the elevation imported as "-Deleted". Restoring it again after it is no
            // longer deleted must fail, and Assert.Throws matches the exact type Exception, not a
            // subtype of it.
            var restored = project.RestoreElevation(project.Infos[0]);
            Assert.False(restored.Deleted);
            Assert.Throws<Exception>(() => project.RestoreElevation(restored));
        }

        [Fact]
        public void ProjectCopiesElevationsWithTheCopyOperation()
        {
            var source = Import("Source", "A");
            var project = Import("Target");
            // The copy lands in the target project under the given name, with that project as its
            // Parent.
            var copy = project.CopyElevationFrom(source.Infos[0], "Copy of A");
            Assert.Equal("Copy of A", copy.Name);
            Assert.Same(project, copy.Parent);

            // Single requires the service to offer exactly one basic operation for elevation A.
            var operation = project.GetBasicOperations(source.Infos[0]).Single();
            Assert.Equal(BasicOperationMode.Copy, operation.Mode);
            // The "name" entry names the new copy, which is appended after the copy made above, so
            // Infos reads "Copy of A", then "Second copy".
            var executed = project.ExecuteBasicOperation(source.Infos[0], operation, new Dictionary<string, object> { { "name", "Second copy" } });
            Assert.Equal(new[] { "Copy of A", "Second copy" }, project.Infos.Select(info => info.Name));
            Assert.Equal("Second copy", executed.Name);

            // A missing "name", a "name" that is not a string, and a null source info are each
            // refused.
            Assert.Throws<ApiException>(() => project.ExecuteBasicOperation(source.Infos[0], operation, new Dictionary<string, object>()));
            Assert.Throws<ApiException>(() => project.ExecuteBasicOperation(source.Infos[0], operation, new Dictionary<string, object> { { "name", 1 } }));
            Assert.Throws<ApiException>(() => project.ExecuteBasicOperation(null, operation, null));
        }

        [Fact]
        public void ProjectReportsRunsProgramsAndExportsCncFiles()
        {
            var project = Import("Report", "A", "B");
            var other = Import("Other", "C");
            // Reporting the project's own elevations with a "copies" parameter succeeds, while
            // elevations of another project are refused with a message naming the project Report.
            project.Report(new ReportItem(1), project.Infos.ToList<ICoreInfoReportable>(), new Dictionary<string, string> { { "copies", "2" } });
            var refusal = Assert.Throws<Exception>(() => project.Report(new ReportItem(1), other.Infos.ToList<ICoreInfoReportable>(), null));
            Assert.Contains("does not exist in Report", refusal.Message);

            var programs = project.GetRunnablePrograms();
            // The runnable programs come back as ids 1 and 2 in that order, so programs[1] is the
            // program with id 2.
            Assert.Equal(new[] { 1, 2 }, programs.Select(program => program.Id));
            Assert.Equal(OperationStatus.Ok, project.RunProgram(programs[1], new Dictionary<string, object> { { "quiet", true } }));

            // Exporting CNC files works for the project's own elevations and is refused for those
            // of another project.
            project.ExportCncFiles(project.Infos.ToList());
            Assert.Throws<ApiException>(() => project.ExportCncFiles(other.Infos.ToList()));
        }

        #endregion

        #region ElevationUi

        [Fact]
        public void ElevationEditsGiveItANewVersion()
        {
            var project = Import("Edit", "A");
            var before = project.Infos[0];
            // An edit keeps the elevation's GUID but gives it a new version GUID.
            var edited = project.GetElevation(before).Edit(new ElevationEditMode(1));
            Assert.Equal(before.LkElevationGuid, edited.LkElevationGuid);
            Assert.NotEqual(before.LkVersionGuid, edited.LkVersionGuid);

            // Result blocks until the task ends. The edit through the older `edited` info must
            // then fail, because editedAsync has since replaced that version.
            var editedAsync = project.GetElevation(edited).EditAsync(new ElevationEditMode(2)).Result;
            Assert.NotEqual(edited.LkVersionGuid, editedAsync.LkVersionGuid);
            Assert.Throws<Exception>(() => project.GetElevation(edited).Edit(new ElevationEditMode(1)));
        }

        [Fact]
        public void ElevationCreatesAndDeletesInstances()
        {
            var project = Import("Instances", "A");
            var elevation = project.GetElevation(project.Infos[0]);
            // Instances are listed in the order they were created.
            var first = elevation.CreateElevationInstance();
            var second = elevation.CreateElevationInstance();
            Assert.Equal(new[] { first.LkElevationInstanceGuid, second.LkElevationInstanceGuid }, elevation.Infos.Select(info => info.LkElevationInstanceGuid));

            // Deleting an instance leaves only the other one, and deleting the same instance again
            // throws an Exception saying it does not exist.
            elevation.DeleteElevationInstance(first);
            Assert.Equal(second.LkElevationInstanceGuid, elevation.Infos.Single().LkElevationInstanceGuid);
            var refusal = Assert.Throws<Exception>(() => elevation.DeleteElevationInstance(first));
            Assert.Contains("does not exist", refusal.Message);
        }

        #endregion
    }
}
