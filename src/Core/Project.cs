using System;
using System.Collections.Generic;
using System.Linq;
using Telmelia.Lk.Api.Service.DC;
using Telmelia.Lk.Api.Service.MC.Requests;
using Telmelia.Lk.Api.Service.MC.Responses;
using Telmelia.Lk.Api.Service.SC;

namespace Telmelia.Lk.Api.Core
{
    /// <summary>
    /// An opened project; its children are its elevations, on which basic operations run.
    /// </summary>
    public abstract class Project : CoreObject<ElevationInfo>
    {
        #region Constructors

        protected Project(IApiService apiService, Guid coreObjectId, ProjectCenter parent, ProjectInfo coreInfo)
            : base(apiService, coreObjectId, parent, coreInfo)
        {
        }

        #endregion

        #region Children

        protected override InfosResponse<ElevationInfo> LoadInfos(BaseMethodRequest request)
        {
            return _apiService.GetElevationInfos(request);
        }

        /// <summary>
        /// The listed elevation with this guid, or null.
        /// </summary>
        public ElevationInfo GetElevationFromLkGuid(Guid lkGuid)
        {
            return Infos.FirstOrDefault(info => info.LkElevationGuid == lkGuid);
        }

        /// <summary>
        /// Opens the elevation on the service, then builds its object.
        /// </summary>
        protected CoreObjectBase CreateNewChildBase(ICoreInfo coreInfo)
        {
            var elevationInfo = (ElevationInfo)coreInfo;
            var response = _apiService.OpenElevation(new OpenElevationRequest { CoreObjectId = CoreObjectId, LkGuid = elevationInfo.LkElevationGuid });
            if (!response.Success)
            {
                throw new ApiException(string.Format("Opening elevation failed: {0}", response.ErrorMessage));
            }

            return GetElevationObject(response.NewCoreObjectId, elevationInfo);
        }

        protected abstract CoreObjectBase GetElevationObject(Guid responseNewCoreObjectId, ElevationInfo elevationInfo);

        #endregion

        #region Basic Operations

        /// <summary>
        /// The basic operations offered for the elevation.
        /// </summary>
        public IList<BasicOperationItem> GetBasicOperations(ElevationInfo sourceInfo)
        {
            return GetBasicOperationItems(sourceInfo);
        }

        protected virtual List<BasicOperationItem> GetBasicOperationItems(ElevationInfo sourceInfo)
        {
            return new List<BasicOperationItem>();
        }

        public virtual ElevationInfo ExecuteBasicOperation(ElevationInfo sourceInfo, BasicOperationItem basicOperation, IDictionary<string, object> parameters)
        {
            CheckExecutingParameters(sourceInfo, basicOperation, parameters);
            throw new ApiException(string.Format("Basic operation {0} is not supported.", basicOperation.Mode));
        }

        /// <summary>
        /// Refuses a missing info or operation, and an operation not offered for the info.
        /// </summary>
        protected void CheckExecutingParameters(ElevationInfo sourceInfo, BasicOperationItem basicOperation, IDictionary<string, object> parameters)
        {
            if (sourceInfo == null || basicOperation == null)
            {
                throw new ApiException("Elevation info and basic operation are required.");
            }

            if (!GetBasicOperationItems(sourceInfo).Any(item => item.Mode == basicOperation.Mode))
            {
                throw new ApiException(string.Format("Basic operation {0} is not offered for {1}.", basicOperation.Mode, sourceInfo.Name));
            }
        }

        /// <summary>
        /// The named parameter; throws when it is missing or of another type.
        /// </summary>
        protected T GetParameter<T>(string name, IDictionary<string, object> parameters)
        {
            object value;
            if (parameters == null || !parameters.TryGetValue(name, out value) || !(value is T))
            {
                throw new ApiException(string.Format("Parameter {0} of type {1} is missing.", name, typeof(T).Name));
            }

            return (T)value;
        }

        #endregion
    }
}
