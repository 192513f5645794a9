/*
 * Project wrapper for the UI layer that forwards project operations to the API service. Each
 * operation builds a request keyed by this object's CoreObjectId and sends it through the service,
 * mostly wrapped in AsyncServiceCall, and turns an unsuccessful response into an exception that
 * carries the service's error message. Operations that add or restore an elevation refresh the
 * cached infos first, then look up the resulting elevation by its guid. Child elevations are
 * created as ElevationUi objects. The basic copy operation is replaced with one that runs
 * CopyElevationFrom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmelia.Lk.Api.Core;
using Telmelia.Lk.Api.Service.DC;
using Telmelia.Lk.Api.Service.MC.Requests;
using Telmelia.Lk.Api.Service.SC;
using ReportItem = Telmelia.Lk.Api.Core.ReportItem;

namespace Telmelia.Lk.Api.Ui
{
    public class ProjectUi : Project
    {
        #region Constructor

        public ProjectUi(IApiService apiService, Guid coreObjectId, ProjectCenterUi parent, ProjectInfo coreInfo) : base(apiService, coreObjectId, parent, coreInfo) {}

        #endregion

        #region Public Interface

        /// <summary>
        /// Print a report
        /// </summary>
        /// <param name="reportItem">Type of report</param>
        /// <param name="items">selected Items for report</param>
        /// <param name="parameters">optional parameters for report</param>
        public void Report(ReportItem reportItem, IList<ICoreInfoReportable> items, Dictionary<string, string> parameters)
        {
            // Only ElevationInfo items contribute guids; other reportable items are skipped
            // silently, so a list without elevations sends an empty guid list.
            List<Guid> guidList = new List<Guid>();
            foreach (ICoreInfoReportable info in items)
            {
                ElevationInfo item = info as ElevationInfo;
                if (item != null)
                {
                    guidList.Add(item.LkElevationGuid);
                }
            }

            // A response without success raises an exception; a successful report returns nothing.
            var response = new AsyncServiceCall().WrapAsync(() => _apiService.Report(new ReportRequest() { Verbose = true, CoreObjectId = CoreObjectId, ReportItemsLkGuid = guidList, ReportType = reportItem.Id, Parameters = parameters }));
            if (!response.Success)
            {
                throw new Exception(string.Format("Report failed: {0}", response.ErrorMessage));
            }
        }

        public IList<ProjectRunnableProgram> GetRunnablePrograms()
        {
            var response = new AsyncServiceCall().WrapAsync(() => _apiService.GetProjectRunnables(new BaseMethodRequest() { CoreObjectId = CoreObjectId }));
            if (!response.Success)
            {
                throw new Exception(string.Format("Getting runnable programs failed: {0}", response.ErrorMessage));
            }
            // Each program info returned by the service is wrapped in its own
            // ProjectRunnableProgram, in the order received.
            return response.Infos.Select(programInternal => new ProjectRunnableProgram(programInternal)).ToList();
        }

        public OperationStatus RunProgram(ProjectRunnableProgram program, Dictionary<string, object> optionalParameters = null)
        {
            // Called directly rather than through AsyncServiceCall, and a failure raises
            // ApiException rather than a plain Exception; a successful call hands back the
            // service's OperationStatus.
            var response = _apiService.RunProjectProgram(new RunProgramRequest() { Verbose = true, CoreObjectId = CoreObjectId, ProgramType = program.Id, OptionalParameters = optionalParameters });

            if (!response.Success)
            {
                throw new ApiException(string.Format("RunProgram failed: {0}", response.ErrorMessage));
            }

            return response.OperationStatus;
        }

        public ElevationInfo RestoreElevation(ElevationInfo elevationInfo)
        {
            // Precondition: only an elevation marked deleted can be restored; any other elevation
            // throws before the service is called.
            if (!elevationInfo.Deleted)
            {
                throw new Exception(string.Format("Elevation {0} is not deleted.", elevationInfo.Name));
            }

            var response = new AsyncServiceCall().WrapAsync(() => _apiService.RestoreElevation(new RestoreRequest() { CoreObjectId = CoreObjectId, LKGuid = elevationInfo.LkElevationGuid }));
            if (!response.Success)
            {
                throw new Exception(string.Format("Restore elevation failed:{0}", response.ErrorMessage));
            }

            // The refresh has to run before the lookup; otherwise the cached infos would not show
            // the restored elevation.
            RefreshInfos();
            return GetElevationFromLkGuid(elevationInfo.LkElevationGuid);
        }

        public ElevationUi GetElevation(ElevationInfo elevationInfo)
        {
            // A child that is not an ElevationUi makes the cast throw InvalidCastException.
            return (ElevationUi)GetChildCoreObject(elevationInfo);
        }

        public ElevationInfo CreateLkElevation(string elevationName, ElementType elementType)
        {
            var response = new AsyncServiceCall().WrapAsync(() => _apiService.CreateElevation(new NewElevationRequest() { Verbose = true, CoreObjectId = CoreObjectId, ElementTypeId = elementType.ElementTypeId, ElevationName = elevationName }));
            
            if (!response.Success)
            {
                throw new Exception(string.Format("Creating elevation failed: {0}", response.ErrorMessage));
            }

            // A successful call whose status is not Ok returns null without refreshing, so callers
            // must handle null for a refused creation.
            if (response.OperationStatus != OperationStatus.Ok)
            {
                return null;
            }

            RefreshInfos();
            return GetElevationFromLkGuid(response.LkGuid);
        }

        [Obsolete("Please use GetBasicOperations and ExecuteBasicOperation instead.")]
        public ElevationInfo CopyElevationFrom(ElevationInfo sourceElevationInfo, string elevationName)
        {
            // The source project is taken from the source elevation's parent, so the copy can come
            // from another project; the cast throws if that parent's info is not a ProjectInfo.
            ProjectInfo sourceProjectInfo = (ProjectInfo)sourceElevationInfo.Parent.CoreInfo;
            var response = _apiService.CopyElevation(new CopyElevationRequest() {
                CoreObjectId = CoreObjectId,
                SourceProjectGuid = sourceProjectInfo.LkProjectGuid,
                SourceElevationGuid = sourceElevationInfo.LkElevationGuid,
                ElevationName = elevationName });

            if (!response.Success)
            {
                throw new Exception(string.Format("Copy elevation failed: {0}", response.ErrorMessage));
            }

            // The new elevation is found by the guid in the response, which only works after the
            // refresh has loaded it.
            RefreshInfos();
            return GetElevationFromLkGuid(response.LkGuid);
        }

        public void ExportCncFiles(List<ElevationInfo> elevationInfos)
        {
            // One guid per elevation, in list order; an empty list still sends a request.
            var elevGuids = elevationInfos.Select(x => x.LkElevationGuid).ToList();
            var response = _apiService.ExportCncFiles(new ExportCncFilesRequest { Verbose = true, CoreObjectId = CoreObjectId, ElevationGuids = elevGuids });

            if (!response.Success)
            {
                throw new ApiException(string.Format("Export CNC files failed: {0}", response.ErrorMessage));
            }
        }
        #endregion

        #region CoreObjectBase

        protected internal override CoreObjectBase CreateNewChild(ICoreInfo coreInfo)
        {
            // Delegates child construction to the base class; elevation children end up built
            // through GetElevationObject below.
            return CreateNewChildBase(coreInfo);
        }

        protected override CoreObjectBase GetElevationObject(Guid responseNewCoreObjectId, ElevationInfo elevationInfo)
        {
            return new ElevationUi(_apiService, responseNewCoreObjectId, this, elevationInfo);
        }

        #endregion

        #region BaseConversion
        /// <summary>
        /// Drops every copy entry the base class offers and appends a single replacement, so the
        /// list holds exactly one copy operation.
        /// </summary>
        protected override List<BasicOperationItem> GetBasicOperationItems(ElevationInfo sourceInfo)
        {
            List<BasicOperationItem> operations = base.GetBasicOperationItems(sourceInfo);
            operations.RemoveAll(item => item.Mode == BasicOperationMode.Copy);
            operations.Add(new BasicOperationItem(BasicOperationMode.Copy, "Copy", "Copies the elevation", true, string.Empty));
            return operations;
        }

        public override ElevationInfo ExecuteBasicOperation(ElevationInfo sourceInfo, BasicOperationItem basicOperation, IDictionary<string, object> parameters)
        {
            // Runs the base validation of source, operation and parameters before any branch is
            // taken.
            CheckExecutingParameters(sourceInfo, basicOperation, parameters);

            if (basicOperation.Mode == BasicOperationMode.Copy)
            {
                // The copy branch reads the new elevation's name from the "name" parameter and
                // goes through CopyElevationFrom; all other modes go to the base implementation.
                string elevationName = GetParameter<string>("name", parameters);
                return CopyElevationFrom(sourceInfo, elevationName);
            }
            else
            {
                return base.ExecuteBasicOperation(sourceInfo, basicOperation, parameters);
            }
            
        }

        #endregion
    }
}
