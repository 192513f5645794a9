using System;
using Telmelia.Lk.Api.Service.SC;

namespace Telmelia.Lk.Api.Core
{
    /// <summary>
    /// An object that the service opened under its own CoreObjectId; its children are opened from
    /// the infos it lists.
    /// </summary>
    public abstract class CoreObjectBase
    {
        #region Fields

        protected readonly IApiService _apiService;

        #endregion

        #region Constructors

        protected CoreObjectBase(IApiService apiService, Guid coreObjectId, CoreObjectBase parent, ICoreInfo coreInfo)
        {
            _apiService = apiService;
            CoreObjectId = coreObjectId;
            Parent = parent;
            CoreInfo = coreInfo;
        }

        #endregion

        #region Properties

        public Guid CoreObjectId { get; private set; }

        public CoreObjectBase Parent { get; private set; }

        public ICoreInfo CoreInfo { get; private set; }

        #endregion

        #region Children

        /// <summary>
        /// Opens the child that the info names; the info must have been listed by this object.
        /// </summary>
        public CoreObjectBase GetChildCoreObject(ICoreInfo coreInfo)
        {
            if (coreInfo == null || coreInfo.Parent != this)
            {
                throw new ApiException("The info does not belong to this object.");
            }

            return CreateNewChild(coreInfo);
        }

        protected internal abstract CoreObjectBase CreateNewChild(ICoreInfo coreInfo);

        #endregion
    }
}
