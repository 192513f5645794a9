/*
 * Represents a logged-in session, the root of the object tree: it has no parent and no info, and
 * its children, the project centers, are listed through GetProjectCenterInfos under the session's
 * id. Opening a center sends the session id, the center's guid and a path to OpenProjectCenter. A
 * refusal becomes an ApiException; otherwise the new object id and the returned project directory
 * go to a subclass that builds the object.
 */
using System;
using Telmelia.Lk.Api.Service.DC;
using Telmelia.Lk.Api.Service.MC.Requests;
using Telmelia.Lk.Api.Service.MC.Responses;
using Telmelia.Lk.Api.Service.SC;

namespace Telmelia.Lk.Api.Core
{
    /// <summary>
    /// A logged-in session on the service; its children are the project centers.
    /// </summary>
    public abstract class LoginScope : CoreObject<ProjectCenterInfo>
    {
        #region Constructors

        protected LoginScope(IApiService apiService, Guid coreObjectId)
            : base(apiService, coreObjectId, null, null)
        {
        }

        #endregion

        #region Children

        protected override InfosResponse<ProjectCenterInfo> LoadInfos(BaseMethodRequest request)
        {
            return _apiService.GetProjectCenterInfos(request);
        }

        /// <summary>
        /// Opens the project center on the service under the given path, then builds its object.
        /// </summary>
        protected CoreObjectBase CreateNewChildWithPath(ICoreInfo coreInfo, string path)
        {
            // An info of another type throws InvalidCastException here, and unlike
            // GetChildCoreObject, nothing here checks that this session listed the info.
            var projectCenterInfo = (ProjectCenterInfo)coreInfo;
            var response = _apiService.OpenProjectCenter(new OpenProjectCenterRequest { CoreObjectId = CoreObjectId, LkGuid = projectCenterInfo.LkProjectCenterGuid, Path = path });
            if (!response.Success)
            {
                throw new ApiException(string.Format("Opening project center failed: {0}", response.ErrorMessage));
            }

            return GetProjectCenterObject(response.NewCoreObjectId, projectCenterInfo, response.ProjectDirectoryInfo);
        }

        protected abstract CoreObjectBase GetProjectCenterObject(Guid newCoreObjectId, ProjectCenterInfo projectCenterInfo, ProjectDirectoryInfo projectDirectoryInfo);

        #endregion
    }
}
