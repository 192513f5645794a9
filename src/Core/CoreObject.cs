using System;
using System.Collections.Generic;
using Telmelia.Lk.Api.Service.MC.Requests;
using Telmelia.Lk.Api.Service.MC.Responses;
using Telmelia.Lk.Api.Service.SC;

namespace Telmelia.Lk.Api.Core
{
    /// <summary>
    /// A core object whose children the service lists as infos of type TInfo.
    /// </summary>
    public abstract class CoreObject<TInfo> : CoreObjectBase where TInfo : ICoreInfo
    {
        #region Fields

        private List<TInfo> _infos;

        #endregion

        #region Constructors

        protected CoreObject(IApiService apiService, Guid coreObjectId, CoreObjectBase parent, ICoreInfo coreInfo)
            : base(apiService, coreObjectId, parent, coreInfo)
        {
        }

        #endregion

        #region Infos

        /// <summary>
        /// The child infos as last loaded; the first read loads them.
        /// </summary>
        public IList<TInfo> Infos
        {
            get
            {
                if (_infos == null)
                {
                    RefreshInfos();
                }

                return _infos;
            }
        }

        /// <summary>
        /// Reloads the child infos from the service and makes this object their parent.
        /// </summary>
        public void RefreshInfos()
        {
            var response = LoadInfos(new BaseMethodRequest { CoreObjectId = CoreObjectId });
            if (!response.Success)
            {
                throw new ApiException(string.Format("Loading infos failed: {0}", response.ErrorMessage));
            }

            foreach (var info in response.Infos)
            {
                info.Parent = this;
            }

            _infos = response.Infos;
        }

        protected abstract InfosResponse<TInfo> LoadInfos(BaseMethodRequest request);

        #endregion
    }
}
