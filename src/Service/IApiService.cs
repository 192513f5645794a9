/*
 * Declares the WCF contract between the client objects and the service, grouped by the level of
 * object a call acts on: login scope, project center, project and elevation. Every request type
 * except LoginRequestBase derives from BaseMethodRequest, so the call names its target object by
 * CoreObjectId. Every answer is a BaseResponse whose Success and ErrorMessage report a refusal.
 * Calls that open an object return its NewCoreObjectId, and calls that run an operation return an
 * OperationResponse with its status and a guid.
 */
using System.ServiceModel;
using System.Threading.Tasks;
using Telmelia.Lk.Api.Service.DC;
using Telmelia.Lk.Api.Service.MC.Requests;
using Telmelia.Lk.Api.Service.MC.Responses;

namespace Telmelia.Lk.Api.Service.SC
{
    /// <summary>
    /// The calls that the API service answers over its named pipe.
    /// </summary>
    [ServiceContract]
    public interface IApiService
    {
        #region Service

        [OperationContract] BaseResponse Ping();
        /// <summary>
        /// Ping, Shutdown and Login are the only calls here that carry no object id.
        /// </summary>
        [OperationContract] BaseResponse Shutdown();
        [OperationContract] CoreObjectResponse Login(LoginRequestBase request);

        #endregion

        #region Login Scope

        [OperationContract] OperationResponse RunLoginProgram(RunLoginProgramRequest request);
        [OperationContract] InfosResponse<ProjectCenterInfo> GetProjectCenterInfos(BaseMethodRequest request);
        [OperationContract] ProjectCenterResponse OpenProjectCenter(OpenProjectCenterRequest request);

        #endregion

        #region Project Center

        [OperationContract] InfosResponse<ProjectInfo> GetProjectInfos(BaseMethodRequest request);
        /// <summary>
        /// Only GetProject opens a project as an object; CreateProject and SelectProject answer
        /// with just an OperationResponse.
        /// </summary>
        [OperationContract] CoreObjectResponse GetProject(ProjectCenterCoreObjectRequest request);
        [OperationContract] OperationResponse CreateProject(NewProjectRequest request);
        [OperationContract] OperationResponse SelectProject(BaseMethodRequest request);
        [OperationContract] OperationResponse ImportProject(ImportProjectRequest request);

        #endregion

        #region Project

        [OperationContract] InfosResponse<ElevationInfo> GetElevationInfos(BaseMethodRequest request);
        [OperationContract] CoreObjectResponse OpenElevation(OpenElevationRequest request);
        [OperationContract] BaseResponse Report(ReportRequest request);
        [OperationContract] InfosResponse<ProjectRunnableInfo> GetProjectRunnables(BaseMethodRequest request);
        [OperationContract] OperationResponse RunProjectProgram(RunProgramRequest request);
        [OperationContract] BaseResponse RestoreElevation(RestoreRequest request);
        [OperationContract] OperationResponse CreateElevation(NewElevationRequest request);
        [OperationContract] OperationResponse CopyElevation(CopyElevationRequest request);
        [OperationContract] BaseResponse ExportCncFiles(ExportCncFilesRequest request);

        #endregion

        #region Elevation

        [OperationContract] EditElevationResponse EditElevation(EditElevationRequest request);
        [OperationContract] InfosResponse<ElevationInstanceInfo> GetElevationInstanceInfos(BaseMethodRequest request);
        [OperationContract] OperationResponse CreateElevationInstance(CreateElevationInstanceRequest request);
        [OperationContract] BaseResponse DeleteElevationInstance(DeleteElevationInstanceRequest request);

        #endregion
    }

    /// <summary>
    /// Calls that run a blocking operation of the service on a task.
    /// </summary>
    public static class ApiServiceExtensions
    {
        /// <summary>
        /// Task.Run makes the EditElevation call on a pool thread, so the caller's thread stays
        /// free. An exception from the call is rethrown when the task is awaited.
        /// </summary>
        public static Task<EditElevationResponse> EditElevationNonBlockingAsync(this IApiService apiService, EditElevationRequest request)
        {
            return Task.Run(() => apiService.EditElevation(request));
        }
    }
}
