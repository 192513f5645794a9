// Stand-in for the Lk application's API service: keeps login scopes, one project center, projects,
// elevations and elevation instances in memory; its dialogs act on the request as given and end Ok,
// but selecting a project where there is none ends Cancel.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Telmelia.Lk.Api.Service.DC;
using Telmelia.Lk.Api.Service.MC.Requests;
using Telmelia.Lk.Api.Service.MC.Responses;
using Telmelia.Lk.Api.Service.SC;

namespace Telmelia.Lk.Api.Service.UiHost
{
    /// <summary>
    /// Answers every call from the objects in memory; a call on an unknown id, guid or name is
    /// refused with Success = false and the reason.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class ApiService : IApiService
    {
        #region Model

        private class ProjectData
        {
            public ProjectInfo Info;
            public List<ElevationData> Elevations = new List<ElevationData>();
        }

        private class ElevationData
        {
            public ElevationInfo Info;
            public List<ElevationInstanceInfo> Instances = new List<ElevationInstanceInfo>();
        }

        private class Refusal : Exception
        {
            public Refusal(string message) : base(message)
            {
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Login programs, report types, element types and edit modes are numbered 1 and 2.
        /// </summary>
        private const int KnownIds = 2;

        private readonly Dictionary<Guid, object> _coreObjects = new Dictionary<Guid, object>();
        private readonly List<ProjectData> _projects = new List<ProjectData>();
        private readonly ProjectCenterInfo _projectCenter = new ProjectCenterInfo { LkProjectCenterGuid = Guid.NewGuid(), Name = "Projects" };
        private readonly List<ProjectRunnableInfo> _projectPrograms = new List<ProjectRunnableInfo>
        {
            new ProjectRunnableInfo { Id = 1, Name = "Calculation" },
            new ProjectRunnableInfo { Id = 2, Name = "Parts list" }
        };
        private readonly string _projectDirectory;

        public readonly ManualResetEvent Stopping = new ManualResetEvent(false);

        #endregion

        #region Constructors

        public ApiService(string installationPath)
        {
            _projectDirectory = Path.Combine(installationPath, "Projects");
        }

        #endregion

        #region Service

        public BaseResponse Ping()
        {
            return Answer(() => new BaseResponse());
        }

        public BaseResponse Shutdown()
        {
            Stopping.Set();
            return Answer(() => new BaseResponse());
        }

        public CoreObjectResponse Login(LoginRequestBase request)
        {
            return Answer(() =>
            {
                if (string.IsNullOrEmpty(request.ProgramMode) || request.UiHandle == 0)
                {
                    throw new Refusal("A program mode and a window are required.");
                }

                return new CoreObjectResponse { NewCoreObjectId = Open(request) };
            });
        }

        #endregion

        #region Login Scope

        public OperationResponse RunLoginProgram(RunLoginProgramRequest request)
        {
            return Answer(() =>
            {
                Get<LoginRequestBase>(request.CoreObjectId);
                CheckId("Login program", request.ProgramType);
                return new OperationResponse();
            });
        }

        public InfosResponse<ProjectCenterInfo> GetProjectCenterInfos(BaseMethodRequest request)
        {
            return Answer(() =>
            {
                Get<LoginRequestBase>(request.CoreObjectId);
                return new InfosResponse<ProjectCenterInfo> { Infos = new List<ProjectCenterInfo> { _projectCenter } };
            });
        }

        public ProjectCenterResponse OpenProjectCenter(OpenProjectCenterRequest request)
        {
            return Answer(() =>
            {
                Get<LoginRequestBase>(request.CoreObjectId);
                if (request.LkGuid != _projectCenter.LkProjectCenterGuid)
                {
                    throw new Refusal(string.Format("Project center {0} does not exist.", request.LkGuid));
                }

                return new ProjectCenterResponse
                {
                    NewCoreObjectId = Open(_projectCenter),
                    ProjectDirectoryInfo = new ProjectDirectoryInfo { Path = Path.Combine(_projectDirectory, request.Path ?? string.Empty) }
                };
            });
        }

        #endregion

        #region Project Center

        public InfosResponse<ProjectInfo> GetProjectInfos(BaseMethodRequest request)
        {
            return Answer(() =>
            {
                Get<ProjectCenterInfo>(request.CoreObjectId);
                return new InfosResponse<ProjectInfo> { Infos = _projects.Select(project => project.Info).ToList() };
            });
        }

        public CoreObjectResponse GetProject(ProjectCenterCoreObjectRequest request)
        {
            return Answer(() =>
            {
                Get<ProjectCenterInfo>(request.CoreObjectId);
                var project = FindProject(request.LkProjectGuid);
                if (project.Info.Name != request.Name)
                {
                    throw new Refusal(string.Format("Project {0} is not named {1}.", request.LkProjectGuid, request.Name));
                }

                return new CoreObjectResponse { NewCoreObjectId = Open(project) };
            });
        }

        /// <summary>
        /// The new project dialog: it creates the next numbered project.
        /// </summary>
        public OperationResponse CreateProject(NewProjectRequest request)
        {
            return Answer(() =>
            {
                Get<ProjectCenterInfo>(request.CoreObjectId);
                return new OperationResponse { LkGuid = AddProject("Project " + (_projects.Count + 1)).Info.LkProjectGuid };
            });
        }

        /// <summary>
        /// The select project dialog: the newest project is chosen; with none it ends Cancel.
        /// </summary>
        public OperationResponse SelectProject(BaseMethodRequest request)
        {
            return Answer(() =>
            {
                Get<ProjectCenterInfo>(request.CoreObjectId);
                var newest = _projects.LastOrDefault();
                return newest == null
                    ? new OperationResponse { OperationStatus = OperationStatus.Cancel }
                    : new OperationResponse { LkGuid = newest.Info.LkProjectGuid };
            });
        }

        /// <summary>
        /// The content's first line names the project, each further line an elevation; a leading
        /// '-' marks an elevation that is already deleted.
        /// </summary>
        public OperationResponse ImportProject(ImportProjectRequest request)
        {
            return Answer(() =>
            {
                Get<ProjectCenterInfo>(request.CoreObjectId);
                var lines = new StreamReader(request.Content).ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                if (lines.Length == 0)
                {
                    throw new Refusal("The content is empty.");
                }

                var project = AddProject(lines[0]);
                foreach (var line in lines.Skip(1))
                {
                    AddElevation(project, line.TrimStart('-'), line.StartsWith("-"));
                }

                return new OperationResponse { LkGuid = project.Info.LkProjectGuid };
            });
        }

        #endregion

        #region Project

        public InfosResponse<ElevationInfo> GetElevationInfos(BaseMethodRequest request)
        {
            return Answer(() => new InfosResponse<ElevationInfo> { Infos = Get<ProjectData>(request.CoreObjectId).Elevations.Select(elevation => elevation.Info).ToList() });
        }

        public CoreObjectResponse OpenElevation(OpenElevationRequest request)
        {
            return Answer(() => new CoreObjectResponse { NewCoreObjectId = Open(FindElevation(Get<ProjectData>(request.CoreObjectId), request.LkGuid)) });
        }

        public BaseResponse Report(ReportRequest request)
        {
            return Answer(() =>
            {
                var project = Get<ProjectData>(request.CoreObjectId);
                CheckId("Report type", request.ReportType);
                request.ReportItemsLkGuid.ForEach(lkGuid => FindElevation(project, lkGuid));
                return new BaseResponse();
            });
        }

        public InfosResponse<ProjectRunnableInfo> GetProjectRunnables(BaseMethodRequest request)
        {
            return Answer(() =>
            {
                Get<ProjectData>(request.CoreObjectId);
                return new InfosResponse<ProjectRunnableInfo> { Infos = _projectPrograms };
            });
        }

        public OperationResponse RunProjectProgram(RunProgramRequest request)
        {
            return Answer(() =>
            {
                Get<ProjectData>(request.CoreObjectId);
                if (!_projectPrograms.Any(program => program.Id == request.ProgramType))
                {
                    throw new Refusal(string.Format("Program {0} does not exist.", request.ProgramType));
                }

                return new OperationResponse();
            });
        }

        public BaseResponse RestoreElevation(RestoreRequest request)
        {
            return Answer(() =>
            {
                FindElevation(Get<ProjectData>(request.CoreObjectId), request.LKGuid).Info.Deleted = false;
                return new BaseResponse();
            });
        }

        public OperationResponse CreateElevation(NewElevationRequest request)
        {
            return Answer(() =>
            {
                var project = Get<ProjectData>(request.CoreObjectId);
                CheckId("Element type", request.ElementTypeId);
                return new OperationResponse { LkGuid = AddElevation(project, request.ElevationName, false) };
            });
        }

        public OperationResponse CopyElevation(CopyElevationRequest request)
        {
            return Answer(() =>
            {
                var project = Get<ProjectData>(request.CoreObjectId);
                FindElevation(FindProject(request.SourceProjectGuid), request.SourceElevationGuid);
                return new OperationResponse { LkGuid = AddElevation(project, request.ElevationName, false) };
            });
        }

        public BaseResponse ExportCncFiles(ExportCncFilesRequest request)
        {
            return Answer(() =>
            {
                var project = Get<ProjectData>(request.CoreObjectId);
                request.ElevationGuids.ForEach(lkGuid => FindElevation(project, lkGuid));
                return new BaseResponse();
            });
        }

        #endregion

        #region Elevation

        /// <summary>
        /// The edit dialog: it gives the elevation a new version guid.
        /// </summary>
        public EditElevationResponse EditElevation(EditElevationRequest request)
        {
            return Answer(() =>
            {
                var elevation = Get<ElevationData>(request.CoreObjectId).Info;
                if (elevation.LkElevationGuid != request.ElevationGuid || elevation.LkVersionGuid != request.ElevationVersionGuid)
                {
                    throw new Refusal(string.Format("Elevation {0} in version {1} is not open here.", request.ElevationGuid, request.ElevationVersionGuid));
                }

                CheckId("Edit mode", request.EditModeId);
                elevation.LkVersionGuid = Guid.NewGuid();
                return new EditElevationResponse { LkGuid = elevation.LkVersionGuid };
            });
        }

        public InfosResponse<ElevationInstanceInfo> GetElevationInstanceInfos(BaseMethodRequest request)
        {
            return Answer(() => new InfosResponse<ElevationInstanceInfo> { Infos = Get<ElevationData>(request.CoreObjectId).Instances });
        }

        public OperationResponse CreateElevationInstance(CreateElevationInstanceRequest request)
        {
            return Answer(() =>
            {
                var instance = new ElevationInstanceInfo { LkElevationInstanceGuid = Guid.NewGuid() };
                Get<ElevationData>(request.CoreObjectId).Instances.Add(instance);
                return new OperationResponse { LkGuid = instance.LkElevationInstanceGuid };
            });
        }

        public BaseResponse DeleteElevationInstance(DeleteElevationInstanceRequest request)
        {
            return Answer(() =>
            {
                if (Get<ElevationData>(request.CoreObjectId).Instances.RemoveAll(instance => instance.LkElevationInstanceGuid == request.ElevationInstanceGuid) == 0)
                {
                    throw new Refusal(string.Format("Elevation instance {0} does not exist.", request.ElevationInstanceGuid));
                }

                return new BaseResponse();
            });
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Runs the call; a refusal becomes Success = false with its reason.
        /// </summary>
        private static TResponse Answer<TResponse>(Func<TResponse> call) where TResponse : BaseResponse, new()
        {
            try
            {
                var response = call();
                response.Success = true;
                return response;
            }
            catch (Refusal refusal)
            {
                return new TResponse { ErrorMessage = refusal.Message };
            }
        }

        private Guid Open(object coreObject)
        {
            var coreObjectId = Guid.NewGuid();
            _coreObjects[coreObjectId] = coreObject;
            return coreObjectId;
        }

        private T Get<T>(Guid coreObjectId) where T : class
        {
            object coreObject;
            _coreObjects.TryGetValue(coreObjectId, out coreObject);
            if (!(coreObject is T))
            {
                throw new Refusal(string.Format("Core object {0} is not a {1}.", coreObjectId, typeof(T).Name));
            }

            return (T)coreObject;
        }

        private static void CheckId(string what, int id)
        {
            if (id < 1 || id > KnownIds)
            {
                throw new Refusal(string.Format("{0} {1} does not exist.", what, id));
            }
        }

        private ProjectData FindProject(Guid lkGuid)
        {
            var project = _projects.FirstOrDefault(candidate => candidate.Info.LkProjectGuid == lkGuid);
            if (project == null)
            {
                throw new Refusal(string.Format("Project {0} does not exist.", lkGuid));
            }

            return project;
        }

        private static ElevationData FindElevation(ProjectData project, Guid lkGuid)
        {
            var elevation = project.Elevations.FirstOrDefault(candidate => candidate.Info.LkElevationGuid == lkGuid);
            if (elevation == null)
            {
                throw new Refusal(string.Format("Elevation {0} does not exist in {1}.", lkGuid, project.Info.Name));
            }

            return elevation;
        }

        private ProjectData AddProject(string name)
        {
            var project = new ProjectData { Info = new ProjectInfo { LkProjectGuid = Guid.NewGuid(), Name = name } };
            _projects.Add(project);
            return project;
        }

        private static Guid AddElevation(ProjectData project, string name, bool deleted)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new Refusal("An elevation needs a name.");
            }

            var info = new ElevationInfo { LkElevationGuid = Guid.NewGuid(), LkVersionGuid = Guid.NewGuid(), Name = name, Deleted = deleted };
            project.Elevations.Add(new ElevationData { Info = info });
            return info.LkElevationGuid;
        }

        #endregion
    }
}
