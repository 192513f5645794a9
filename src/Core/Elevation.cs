/*
 * Represents an opened elevation whose children, its instances, are listed through the service's
 * GetElevationInstanceInfos under this elevation's id. Instances are never opened as objects:
 * CreateNewChild refuses every info, so GetChildCoreObject throws even for an instance this
 * elevation listed. Creating and deleting instances are left to subclasses. CoreInfo casts the
 * base info back to ElevationInfo, which the constructor's parameter type ensures.
 */
using System;
using Telmelia.Lk.Api.Service.DC;
using Telmelia.Lk.Api.Service.MC.Requests;
using Telmelia.Lk.Api.Service.MC.Responses;
using Telmelia.Lk.Api.Service.SC;

namespace Telmelia.Lk.Api.Core
{
    /// <summary>
    /// An opened elevation; it lists its instances, which are not opened as objects of their own.
    /// </summary>
    public abstract class Elevation : CoreObject<ElevationInstanceInfo>
    {
        #region Constructors

        protected Elevation(IApiService apiService, Guid coreObjectId, Project parent, ElevationInfo coreInfo)
            : base(apiService, coreObjectId, parent, coreInfo)
        {
        }

        #endregion

        #region Properties

        public new ElevationInfo CoreInfo
        {
            get { return (ElevationInfo)base.CoreInfo; }
        }

        #endregion

        #region Instances

        public abstract ElevationInstanceInfo CreateElevationInstance();

        public abstract void DeleteElevationInstance(ElevationInstanceInfo elevationInstanceInfo);

        protected override InfosResponse<ElevationInstanceInfo> LoadInfos(BaseMethodRequest request)
        {
            return _apiService.GetElevationInstanceInfos(request);
        }

        protected internal override CoreObjectBase CreateNewChild(ICoreInfo coreInfo)
        {
            throw new ApiException("Elevation instances are not opened as objects.");
        }

        #endregion
    }
}
