/*
 * Represents an opened project center whose children are its projects, listed through
 * GetProjectInfos under the center's own id. It also keeps the project directory that the service
 * returned when the center was opened. GetProjectFromLkGuid searches the cached infos, so its
 * first call loads them, and a project added on the service later is found only after
 * RefreshInfos.
 */
using System;
using System.Linq;
using Telmelia.Lk.Api.Service.DC;
using Telmelia.Lk.Api.Service.MC.Requests;
using Telmelia.Lk.Api.Service.MC.Responses;
using Telmelia.Lk.Api.Service.SC;

namespace Telmelia.Lk.Api.Core
{
    /// <summary>
    /// An opened project center; its children are the projects of its directory.
    /// </summary>
    public abstract class ProjectCenter : CoreObject<ProjectInfo>
    {
        #region Constructors

        protected ProjectCenter(IApiService apiService, Guid coreObjectId, LoginScope parent, ProjectCenterInfo coreInfo, ProjectDirectoryInfo projectDirectoryInfo)
            : base(apiService, coreObjectId, parent, coreInfo)
        {
            // The directory comes from the OpenProjectCenter response and is kept as it was passed
            // in.
            ProjectDirectoryInfo = projectDirectoryInfo;
        }

        #endregion

        #region Properties

        public ProjectDirectoryInfo ProjectDirectoryInfo { get; private set; }

        #endregion

        #region Children

        protected override InfosResponse<ProjectInfo> LoadInfos(BaseMethodRequest request)
        {
            return _apiService.GetProjectInfos(request);
        }

        /// <summary>
        /// The listed project with this guid, or null.
        /// </summary>
        public ProjectInfo GetProjectFromLkGuid(Guid lkGuid)
        {
            return Infos.FirstOrDefault(info => info.LkProjectGuid == lkGuid);
        }

        #endregion
    }
}
